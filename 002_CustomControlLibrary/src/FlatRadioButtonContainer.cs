/*
 * An ItemsControl with its own default style and an Orientation property that is horizontal unless
 * set.
 */
using System.Windows;
using System.Windows.Controls;

namespace CustomControlLibrary
{
    public class FlatRadioButtonContainer : ItemsControl
    {
        /// <summary>
        /// No change callback is registered, so the class only stores Orientation, and laying out
        /// items along it depends on whatever binds to it.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(FlatRadioButtonContainer), new FrameworkPropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        static FlatRadioButtonContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlatRadioButtonContainer), new FrameworkPropertyMetadata(typeof(FlatRadioButtonContainer)));
        }
    }
}
