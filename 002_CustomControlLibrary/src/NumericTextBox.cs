/*
 * A numeric entry control that keeps a decimal Value and its display string ValueText in step,
 * bounded by MinValue and MaxValue and rounded to DecimalPlaces. Setting Value or DecimalPlaces
 * runs a callback that clamps and rounds Value through FittingValue and rewrites ValueText through
 * ConvertValue. Editing ValueText alone changes nothing until ValidateCommand runs Validate, which
 * parses the text and takes the same path. Each callback also raises a matching public event. On
 * first render the control hooks the template's TextBox so that a first click focuses it and focus
 * selects all its text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Prism.Commands;

/// <summary>カスタムコントロールのネームスペース</summary>
namespace CustomControlLibrary
{
    /// <summary>
    /// 数値入力テキストボックス
    /// </summary>
    [DefaultEvent("ValueChanged")]
    [DefaultProperty("Value")]
    public class NumericTextBox : Control
    {

        #region DependencyProperty定義

        /// <summary> DpのMax値 </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(decimal), typeof(NumericTextBox),
                new FrameworkPropertyMetadata(decimal.MaxValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MaxValueChangedCallback));

        /// <summary>
        /// MaxValue defaults to decimal.MaxValue and MinValue to its negative, so an unset control
        /// is effectively unbounded. Like the other properties, both bind two-way by default.
        /// </summary>
        [Bindable(true)]
        public decimal MaxValue
        {
            get { return (decimal)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary> DpのValueが変更された </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal), typeof(NumericTextBox),
                new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueChangedCallback));

        [Bindable(true)]
        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary> DpのMin値 </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(decimal), typeof(NumericTextBox),
                new FrameworkPropertyMetadata(- decimal.MaxValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MinValueChangedCallback));

        [Bindable(true)]
        public decimal MinValue
        {
            get { return (decimal)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary> DpのDecimalPlacesが変更された </summary>
        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(NumericTextBox),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DecimalPlacesChangedCallback));

        [Bindable(true)]
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }
        /// <summary>
        /// Range that DecimalPlacesChangedCallback clamps DecimalPlaces into, so the format string
        /// runs from "F0" to "F6".
        /// </summary>
        protected const int MaxDecimalPlaces = 6;
        protected const int MinDecimalPlaces = 0;

        /// <summary>
        /// ValueText starts as "0", matching Value 0 at zero places. Writing it, by binding or
        /// typing, leaves Value untouched until Validate parses it.
        /// </summary>
        [Bindable(true)]
        public string ValueText
        {
            get { return (string)GetValue(ValueTextProperty); }
            set { SetValue(ValueTextProperty, value); }
        }

        public static readonly DependencyProperty ValueTextProperty =
            DependencyProperty.Register("ValueText", typeof(string), typeof(NumericTextBox),
                new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueTextChangedCallback));

        #endregion

        /// <summary> MaxValueChangedコールバック </summary>
        private static void MaxValueChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox ctrl = obj as NumericTextBox;

            if (ctrl != null)
            {
                // Neither bound's callback re-clamps the current Value. A new bound takes effect
                // at the next Value change, DecimalPlaces change or Validate.
                ctrl.MaxValueChanged?.Invoke(ctrl, EventArgs.Empty);
            }
        }

        /// <summary> ValueChangedコールバック </summary>
        private static void ValueChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox ctrl = obj as NumericTextBox;

            if (ctrl != null)
            {
                // Example: with MinValue 0, MaxValue 10 and DecimalPlaces 1, setting Value to
                // 12.34 gives 10 and ValueText "10.0". Assigning the fitted value re-enters this
                // callback only if it differs; that pass fits an already-fitted number, so nothing
                // changes further.
                decimal changedValue = FittingValue(ctrl.Value, ctrl.DecimalPlaces, ctrl.MinValue, ctrl.MaxValue);
                // 設定値よりフィットした値に再設定
                ctrl.Value = changedValue;
                // ValueTextも更新
                ctrl.ValueText = ConvertValue(changedValue, ctrl.DecimalPlaces);
                ctrl.ValueChanged?.Invoke(ctrl, EventArgs.Empty);
            }
        }


        /// <summary> MinValueChangedコールバック </summary>
        private static void MinValueChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox ctrl = obj as NumericTextBox;

            if (ctrl != null)
            {
                ctrl.MinValueChanged?.Invoke(ctrl, EventArgs.Empty);
            }
        }

        /// <summary> DecimalPlacesChangedコールバック </summary>
        private static void DecimalPlacesChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox ctrl = obj as NumericTextBox;

            if (ctrl != null)
            {
                // とりあえず設定値を上下限の間に限定
                int decimalPlaceValue = ctrl.DecimalPlaces;
                // Example: 9 becomes 6 and -2 becomes 0. Writing the clamped value back re-enters
                // this callback once if it changed, and that pass finds it already in range.
                decimalPlaceValue = Math.Min(decimalPlaceValue, MaxDecimalPlaces);
                decimalPlaceValue = Math.Max(decimalPlaceValue, MinDecimalPlaces);
                //　0桁表示対応
                ctrl.DecimalPlaces = decimalPlaceValue;
                // 下限未満はここで小数点の桁数に合わせる
                ctrl.Value = FittingValue(ctrl.Value, ctrl.DecimalPlaces, ctrl.MinValue, ctrl.MaxValue);

                // ValueTextも更新
                ctrl.ValueText = ConvertValue(ctrl.Value, ctrl.DecimalPlaces);

                // Raised after Value and ValueText reflect the new precision. For example, Value
                // 1.2345 going to 2 places becomes 1.23 with text "1.23", and going from 2 to 4
                // places keeps 1.23 and shows "1.2300".
                ctrl.DecimalPlacesChanged?.Invoke(ctrl, EventArgs.Empty);
            }
        }

        /// <summary> ValueTextChangedコールバック </summary>
        private static void ValueTextChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox ctrl = obj as NumericTextBox;

            if (ctrl != null)
            {
                ctrl.ValueTextChanged?.Invoke(ctrl, EventArgs.Empty);
            }
        }

        #region イベント

        /// <summary>
        /// Plain CLR events raised from the property callbacks after any adjustment made there, so
        /// a ValueChanged handler already sees the fitted Value and the refreshed ValueText.
        /// </summary>
        public event EventHandler ValueChanged;
        public event EventHandler MaxValueChanged;
        public event EventHandler MinValueChanged;
        public event EventHandler DecimalPlacesChanged;
        public event EventHandler ValueTextChanged;

        #endregion

        #region コマンド

        private DelegateCommand _ValidateCommand;
        public DelegateCommand ValidateCommand
        {
            get
            {
                // Created on first access and then cached, so every caller gets one instance. With
                // no CanExecute delegate, it is always executable.
                return _ValidateCommand ?? (_ValidateCommand = new DelegateCommand(ExecuteValidate));
            }
        }

        private void ExecuteValidate()
        {
            Validate();
        }

        #endregion

        /// <summary> staticコンストラクタ </summary>
        static NumericTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericTextBox), new FrameworkPropertyMetadata(typeof(NumericTextBox)));
        }
        
        /// <summary>コンストラクタ</summary>
        public NumericTextBox()
        {
            // Decimalの下限、上限から文字列に変換
            this.ValueText = NumericTextBox.ConvertValue(this.Value, this.DecimalPlaces, this.MinValue, this.MaxValue);
        }

        /// <summary> 描画コンテキストを処理する </summary>
        /// <param name="drawingContext">描画コンテキスト</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // 親を呼び出す
            base.OnRender(drawingContext);

            // This runs on render because the named TextBox exists only once the template is
            // applied. The flag is set even when no TextBox is found, so the lookup is not
            // retried.
            if (!HandlerAdded)
            {
                TextBox tbox = Template.FindName("textBox", this) as TextBox;
                if (tbox != null)
                {
                    // Passing true makes both handlers run even when an earlier handler has
                    // already marked the event handled.
                    tbox.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
                    tbox.AddHandler(UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
                }
                HandlerAdded = true;
            }
        }

        private bool HandlerAdded = false;

        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject parent = e.OriginalSource as UIElement;
            // The click's original source may be an element inside the TextBox's own template, so
            // the walk climbs the visual tree to the nearest TextBox. A source that is not a
            // UIElement ends the walk at once.
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    // Handling the click stops the TextBox from placing the caret, which would
                    // undo the select-all that focusing triggers in SelectAllText.
                    e.Handled = true;
                }
            }
        }

        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
            {
                // Runs on any keyboard focus, whether from Tab or from the Focus call above.
                textBox.SelectAll();
            }
        }

        private void Validate()
        {
            decimal parseDecimalValue;
            // TryParse uses the current culture, so the decimal separator follows it. Empty or
            // non-numeric text fails.
            var parseResult = decimal.TryParse(this.ValueText, out parseDecimalValue);
            // On failure, the text is rewritten from the unchanged Value, so invalid input is
            // discarded.
            if (parseResult)
            {
                // Example: with DecimalPlaces 2, MinValue 0 and MaxValue 100, the text "3.456"
                // gives Value 3.46 and text "3.46", and "-5" gives 0 and "0.00".
                parseDecimalValue = NumericTextBox.FittingValue(parseDecimalValue, this.DecimalPlaces, this.MinValue, this.MaxValue);
                this.Value = parseDecimalValue;
                this.ValueText = NumericTextBox.ConvertValue(this.Value, this.DecimalPlaces);
            }
            else
            {
                // エラーになっているはずなので元に戻す
                this.ValueText = NumericTextBox.ConvertValue(this.Value, this.DecimalPlaces);
            }
        }

        /// <summary> 最大・最小に制限した値を返したり、それから各桁数より小さくならないように調整する。値に0などを入れて初期値扱いとしたい時は上限・下限を使用して下さい </summary>
        private static decimal FittingValue(decimal value, int DecimalPlaces, decimal min, decimal max)
        {
            // Clamps before rounding. decimal.Round sends midpoints to even, so 2.345 at two
            // places gives 2.34 and 2.355 gives 2.36. If min exceeds max, the clamp yields max.
            return decimal.Round(Math.Min(Math.Max(value, min), max), DecimalPlaces);
        }

        /// <summary> 
        /// 数値をToString表示で表示できるようにする 
        /// </summary>
        /// <param name="value">数値</param>
        /// <param name="DecimalPlaces">小数点の桁数</param>
        private static string ConvertValue(decimal value, int DecimalPlaces, decimal min = decimal.MinValue, decimal max = decimal.MaxValue)
        {
            FittingValue(value, DecimalPlaces, min, max);
            // Example: 2 places gives "F2", so 1.5 formats as "1.50" with the current culture's
            // decimal separator.
            string formatString = "F" + DecimalPlaces.ToString();
            return value.ToString(formatString);
        }
    }
}
