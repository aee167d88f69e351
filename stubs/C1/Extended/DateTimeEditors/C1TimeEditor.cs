// Stand-in for ComponentOne's WPF time editor, written from this code's calls; not the maker's code.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace C1.WPF.DateTimeEditors
{
    /// <summary>ShortTime: the culture's short time pattern. Custom: CustomFormat (a date and time format).</summary>
    public enum C1TimeEditorFormat
    {
        ShortTime,
        Custom,
    }

    /// <summary>A text box for a time of day. The text is read back into Value on Enter or when focus leaves; empty text gives null.</summary>
    public class C1TimeEditor : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(TimeSpan?), typeof(C1TimeEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((C1TimeEditor)d).ShowValue()));

        /// <summary>
        /// The editor is only this text box, with no up and down buttons to step the time, unlike
        /// the library's time editor, which has them.
        /// </summary>
        private readonly TextBox _box = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        private C1TimeEditorFormat _format;
        private string _customFormat;

        public C1TimeEditor()
        {
            _box.LostFocus += (s, e) => ReadText();
            _box.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    ReadText();
                }
            };
            Content = _box;
        }

        public TimeSpan? Value
        {
            get => (TimeSpan?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public C1TimeEditorFormat Format
        {
            get => _format;
            set { _format = value; ShowValue(); }
        }

        public string CustomFormat
        {
            get => _customFormat;
            set { _customFormat = value; ShowValue(); }
        }

        private string Pattern => Format == C1TimeEditorFormat.Custom && !string.IsNullOrEmpty(CustomFormat) ? CustomFormat : "t";

        private void ShowValue()
        {
            _box.Text = Value.HasValue ? DateTime.MinValue.Add(new TimeSpan(Value.Value.Ticks % TimeSpan.TicksPerDay)).ToString(Pattern, CultureInfo.CurrentCulture) : "";
        }

        private void ReadText()
        {
            string text = _box.Text.Trim();
            if (text.Length == 0)
            {
                Value = null;
            }
            else if (DateTime.TryParseExact(text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out DateTime exact)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out exact))
            {
                Value = exact.TimeOfDay;
            }
            else if (TimeSpan.TryParse(text, CultureInfo.CurrentCulture, out TimeSpan span))
            {
                Value = span;
            }
            ShowValue();
        }
    }
}
