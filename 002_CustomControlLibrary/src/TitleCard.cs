/*
 * An ItemsControl that adds a title text, its brush and its font size as styleable dependency
 * properties, defaulting to "Title", black and 14. It has no logic of its own; how the title and
 * items are drawn comes entirely from its default style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CustomControlLibrary
{
    public class TitleCard : ItemsControl
    {
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public SolidColorBrush TitleBrush
        {
            get { return (SolidColorBrush)GetValue(TitleBrushProperty); }
            set { SetValue(TitleBrushProperty, value); }
        }

        public double TitleFontSize
        {
            get { return (double)GetValue(TitleFontSizeProperty); }
            set { SetValue(TitleFontSizeProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(TitleCard),
                new FrameworkPropertyMetadata("Title"));

        public static readonly DependencyProperty TitleBrushProperty =
            DependencyProperty.Register(nameof(TitleBrush), typeof(SolidColorBrush), typeof(TitleCard),
                new FrameworkPropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty TitleFontSizeProperty =
            DependencyProperty.Register(nameof(TitleFontSize), typeof(double), typeof(TitleCard),
                new FrameworkPropertyMetadata(14.0));

        /// <summary>
        /// Makes WPF look up the default style keyed by TitleCard instead of using ItemsControl's,
        /// so a theme style for this type must supply the title and item layout.
        /// </summary>
        static TitleCard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleCard),
                new FrameworkPropertyMetadata(typeof(TitleCard)));
        }
    }
}
