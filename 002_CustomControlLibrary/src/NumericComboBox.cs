/*
 * Shows a non-negative decimal as a mantissa of four to six significant figures in ValueText, plus
 * a metric prefix from AuxUnitList, where each prefix step is a factor of 1000. Setting Value,
 * validating typed text, picking a prefix, or changing Unit or a limit all end in SetValAsText. It
 * scales the input, clamps and rounds it with FittingValue, then writes Value, ValueText and
 * SelectedAuxUnit back together. Those writes fire their own change callbacks, so the Setting flag
 * makes nested calls return early and only the outermost call does the work. Limit and Unit
 * callbacks also rebuild the prefix choices through UpdateAuxUnitList.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CustomControlLibrary
{
    public class NumericComboBox : Control
    {
        public decimal MaxValue
        {
            get { return (decimal)GetValue(MaxValueProperty); }
            // The MaxOfMax cap here applies only through this wrapper; XAML and bindings call
            // SetValue directly, so MaxValueChangedCallback repeats the cap.
            set
            {
                this.SetValue(MaxValueProperty, Math.Min(MaxOfMax, value));
            }
        }

        /// <summary>
        /// Stored in base units without the prefix: "12.35" shown with k is 12350 here. Every
        /// change is re-fitted, so the stored number can differ from the one assigned.
        /// </summary>
        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal MinValue
        {
            get { return (decimal)GetValue(MinValueProperty); }
            set { this.SetValue(MinValueProperty, Math.Max(MinOfMin, value)); }
        }
        
        /// <summary>
        /// Smallest nonzero magnitude: anything fitted below it becomes 0. Its prefix exponent also
        /// sets the low end of AuxUnitList.
        /// </summary>
        public decimal MinAbsValue
        {
            get { return (decimal)GetValue(MinAbsValueProperty); }
            set
            {
                this.SetValue(MinAbsValueProperty, Math.Max(MinOfMinAbs, value));
            }
        }

        /// <summary>
        /// Clamped to 3..6 by SigChangedCallback, but FittingValue raises anything below 4 to 4, so
        /// the default of 3 displays four figures.
        /// </summary>
        public int Sig
        {
            get { return (int)GetValue(SigProperty); }
            set { SetValue(SigProperty, value); }
        }

        /// <summary>
        /// Mantissa only, with as many decimals as the significant figures leave after its integer
        /// digits.
        /// </summary>
        public string ValueText
        {
            get { return (string)GetValue(ValueTextProperty); }
            set { SetValue(ValueTextProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        /// <summary>
        /// Changing this rescales Value: the mantissa in ValueText is kept and read under the new
        /// prefix.
        /// </summary>
        public UnitString SelectedAuxUnit
        {
            get { return (UnitString)GetValue(SelectedAuxUnitPorperty); }
            set { SetValue(SelectedAuxUnitPorperty, value); }
        }

        /// <summary>
        /// Set to false by SetValAsText whenever the fitted Value is 0.
        /// </summary>
        public bool CanChangeAuxUnit
        {
            get { return (bool)GetValue(CanChangeAuxUnitProperty); }
            set { SetValue(CanChangeAuxUnitProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            nameof(MaxValue), typeof(decimal), typeof(NumericComboBox),
            new FrameworkPropertyMetadata((decimal)MaxOfMax, MaxValueChangedCallback));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(decimal), typeof(NumericComboBox),
            new FrameworkPropertyMetadata(1.0m, ValueChangedCallback));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(decimal), typeof(NumericComboBox),
            new FrameworkPropertyMetadata((decimal)MinOfMin, MinValueChangedCallback));

        public static readonly DependencyProperty MinAbsValueProperty = DependencyProperty.Register(
            nameof(MinAbsValue), typeof(decimal), typeof(NumericComboBox),
            new FrameworkPropertyMetadata((decimal)MinOfMinAbs, MinAbsValueChangedCallback));

        public static readonly DependencyProperty SigProperty = DependencyProperty.Register(
            nameof(Sig), typeof(int), typeof(NumericComboBox),
            new FrameworkPropertyMetadata(MIN_SIG, SigChangedCallback));

        /// <summary>
        /// The default "1" is replaced in the constructor by "1.000".
        /// </summary>
        public static readonly DependencyProperty ValueTextProperty = DependencyProperty.Register(
            nameof(ValueText), typeof(string), typeof(NumericComboBox),
            new FrameworkPropertyMetadata("1", ValueTextChangedCallback));

        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register(
            nameof(Unit), typeof(string), typeof(NumericComboBox), 
            new FrameworkPropertyMetadata(" ", UnitChangedCallback));

        public static readonly DependencyProperty SelectedAuxUnitPorperty = DependencyProperty.Register(
            nameof(SelectedAuxUnit), typeof(UnitString), typeof(NumericComboBox),
            new FrameworkPropertyMetadata(new UnitString(0), SelectedAuxUnitChangedCallback));

        public static readonly DependencyProperty CanChangeAuxUnitProperty = DependencyProperty.Register(
            nameof(CanChangeAuxUnit), typeof(bool), typeof(NumericComboBox),
            new FrameworkPropertyMetadata(true));

        #region AuxUnitList

        /// <summary>
        /// One prefix choice: AuxUnit is the power of 1000 and Unit the text appended after the
        /// prefix, so AuxUnit 1 with Unit "Hz" prints "kHz".
        /// </summary>
        public struct UnitString
        {
            public int AuxUnit { get; set; }
            public string Unit { get; set; }

            public UnitString(int AuxVal)
            {
                AuxUnit = AuxVal;
                Unit = "";
            }

            public override string ToString()
            {
                return GetAuxUnitString(AuxUnit) + Unit;
            }
        }

        /// <summary>
        /// Starts with exponents -6 to 5, the range UpdateAuxUnitList derives from the default
        /// limits: 1e-18 gives -6 and 999900000000000000 gives 5. Entries have empty Unit until the
        /// list is rebuilt.
        /// </summary>
        public ObservableCollection<UnitString> AuxUnitList { get; } = new ObservableCollection<UnitString>()
        {
            new UnitString(-6),
            new UnitString(-5),
            new UnitString(-4),
            new UnitString(-3),
            new UnitString(-2),
            new UnitString(-1),
            new UnitString( 0),
            new UnitString( 1),
            new UnitString( 2),
            new UnitString( 3),
            new UnitString( 4),
            new UnitString( 5),
        };

        #endregion

        public event EventHandler ValueChanged;
        public event EventHandler MaxValueChanged;
        public event EventHandler MinValueChanged;
        public event EventHandler SignificantFiguresChanged;
        public event EventHandler ValueTextChanged;

        private DelegateCommand _ValidateCommand;

        /// <summary>
        /// Created on first access and reused afterwards; running it applies the typed text through
        /// Validate.
        /// </summary>
        public DelegateCommand ValidateCommand =>
            _ValidateCommand ?? (_ValidateCommand = new DelegateCommand(ExecuteValidate));

        void ExecuteValidate()
        {
            Validate();
        }

        /// <summary>
        /// Floor for MinValue, so negative numbers are clamped to zero.
        /// </summary>
        private const decimal MinOfMin = 0;
        private const decimal MinOfMinAbs = 1.0E-18m;
        /// <summary>
        /// Largest storable value, shown as 999.9 with prefix P (exponent 5).
        /// </summary>
        private const decimal MaxOfMax = 999900000000000000m;

        private const int MAX_SIG = 6;
        private const int MIN_SIG = 3;

        static NumericComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericComboBox), new FrameworkPropertyMetadata(typeof(NumericComboBox)));
        }

        /// <summary>
        /// Formats the default Value at once, so the text reads "1.000" with four figures.
        /// </summary>
        public NumericComboBox()
        {
            SetValAsText(Value, SelectedAuxUnit.AuxUnit);
        }

        bool HandlerAdded = false;
        /// <summary>
        /// The template part is looked up on first render, and the flag is set whether or not a
        /// TextBox named "textBox" is found, so a template without it never gets these handlers.
        /// Both are added with handledEventsToo, so they run even when the TextBox has marked the
        /// event handled.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (!HandlerAdded)
            {
                TextBox Txt = Template.FindName("textBox", this) as TextBox;
                if (Txt != null)
                {
                    Txt.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
                    Txt.AddHandler(GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
                }
                HandlerAdded = true;
            }
        }
        /// <summary>
        /// Together with SelectAllText this makes the first click into an unfocused box select all
        /// its text. The click only focuses the box and is swallowed, so the TextBox does not place
        /// the caret over the selection made on focus.
        /// </summary>
        static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject Parent = e.OriginalSource as UIElement;
            while (Parent != null && !(Parent is TextBox))
                Parent = VisualTreeHelper.GetParent(Parent);

            if (Parent != null)
            {
                var textBox = (TextBox)Parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }
        static void SelectAllText(object sender, RoutedEventArgs e)
        {
            TextBox t = e.OriginalSource as TextBox;
            if (t != null)
                t.SelectAll();
        }
        /// <summary>
        /// Reads the edited text as a mantissa in the selected prefix; text that does not parse is
        /// discarded by reformatting the current Value.
        /// </summary>
        void Validate()
        {
            if (decimal.TryParse(ValueText, out decimal val))
                SetValAsText(val, SelectedAuxUnit.AuxUnit);
            else
                SetValAsText(Value, SelectedAuxUnit.AuxUnit);
        }

        bool Setting = false;
        /// <summary>
        /// Takes a mantissa and a prefix exponent, so SetValAsText(12.35, 1) means 12350. While
        /// another call is running it returns false at once, which stops the writes below from
        /// recursing through their own callbacks.
        /// </summary>
        bool SetValAsText(decimal value, int auxunit, CultureInfo Culture = null)
        {
            if (Setting)
                return false;

            try
            {
                Setting = true;

                // DefaultThreadCurrentCulture is null unless assigned, and a null provider makes
                // ToString use the current culture.
                if (Culture == null)
                    Culture = CultureInfo.DefaultThreadCurrentCulture;
                int AuxUnit = 0;
                int FDig = 0;
                decimal tmpDrV = 0.0m;

                try
                {
                    // 1000 raised to a large power can exceed decimal's range, so the cast or the
                    // product throws OverflowException; the value is then taken as MaxValue.
                    tmpDrV = value * CalcAuxUnitValue(auxunit);
                }
                catch
                {
                    tmpDrV = MaxValue;
                }

                // With Sig 4, an input of 12345.678 and prefix 0 fits to 12.35 with AuxUnit 1 and
                // FDig 2. Value then becomes 12350, ValueText becomes "12.35" and k is selected.
                decimal valFit = FittingValue(tmpDrV, Sig, MinValue, MaxValue, MinAbsValue, out AuxUnit, out FDig);
                decimal ret = valFit * CalcAuxUnitValue(AuxUnit);

                if (Value != ret)
                    Value = ret;

                ValueText = valFit.ToString("F" + FDig.ToString(), Culture);

                // A prefix missing from the current list leaves the selection as it was.
                if (AuxUnitList.Any(e => e.AuxUnit == AuxUnit))
                    SelectedAuxUnit = AuxUnitList.First(e => e.AuxUnit == AuxUnit);

                CanChangeAuxUnit = Value != 0.0m;

                return true;
            }
            finally
            {
                Setting = false;
            }
        }

        /// <summary>
        /// Clamps into [Min, Max], zeroes anything below NotZeroMin, then splits the result with
        /// GetAuxUnit and rounds the mantissa to Sig figures, at least 4. FDig is the number of
        /// decimals left, for example 2 for 12.35. A zero mantissa skips rounding and gets Sig - 1
        /// decimals.
        /// </summary>
        static decimal FittingValue(decimal value, int Sig, decimal Min, decimal Max, decimal NotZeroMin, out int AuxUnit, out int FDig)
        {
            decimal ret;

            ret = value;
            ret = Math.Max(Min, ret);
            ret = Math.Min(Max, ret);
            if (ret < NotZeroMin)
                ret = 0.0m;

            AuxUnit = 0;
            decimal FixedValue;
            GetAuxUnit(ret, out FixedValue, out AuxUnit);

            Sig = Math.Max(4, Sig);

            FDig = Sig - 1;

            if (0 < FixedValue)
            {
                // Int counts integer digits, so rounding at 10^(Int - Sig) keeps Sig figures.
                int Int = GetDoubleIndex(FixedValue) + 1;
                FixedValue = Round(FixedValue, Int - Sig);
                // Rounding can carry into a new digit: with Sig 4, 999.96 becomes 1000.0. The
                // digit count is therefore taken again, so 1000 is rounded at the units and gets
                // FDig 0.
                Int = GetDoubleIndex(FixedValue) + 1;
                FixedValue = Round(FixedValue, Int - Sig);
                FDig = Sig - Int;
            }

            return FixedValue;
        }

        /// <summary>
        /// Picks the power of 1000 that brings |Value| into [1, 1000): 12345.678 gives AuxUnit 1
        /// and 12.345678, while 0.0042 gives -1 and 4.2. Zero keeps AuxUnit 0, and FixedValue keeps
        /// the sign.
        /// </summary>
        static void GetAuxUnit(decimal Value, out decimal FixedValue, out int AuxUnit)
        {
            decimal val = Math.Abs(Value);
            AuxUnit = 0;
            if (1 <= val)
            {
                while (1000 <= val)
                {
                    val *= 0.001m;
                    AuxUnit++;
                }
            }
            else if (0 < val)
            {
                while (val < 1)
                {
                    val *= 1000;
                    AuxUnit--;
                }
            }

            FixedValue = Value / (decimal)Math.Pow(1000, AuxUnit);
        }

        static decimal CalcAuxUnitValue(int AuxUnit) => (decimal)Math.Pow(1000, AuxUnit);

        /// <summary>
        /// Power of ten of the leading digit, floor(log10|val|), computed in double: 12.35 gives 1
        /// and 0.5 gives -1.
        /// </summary>
        static int GetDoubleIndex(decimal val)
        {
            if (Math.Abs(val) < 0.0000000000000000000000000000m)
                return -100;
            return (int)Math.Floor(Math.Log10(Math.Abs((double)val)));
        }

        /// <summary>
        /// Rounds to a multiple of 10^dec: Round(12.345678, -2) scales to 1234.5678, rounds to 1235
        /// and scales back to 12.35. Math.Round on decimal sends ties to the even neighbour.
        /// </summary>
        public static decimal Round(decimal val, int dec) => Math.Round(val * (decimal)Math.Pow(10, -dec)) * (decimal)Math.Pow(10, dec);
        
        /// <summary>
        /// Maps exponents -8 to 8 to metric prefix letters, with a space for 0. emFlag selects
        /// full-width characters, and any other exponent gives a question mark.
        /// </summary>
        public static string GetAuxUnitString(int AuxUnit, bool emFlag = false)
        {
            switch (AuxUnit)
            {
                case -8: return emFlag ? "ｙ" : "y";
                case -7: return emFlag ? "ｚ" : "z";
                case -6: return emFlag ? "ａ" : "a";
                case -5: return emFlag ? "ｆ" : "f";
                case -4: return emFlag ? "ｐ" : "p";
                case -3: return emFlag ? "ｎ" : "n";
                case -2: return emFlag ? "μ" : "μ";
                case -1: return emFlag ? "ｍ" : "m";
                case 0: return emFlag ? "\u3000" : " ";
                case 1: return emFlag ? "ｋ" : "k";
                case 2: return emFlag ? "Ｍ" : "M";
                case 3: return emFlag ? "Ｇ" : "G";
                case 4: return emFlag ? "Ｔ" : "T";
                case 5: return emFlag ? "Ｐ" : "P";
                case 6: return emFlag ? "Ｅ" : "E";
                case 7: return emFlag ? "Ｚ" : "Z";
                case 8: return emFlag ? "Ｙ" : "Y";
            }
            return emFlag ? "？" : "?";
        }

        /// <summary>
        /// Rebuilds the choices from MinAbsValue's exponent up to MaxValue's, always including 0,
        /// each carrying the current Unit. The earlier selection is kept by exponent if still
        /// offered, otherwise the lowest is taken. Validate then refits the text against the new
        /// limits.
        /// </summary>
        void UpdateAuxUnitList()
        {
            decimal FixedValue;
            int MaxAuxUnit;
            GetAuxUnit(MaxValue, out FixedValue, out MaxAuxUnit);
            int MinAuxUnit;
            GetAuxUnit(MinAbsValue, out FixedValue, out MinAuxUnit);
            UnitString preSel = SelectedAuxUnit;

            List<UnitString> tmpList = new List<UnitString>();
            for (int i = MinAuxUnit; i <= MaxAuxUnit; i++)
                tmpList.Add(new UnitString(i) { Unit = this.Unit });

            if (!tmpList.Any(e => e.AuxUnit == 0))
                tmpList.Add(new UnitString(0) { Unit = this.Unit });

            tmpList = tmpList.OrderBy(e => e.AuxUnit).ToList();

            AuxUnitList.Clear();
            AuxUnitList.AddRange(tmpList);

            if (tmpList.Any(e => e.AuxUnit == preSel.AuxUnit))
                this.SelectedAuxUnit = tmpList.FirstOrDefault(e => e.AuxUnit == preSel.AuxUnit);
            else
                this.SelectedAuxUnit = tmpList.FirstOrDefault();

            this.Validate();
        }

        #region PropertyChangedCallback

        /// <summary>
        /// Rounds the new limit to Sig figures within [0, MaxOfMax], so 12345.678 becomes 12350.
        /// WPF calls this callback again only if the write-back changed the number, and the nested
        /// pass finds it already fitted.
        /// </summary>
        private static void MaxValueChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericComboBox nCB)
            {
                decimal val = FittingValue(nCB.MaxValue, nCB.Sig, 0, MaxOfMax, nCB.MinAbsValue, out int AuxUnit, out int Dig);
                nCB.MaxValue = val * NumericComboBox.CalcAuxUnitValue(AuxUnit);
                nCB.UpdateAuxUnitList();

                nCB.MaxValueChanged?.Invoke(nCB, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Value is already in base units, so it is fitted with prefix 0. If fitting changes it,
        /// the write inside SetValAsText re-enters here, finds Setting raised and only raises
        /// ValueChanged, so listeners can see the event twice for one assignment.
        /// </summary>
        private static void ValueChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericComboBox nCB)
            {
                nCB.SetValAsText(nCB.Value, 0);

                nCB.ValueChanged?.Invoke(nCB, EventArgs.Empty);
            }
        }

        private static void MinValueChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericComboBox nCB)
            {
                decimal val = FittingValue(nCB.MinValue, nCB.Sig, 0, MaxOfMax, nCB.MinAbsValue, out int AuxUnit, out int Dig);

                nCB.MinValue = val * NumericComboBox.CalcAuxUnitValue(AuxUnit);
                nCB.UpdateAuxUnitList();

                nCB.MinValueChanged?.Invoke(nCB, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The lower bound is MinValue, but never below 1e-18, so MinAbsValue never sits under
        /// MinValue.
        /// </summary>
        private static void MinAbsValueChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericComboBox nCB)
            {
                decimal val = FittingValue(nCB.MinAbsValue, nCB.Sig, Math.Max(nCB.MinValue, MinOfMinAbs), MaxOfMax, nCB.MinAbsValue, out int AuxUnit, out int Dig);
                nCB.MinAbsValue = val * NumericComboBox.CalcAuxUnitValue(AuxUnit);
                nCB.UpdateAuxUnitList();
            }
        }

        /// <summary>
        /// Out-of-range requests are pulled to the nearest bound, so 8 becomes 6 and 1 becomes 3.
        /// The write-back re-enters once with the clamped value.
        /// </summary>
        private static void SigChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericComboBox nCB)
            {
                int Sig = nCB.Sig;
                Sig = Math.Min(Sig, MAX_SIG);
                Sig = Math.Max(Sig, MIN_SIG);
                nCB.Sig = Sig;

                nCB.Value = nCB.Value;

                nCB.SignificantFiguresChanged?.Invoke(nCB, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Typed text is not parsed here; Validate or a prefix change applies it to Value.
        /// </summary>
        private static void ValueTextChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericComboBox nCB)
            {
                nCB.ValueTextChanged?.Invoke(nCB, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reformats, then rebuilds the list so each entry shows the new unit text.
        /// </summary>
        private static void UnitChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericComboBox nCB)
            {
                nCB.SetValAsText(nCB.Value, 0);
                nCB.UpdateAuxUnitList();
            }
        }

        /// <summary>
        /// Reapplies the shown mantissa under the new prefix, or Value if the text does not parse:
        /// "12.35" moved from k to M makes Value 12350000. Selections that SetValAsText makes
        /// itself arrive while Setting is raised and do nothing.
        /// </summary>
        private static void SelectedAuxUnitChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is NumericComboBox nCB)
            {
                decimal preDec;
                try
                {
                    if (!decimal.TryParse(nCB.ValueText, out preDec))
                        preDec = nCB.Value;
                }
                catch
                {
                    preDec = nCB.Value;
                }

                nCB.SetValAsText(preDec, nCB.SelectedAuxUnit.AuxUnit);
            }
        }

        #endregion
    }
}
