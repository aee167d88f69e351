// Stand-in for ComponentOne's WPF colour picker, written from this code's calls; not the maker's code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace C1.WPF.Extended
{
    /// <summary>A swatch of SelectedColor; a click opens the colours of Palette, and picking one sets SelectedColor.</summary>
    public class C1ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(C1ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly ToggleButton _button = new ToggleButton { HorizontalContentAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(3) };
        private readonly Popup _popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };
        /// <summary>
        /// Palette starts as an empty list, so the popup offers no colours until one is set,
        /// whereas the library's picker comes with a built-in palette of standard colours.
        /// </summary>
        private ColorPalette _palette = new ColorPalette("");

        public C1ColorPicker()
        {
            var swatch = new Border { Height = 14, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
            swatch.SetBinding(Border.BackgroundProperty, new Binding(nameof(SelectedColor)) { Source = this, Converter = new ColorToBrush() });
            _button.Content = swatch;
            _button.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(Popup.IsOpen)) { Source = _popup, Mode = BindingMode.TwoWay });
            _popup.PlacementTarget = _button;
            _popup.Opened += (s, e) => FillPopup();
            Content = _button;
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public ColorPalette Palette
        {
            get => _palette;
            set => _palette = value ?? new ColorPalette("");
        }

        private void FillPopup()
        {
            var colors = new WrapPanel { Width = 6 * 20 };
            foreach (Color color in _palette)
            {
                var pick = new Button { Width = 18, Height = 18, Margin = new Thickness(1), Background = new SolidColorBrush(color), ToolTip = color.ToString() };
                pick.Click += (s, e) =>
                {
                    SelectedColor = color;
                    _popup.IsOpen = false;
                };
                colors.Children.Add(pick);
            }
            _popup.Child = new Border
            {
                Background = Brushes.White,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(4),
                Child = new StackPanel { Children = { new TextBlock { Text = _palette.Name, Margin = new Thickness(0, 0, 0, 4) }, colors } },
            };
        }

        private class ColorToBrush : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return new SolidColorBrush((Color)value);
            }

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return ((SolidColorBrush)value).Color;
            }
        }
    }
}
