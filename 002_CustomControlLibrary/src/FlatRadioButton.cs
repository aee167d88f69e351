/*
 * A RadioButton with unchanged radio behavior that uses a default style keyed to FlatRadioButton.
 */
using System.Windows;
using System.Windows.Controls;

namespace CustomControlLibrary
{
    public class FlatRadioButton : RadioButton
    {
        static FlatRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlatRadioButton), new FrameworkPropertyMetadata(typeof(FlatRadioButton)));
        }
    }
}
