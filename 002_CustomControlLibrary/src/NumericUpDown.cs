/*
 * Extends NumericTextBox with Increment and Decrement commands that step Value by ChangeSpan
 * within MinValue and MaxValue. Each step first runs ValidateCommand, so typed text is parsed into
 * Value before stepping. The constructor subscribes to the base's Value, MaxValue and MinValue
 * events so that both commands' enabled state follows Value and the bounds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;

/// <summary>カスタムコントロールのネームスペース</summary>
namespace CustomControlLibrary
{
    public class NumericUpDown : NumericTextBox
    {
        #region DependencyProperty定義

        /// <summary> DpのChangeSpan </summary>
        public static readonly DependencyProperty ChangeSpanProperty =
            DependencyProperty.Register("ChangeSpan", typeof(decimal), typeof(NumericUpDown),
                new FrameworkPropertyMetadata(1.0m, ChangeSpanChangedCallback));

        /// <summary>
        /// ChangeSpan defaults to 1. Unlike the base's properties, it does not bind two-way by
        /// default, and its callback only raises ChangeSpanChanged.
        /// </summary>
        public decimal ChangeSpan
        {
            get { return (decimal)GetValue(ChangeSpanProperty); }
            set { SetValue(ChangeSpanProperty, value); }
        }

        /// <summary> ChangeSpanChangedコールバック </summary>
        private static void ChangeSpanChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown ctrl = obj as NumericUpDown;

            if (ctrl != null)
            {
                ctrl.ChangeSpanChanged?.Invoke(ctrl, EventArgs.Empty);
            }
        }

        #endregion

        #region イベント

        public event EventHandler ChangeSpanChanged;

        #endregion

        #region コマンド

        private DelegateCommand _IncrementCommand;
        public DelegateCommand IncrementCommand
        {
            get
            {
                // Created once on first access. Prism queries CanExecuteIncrement when
                // RaiseCanExecuteChanged is called on it.
                return _IncrementCommand ?? (_IncrementCommand = new DelegateCommand(ExecuteIncrement, CanExecuteIncrement));
            }
        }

        private void ExecuteIncrement()
        {
            // Validating first commits typed text into Value, so the step starts from what the
            // user sees.
            this.ValidateCommand.Execute();
            if (this.Value < this.MaxValue)
            {
                // Example: Value 9.5, ChangeSpan 1 and MaxValue 10 give min(10.5, 10) = 10. The
                // assignment then passes through the base's Value callback, which clamps and
                // rounds.
                this.Value = Math.Min(this.Value + this.ChangeSpan, this.MaxValue);
            }
        }

        /// <summary>
        /// Enabled only while Value is below MaxValue.
        /// </summary>
        private bool CanExecuteIncrement()
        {
            return this.Value < this.MaxValue;
        }

        private DelegateCommand _DecrementCommand;
        public DelegateCommand DecrementCommand
        {
            get
            {
                return _DecrementCommand ?? (_DecrementCommand = new DelegateCommand(ExecuteDecrement, CanExecuteDecrement));
            }
        }

        private void ExecuteDecrement()
        {
            this.ValidateCommand.Execute();
            if (this.MinValue < this.Value)
            {
                // Mirror of increment: Value 0.3, ChangeSpan 1 and MinValue 0 give max(-0.7, 0) =
                // 0.
                this.Value = Math.Max(this.Value - this.ChangeSpan, this.MinValue);
            }
        }

        private bool CanExecuteDecrement()
        {
            return this.MinValue < this.Value;
        }

        #endregion

        /// <summary> staticコンストラクタ </summary>
        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        /// <summary>コンストラクタ</summary>
        public NumericUpDown()
        {
            // A DecimalPlaces change that moves Value also reaches these handlers, through
            // ValueChanged.
            this.ValueChanged += NumericUpDown_ValueChanged;
            this.MaxValueChanged += NumericUpDown_MaxValueChanged;
            this.MinValueChanged += NumericUpDown_MinValueChanged;
        }

        private void NumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            UpdateCommandEneabled();
        }

        private void NumericUpDown_MaxValueChanged(object sender, EventArgs e)
        {
            UpdateCommandEneabled();
        }

        private void NumericUpDown_MinValueChanged(object sender, EventArgs e)
        {
            UpdateCommandEneabled();
        }

        /// <summary>
        /// Both commands are refreshed every time, since any of these changes can enable or disable
        /// either one.
        /// </summary>
        private void UpdateCommandEneabled()
        {
            this.IncrementCommand.RaiseCanExecuteChanged();
            this.DecrementCommand.RaiseCanExecuteChanged();
        }
    }
}
