/*
 * A FlatRadioButton that adds OnImageBrush and OffImageBrush and uses a default style keyed to its
 * own type. Grouping through GroupName and the switching between buttons are inherited unchanged
 * from RadioButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CustomControlLibrary
{
    // ☆RadioButton継承
    // ※グループ指定可
    // ※切替
    public class OnOffImageRadioButton : FlatRadioButton
    {
        /// <summary>
        /// Both brushes default to null and register no callback. The class never chooses between
        /// them, so showing one per checked state is left to the applied template.
        /// </summary>
        public static readonly DependencyProperty OnImageBrushProperty =
            DependencyProperty.Register("OnImageBrush", typeof(Brush), typeof(OnOffImageRadioButton), //OwnerType
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public Brush OnImageBrush
        {
            get { return (Brush)GetValue(OnImageBrushProperty); }
            set { SetValue(OnImageBrushProperty, value); }
        }

        public static readonly DependencyProperty OffImageBrushProperty =
            DependencyProperty.Register("OffImageBrush", typeof(Brush), typeof(OnOffImageRadioButton), //OwnerType
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public Brush OffImageBrush
        {
            get { return (Brush)GetValue(OffImageBrushProperty); }
            set { SetValue(OffImageBrushProperty, value); }
        }

        static OnOffImageRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OnOffImageRadioButton), new FrameworkPropertyMetadata(typeof(OnOffImageRadioButton)));
        }
    }
}
