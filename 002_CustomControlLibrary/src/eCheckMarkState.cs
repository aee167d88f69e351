/*
 * Defines the four check mark states a control can show, starting with NoCheck.
 */
using System.Windows;
using System.Windows.Controls;

namespace CustomControlLibrary
{
    /// <summary>
    /// チェックマークの状態
    /// </summary>
    public enum eCheckMarkState
    {
        NoCheck,
        Arrow,
        Check,
        Cross,
    }
}
