/*
 * A ContentControl with no added members, restyled through a default style keyed to PopupMenu.
 */
using System.Windows;
using System.Windows.Controls;

namespace CustomControlLibrary
{
    public class PopupMenu : ContentControl
    {
        static PopupMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupMenu), new FrameworkPropertyMetadata(typeof(PopupMenu)));
        }
    }
}
