/*
 * A Button restyled through a default style keyed to MenuButton, with an added IsChecked flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace CustomControlLibrary
{
    public class MenuButton : Button
    {
        static MenuButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuButton), new FrameworkPropertyMetadata(typeof(MenuButton)));
        }

        public MenuButton()
        {
        }

        public bool IsChecked 
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        /// <summary>
        /// IsChecked defaults to false, and clicking never changes it here. Only callers or
        /// bindings set it.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(MenuButton),
            new FrameworkPropertyMetadata(false));

    }
}
