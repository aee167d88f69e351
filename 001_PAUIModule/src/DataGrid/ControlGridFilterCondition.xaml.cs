/*
 * Provides the numeric part of a data-grid column filter. Radio buttons pick All, in range, out of
 * range or equal, and each choice has inequality combo boxes and numeric inputs. The controls come
 * in two parallel sets, one for the Condition_NumUnit window type and one for the number and
 * percent types. FilterWindowType decides which set is visible and whether the % labels show, so
 * it should be set before InitializeValues copies a FilterConditions object into the controls.
 * ApplyFilterConditions does the reverse, rebuilding the FilterList from whichever radio is
 * checked, with percent values stored as fractions and shown multiplied by 100. Combo selection
 * and radio check events keep each input enabled only while its condition and section are in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using CustomControlLibrary;

namespace PAUIModule.DataGrid
{
    /// <summary>
    /// ControlGridFilterCondition.xaml 的互動邏輯
    /// </summary>
    public partial class ControlGridFilterCondition : UserControl
    {
        #region Property(屬性)
        //--------------------------------------------------
        //プロパティ
        //--------------------------------------------------
        private enFilterWindowType m_FilterWindowType;
        /// <summary>
        /// Setting this property is the only place where the two input areas and the five % labels
        /// change visibility. The stored value also drives IsPercent, IsNumType and IsNumUnitType.
        /// </summary>
        public enFilterWindowType FilterWindowType
        {
            get { return m_FilterWindowType; }
            set
            {
                // Stored first because the Is...Type properties below read the value back through
                // FilterWindowType.
                m_FilterWindowType = value;

                // ここに数値用の範囲を入力するエリアを表示するかどうかを設定する

                // 数値か数量かによってここに入力するエリアの表示を切り替える
                gridNumArea.Visibility = IsNumType ? Visibility.Visible : Visibility.Collapsed;
                // The two areas never show together because no window type satisfies both
                // IsNumType and IsNumUnitType. A type in neither set hides both areas.
                gridNumUnitArea.Visibility = IsNumUnitType ? Visibility.Visible : Visibility.Collapsed;

                // ％を表す文字を表示するかどうかを設定
                Visibility PerenVb = Visibility.Collapsed;
                // The % labels sit beside the five inputs of the number area and show for both
                // percent window types.
                if (FilterWindowType == enFilterWindowType.Condition_Percent
                 || FilterWindowType == enFilterWindowType.Condition_PercentAbs)
                {
                    PerenVb = Visibility.Visible;
                }
                labelPerEqualNum.Visibility = PerenVb;
                labelPerInRangeNumMax.Visibility = PerenVb;
                labelPerInRangeNumMin.Visibility = PerenVb;
                labelPerOutRangeNumMax.Visibility = PerenVb;
                labelPerOutRangeNumMin.Visibility = PerenVb;
            }
        }

        /// <summary>
        /// フィルター対象データの型（この列のデータはこの型であるという前提で表示する）
        /// </summary>
        public Type ColsDataType { get; set; }

        /// <summary>
        /// Only Condition_Percent counts here. This flag gates the ×100 on load and the ÷100 on
        /// save, so a stored 0.25 displays as 25.
        /// </summary>
        public bool IsPercent
        {
            get
            {
                switch (FilterWindowType)
                {
                    case enFilterWindowType.Condition_Percent:
                        return true;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Window types that use the ...Num controls (radioInRangeNum, numericEqualNum and so on).
        /// InitializeValues and ApplyFilterConditions use this to pick that control set.
        /// </summary>
        public bool IsNumType
        {
            get
            {
                switch (FilterWindowType)
                {
                    case enFilterWindowType.Condition_Num:
                    case enFilterWindowType.Condition_Percent:
                    case enFilterWindowType.ValuesAndConditionNum:
                        return true;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Selects the other control set (radioInRange, numericEqual and so on), whose values are
        /// saved as typed with no percent scaling. The flag is also copied onto every
        /// FilterCondition that ApplyFilterConditions builds.
        /// </summary>
        public bool IsNumUnitType
        {
            get
            {
                switch (FilterWindowType)
                {
                    case enFilterWindowType.Condition_NumUnit:
                        return true;
                    default:
                        return false;
                }
            }
        }

        #endregion

        #region Method(メソッド)
        //--------------------------------------------------
        //メソッド
        //--------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ControlGridFilterCondition()
        {
            // Must run before anything touches named elements such as gridNumArea, which the
            // FilterWindowType setter uses on the next line.
            InitializeComponent();

            // Re-applies the field's current value through the setter so area and % label
            // visibility match it right after the XAML loads. The field still holds the enum's
            // default here, so a later assignment by the owner replaces it.
            FilterWindowType = m_FilterWindowType;

            //各項目の表示を更新
            UpdateFilterItemEnabled();

            // 数値(％)用のコンボボックスの値を生成する
            InitCombobox(this.comboInRangeInequalityMin, false, enFilterCondition.None, enFilterCondition.MoreThan, enFilterCondition.Over);
            // Each combo gets None plus two conditions of one direction. The in-range Min and
            // out-of-range Max combos take MoreThan/Over, and the other two take LessThan/Under.
            // The out-of-range pair is crossed because a value outside the range lies below its
            // Min or above its Max.
            InitCombobox(this.comboInRangeInequalityMax, true, enFilterCondition.None, enFilterCondition.LessThan, enFilterCondition.Under);
            InitCombobox(this.comboOutRangeInequalityMin, true, enFilterCondition.None, enFilterCondition.LessThan, enFilterCondition.Under);
            InitCombobox(this.comboOutRangeInequalityMax, false, enFilterCondition.None, enFilterCondition.MoreThan, enFilterCondition.Over);

            // The same layout is applied to the ...Num set used by the number and percent types.
            // Both sets are filled whatever FilterWindowType is.
            InitCombobox(this.comboInRangeInequalityNumMin, false, enFilterCondition.None, enFilterCondition.MoreThan, enFilterCondition.Over);
            InitCombobox(this.comboInRangeInequalityNumMax, true, enFilterCondition.None, enFilterCondition.LessThan, enFilterCondition.Under);
            InitCombobox(this.comboOutRangeInequalityNumMin, true, enFilterCondition.None, enFilterCondition.LessThan, enFilterCondition.Under);
            InitCombobox(this.comboOutRangeInequalityNumMax, false, enFilterCondition.None, enFilterCondition.MoreThan, enFilterCondition.Over);
        }
        /// <summary>
        /// Fills a combo with FilterInequality items, one per condition in the given order, with
        /// ValueLeft passed unchanged to each item. The value path on Condition lets callers read
        /// and set SelectedValue as an enFilterCondition directly, while the Inequality property
        /// supplies the displayed text.
        /// </summary>
        private void InitCombobox(ComboBox comb, bool ValueLeft, params enFilterCondition[] filterType)
        {
            comb.SelectedValuePath = "Condition";
            comb.DisplayMemberPath = "Inequality";
            // Subscribed before the items exist, so the SelectedIndex assignment below already
            // fires the handler and syncs the inputs. Combos not yet filled have a null
            // SelectedValue, and UpdateNumeriEnabled skips them.
            comb.SelectionChanged += Comb_SelectionChanged;

            foreach (enFilterCondition f in filterType)
            {
                comb.Items.Add(new FilterInequality(f, ValueLeft));
            }
            // Index 1 is the first condition after None (MoreThan or LessThan in the constructor's
            // calls). A new control therefore starts with every bound active and every numeric
            // input enabled.
            comb.SelectedIndex = 1;
        }

        /// <summary>
        /// 指定されたフィルター条件を各入力項目に反映する
        /// </summary>
        public void InitializeValues(FilterConditions condition)
        {
            // 数値か％なら小数点以下それぞれ表示桁数を変えます。
            int DecimalPlaces = 0;
            // Decimal places are 1 for the two percent types, 3 when the column type is decimal,
            // float or double, and 0 otherwise, so an int column shows whole numbers. Only the
            // five ...Num inputs take this setting; the unit-area inputs keep their own.
            if (FilterWindowType == enFilterWindowType.Condition_Percent
                || FilterWindowType == enFilterWindowType.Condition_PercentAbs)
            {
                DecimalPlaces = 1;
            }
            else if (ColsDataType == typeof(decimal) || ColsDataType == typeof(float) || ColsDataType == typeof(double))
            {
                DecimalPlaces = 3;
            }
            this.numericEqualNum.DecimalPlaces = DecimalPlaces;
            this.numericInRangeNumMax.DecimalPlaces = DecimalPlaces;
            this.numericInRangeNumMin.DecimalPlaces = DecimalPlaces;
            this.numericOutRangeNumMax.DecimalPlaces = DecimalPlaces;
            this.numericOutRangeNumMin.DecimalPlaces = DecimalPlaces;

            // 実際のデータからUIに反映
            if (condition.FilterList.Count() < 1)
            {
                // An empty list means no filter. The All radio is checked and the method returns
                // before the combos or UpdateNumericEnabledAll are touched, so those keep their
                // previous state.
                radioAll.IsChecked = true;
                return;
            }

            // Shared out variable for every decimal.TryParse below. A failed parse leaves the
            // matching numeric input at its previous value, but its combo is still updated.
            decimal InputValueTmp;

            // Conditions are grouped by direction: upper bounds (LessThan/Under), lower bounds
            // (MoreThan/Over) and equality (EqualNum/EqualPer). Each group is ordered by its first
            // value as text, and only element [0] is used below; text ordering puts "10" before
            // "9".
            List<FilterCondition> condMax
                = condition.FilterList
                .Where(e => e.Condition == enFilterCondition.LessThan
                || e.Condition == enFilterCondition.Under)
                .OrderBy(e => e.FilterValues.FirstOrDefault())
                .ToList();

            List<FilterCondition> condMin
                = condition.FilterList.Where(e => e.Condition == enFilterCondition.MoreThan
                || e.Condition == enFilterCondition.Over)
                .OrderBy(e => e.FilterValues.FirstOrDefault())
                .ToList();

            List<FilterCondition> condEqual
                = condition.FilterList.Where(e => e.Condition == enFilterCondition.EqualNum
                || e.Condition == enFilterCondition.EqualPer)
                .OrderBy(e => e.FilterValues.FirstOrDefault())
                .ToList();

            // FilterType picks the radio. Within each case the IsNumUnitType and IsNumType blocks
            // exclude each other, so only one control set is written. A window type in neither set
            // writes nothing and checks no radio.
            switch (condition.FilterType)
            {
                case enFilterType.Condition_InRange:
                    if (IsNumUnitType == true)
                    {
                        radioInRange.IsChecked = true;
                        // A missing bound sets the combo to None, which UpdateNumericEnabledAll at
                        // the end turns into a disabled, dimmed input.
                        if (condMax.Count > 0)
                        {
                            comboInRangeInequalityMax.SelectedValue = condMax[0].Condition;
                            if (condMax[0].FilterValues.Count > 0
                                && decimal.TryParse(condMax[0].FilterValues.FirstOrDefault(), out InputValueTmp) == true)
                            {
                                numericInRangeMax.Value = InputValueTmp;
                            }
                        }
                        else
                        {
                            comboInRangeInequalityMax.SelectedValue = enFilterCondition.None;
                        }
                        if (condMin.Count > 0)
                        {
                            comboInRangeInequalityMin.SelectedValue = condMin[0].Condition;
                            if (condMin[0].FilterValues.Count > 0
                                && decimal.TryParse(condMin[0].FilterValues.FirstOrDefault(), out InputValueTmp) == true)
                            {
                                numericInRangeMin.Value = InputValueTmp;
                            }
                        }
                        else
                        {
                            comboInRangeInequalityMin.SelectedValue = enFilterCondition.None;
                        }
                    }
                    // Same steps as the unit block, but on the ...Num controls and with percent
                    // scaling.
                    if (IsNumType == true)
                    {
                        radioInRangeNum.IsChecked = true;
                        if (condMax.Count > 0)
                        {
                            comboInRangeInequalityNumMax.SelectedValue = condMax[0].Condition;
                            if (condMax[0].FilterValues.Count > 0
                                && decimal.TryParse(condMax[0].FilterValues.FirstOrDefault(), out InputValueTmp) == true)
                            {
                                if (IsPercent == true)
                                {
                                    // Stored percentages are fractions: a stored "0.15" is shown
                                    // as 15, and the /100 in ApplyFilterConditions undoes this.
                                    InputValueTmp = InputValueTmp * 100;
                                }
                                numericInRangeNumMax.Value = InputValueTmp;
                            }
                        }
                        else
                        {
                            comboInRangeInequalityNumMax.SelectedValue = enFilterCondition.None;
                        }
                        if (condMin.Count > 0)
                        {
                            comboInRangeInequalityNumMin.SelectedValue = condMin[0].Condition;
                            if (condMin[0].FilterValues.Count > 0
                                && decimal.TryParse(condMin[0].FilterValues.FirstOrDefault(), out InputValueTmp) == true)
                            {
                                if (IsPercent == true)
                                {
                                    InputValueTmp = InputValueTmp * 100;
                                }
                                numericInRangeNumMin.Value = InputValueTmp;
                            }
                        }
                        else
                        {
                            comboInRangeInequalityNumMin.SelectedValue = enFilterCondition.None;
                        }
                    }
                    break;
                case enFilterType.Condition_OutRange:
                    if (IsNumUnitType == true)
                    {
                        radioOutRange.IsChecked = true;
                        if (condMax.Count > 0)
                        {
                            // In the out-of-range layout the Min combo holds LessThan/Under
                            // (values below the range) and the Max combo holds MoreThan/Over. So
                            // condMax fills Min and condMin fills Max, the reverse of the in-range
                            // case.
                            comboOutRangeInequalityMin.SelectedValue = condMax[0].Condition;
                            if (condMax[0].FilterValues.Count > 0
                                && decimal.TryParse(condMax[0].FilterValues.FirstOrDefault(), out InputValueTmp) == true)
                            {
                                numericOutRangeMin.Value = InputValueTmp;
                            }
                        }
                        else
                        {
                            comboOutRangeInequalityMin.SelectedValue = enFilterCondition.None;
                        }
                        if (condMin.Count > 0)
                        {
                            comboOutRangeInequalityMax.SelectedValue = condMin[0].Condition;
                            if (condMin[0].FilterValues.Count > 0
                                && decimal.TryParse(condMin[0].FilterValues.FirstOrDefault(), out InputValueTmp) == true)
                            {
                                numericOutRangeMax.Value = InputValueTmp;
                            }
                        }
                        else
                        {
                            comboOutRangeInequalityMax.SelectedValue = enFilterCondition.None;
                        }
                    }
                    if (IsNumType == true)
                    {
                        radioOutRangeNum.IsChecked = true;
                        if (condMax.Count > 0)
                        {
                            // Same crossed mapping for the number and percent set, plus percent
                            // scaling.
                            comboOutRangeInequalityNumMin.SelectedValue = condMax[0].Condition;
                            if (condMax[0].FilterValues.Count > 0
                                && decimal.TryParse(condMax[0].FilterValues.FirstOrDefault(), out InputValueTmp) == true)
                            {
                                if (IsPercent == true)
                                {
                                    InputValueTmp = InputValueTmp * 100;
                                }
                                numericOutRangeNumMin.Value = InputValueTmp;
                            }
                        }
                        else
                        {
                            comboOutRangeInequalityNumMin.SelectedValue = enFilterCondition.None;
                        }
                        if (condMin.Count > 0)
                        {
                            comboOutRangeInequalityNumMax.SelectedValue = condMin[0].Condition;
                            if (condMin[0].FilterValues.Count > 0
                                && decimal.TryParse(condMin[0].FilterValues.FirstOrDefault(), out InputValueTmp) == true)
                            {
                                if (IsPercent == true)
                                {
                                    InputValueTmp = InputValueTmp * 100;
                                }
                                numericOutRangeNumMax.Value = InputValueTmp;
                            }
                        }
                        else
                        {
                            comboOutRangeInequalityNumMax.SelectedValue = enFilterCondition.None;
                        }
                    }
                    break;
                case enFilterType.Condition_Equal:
                    if (IsNumUnitType == true)
                    {
                        radioEqual.IsChecked = true;
                        // Only the first equality condition is shown, and EqualNum and EqualPer
                        // are handled alike when loading.
                        if (condEqual.Count > 0
                            && condEqual[0].FilterValues.Count > 0
                                && decimal.TryParse(condEqual[0].FilterValues.FirstOrDefault(), out InputValueTmp) == true)
                        {
                            numericEqual.Value = InputValueTmp;
                        }
                    }
                    if (IsNumType == true)
                    {
                        radioEqualNum.IsChecked = true;
                        if (condEqual.Count > 0
                            && condEqual[0].FilterValues.Count > 0
                                && decimal.TryParse(condEqual[0].FilterValues.FirstOrDefault(), out InputValueTmp) == true)
                        {
                            // Percent scaling as above: a stored 0.5 shows as 50.
                            if (IsPercent == true)
                            {
                                InputValueTmp = InputValueTmp * 100;
                            }
                            numericEqualNum.Value = InputValueTmp;
                        }
                    }
                    break;
                default:
                    // Any other FilterType falls back to All, even when the list holds conditions.
                    radioAll.IsChecked = true;
                    break;
            }
            // An explicit sync is needed because assigning a combo the value it already has raises
            // no SelectionChanged, which would leave its input's enabled state unrefreshed.
            UpdateNumericEnabledAll();
        }

        /// <summary>
        /// Any combo change re-evaluates all eight combo and input pairs, not only the sender's.
        /// </summary>
        private void Comb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateNumericEnabledAll();
        }

        private void UpdateNumericEnabledAll()
        {
            UpdateNumeriEnabled(numericInRangeMin, comboInRangeInequalityMin);
            UpdateNumeriEnabled(numericInRangeMax, comboInRangeInequalityMax);
            UpdateNumeriEnabled(numericOutRangeMin, comboOutRangeInequalityMin);
            UpdateNumeriEnabled(numericOutRangeMax, comboOutRangeInequalityMax);
            UpdateNumeriEnabled(numericInRangeNumMin, comboInRangeInequalityNumMin);
            UpdateNumeriEnabled(numericInRangeNumMax, comboInRangeInequalityNumMax);
            UpdateNumeriEnabled(numericOutRangeNumMin, comboOutRangeInequalityNumMin);
            UpdateNumeriEnabled(numericOutRangeNumMax, comboOutRangeInequalityNumMax);
        }

        /// <summary>
        /// Enables the numeric input only when its combo holds a real condition; None disables it
        /// and halves its opacity. When SelectedValue is not an enFilterCondition (null before the
        /// combo is filled), the input is left as it is.
        /// </summary>
        private void UpdateNumeriEnabled(Control numeric, ComboBox comb)
        {
            if (comb.SelectedValue is enFilterCondition)
            {
                bool isEnable = ((enFilterCondition)comb.SelectedValue != enFilterCondition.None);
                numeric.IsEnabled = isEnable;
                numeric.Opacity = isEnable ? 1 : 0.5;
            }
        }

        /// <summary>
        /// Enables only the section whose radio is checked and dims the rest. IsChecked.Value
        /// throws on a null IsChecked, so every radio here must hold true or false, never the
        /// indeterminate state.
        /// </summary>
        private void UpdateFilterItemEnabled()
        {
            // 初期化中に呼ばれる時は何もしない
            if (gridInRange == null
                || gridOutRange == null
                || gridEqual == null
                || radioInRange == null
                || radioOutRange == null
                || radioEqual == null)
            {
                return;
            }
            // All seven sections are refreshed on every call, so a section whose radio was just
            // unchecked is dimmed in the same pass.
            ChangeFilterItemEnabled(gridAll, bdrAll, radioAll.IsChecked.Value);
            ChangeFilterItemEnabled(gridInRange, bdrInRange, radioInRange.IsChecked.Value);
            ChangeFilterItemEnabled(gridOutRange, bdrOutRange, radioOutRange.IsChecked.Value);
            ChangeFilterItemEnabled(gridEqual, bdrEqual, radioEqual.IsChecked.Value);

            ChangeFilterItemEnabled(gridInRangeNum, bdrInRangeNum, radioInRangeNum.IsChecked.Value);
            ChangeFilterItemEnabled(gridOutRangeNum, bdrOutRangeNum, radioOutRangeNum.IsChecked.Value);
            ChangeFilterItemEnabled(gridEqualNum, bdrEqualNum, radioEqualNum.IsChecked.Value);
        }
        /// <summary>
        /// Disabling the grid also disables every input inside it. The rectangle is set to Hidden
        /// rather than Collapsed, so the layout does not shift when sections switch.
        /// </summary>
        private void ChangeFilterItemEnabled(Grid grid, Rectangle bdr, bool Enable)
        {
            //  データが存在しない時「すべて」の項目の数値を灰色にする
            grid.IsEnabled = Enable;
            grid.Opacity = (Enable ? 1 : 0.5);

            // データが存在しない時「すべて」の項目の下線を消す
            bdr.Visibility = (Enable ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Rereads all seven radio states on any Checked event, so a section whose radio lost its
        /// check is refreshed too.
        /// </summary>
        private void radioFilterType_Checked(object sender, RoutedEventArgs e)
        {
            UpdateFilterItemEnabled();
        }

        /// <summary>
        /// 指定された条件を FilterConditions に反映する。
        /// </summary>
        /// <param name="Conditions"></param>
        public void ApplyFilterConditions(ref FilterConditions Conditions)
        {
            // 念のため。
            Conditions.FilterList.Clear();

            // Reused for each condition built below. Every branch creates a fresh instance before
            // filling it, so list entries never share an object.
            FilterCondition filterCondition;

            // Radios are tested in this order and the first checked one wins. All sets AndOr to
            // None and leaves FilterType unchanged with an empty FilterList, meaning no filtering.
            if (radioAll.IsChecked.Value == true)
            {
                // すべて
                // なにもしない
                Conditions.AndOr = enAndOr.None;
            }
            else if (radioInRange.IsChecked.Value == true)
            {
                // In range joins its bounds with And, so a value must satisfy both. Out of range
                // and equal use Or.
                Conditions.AndOr = enAndOr.And;
                Conditions.FilterType = enFilterType.Condition_InRange;

                // 範囲内
                if (comboInRangeInequalityMin.SelectedValue is enFilterCondition
                    && (enFilterCondition)comboInRangeInequalityMin.SelectedValue != enFilterCondition.None)
                {
                    filterCondition = new FilterCondition();
                    filterCondition.Condition = (enFilterCondition)comboInRangeInequalityMin.SelectedValue;
                    // Unit-area values are saved as the decimal Value converted with the current
                    // culture. That is the same culture decimal.TryParse uses when
                    // InitializeValues reads them back.
                    filterCondition.FilterValues.Add(numericInRangeMin.Value.ToString());
                    filterCondition.IsNumUnitType = IsNumUnitType;
                    Conditions.FilterList.Add(filterCondition);
                }

                if (comboInRangeInequalityMax.SelectedValue is enFilterCondition
                    && (enFilterCondition)comboInRangeInequalityMax.SelectedValue != enFilterCondition.None)
                {
                    filterCondition = new FilterCondition();
                    filterCondition.Condition = (enFilterCondition)comboInRangeInequalityMax.SelectedValue;
                    filterCondition.FilterValues.Add(numericInRangeMax.Value.ToString());
                    filterCondition.IsNumUnitType = IsNumUnitType;
                    Conditions.FilterList.Add(filterCondition);
                }
            }
            else if (radioOutRange.IsChecked.Value == true)
            {
                Conditions.AndOr = enAndOr.Or;
                Conditions.FilterType = enFilterType.Condition_OutRange;

                // 範囲外
                if (comboOutRangeInequalityMin.SelectedValue is enFilterCondition
                    && (enFilterCondition)comboOutRangeInequalityMin.SelectedValue != enFilterCondition.None)
                {
                    filterCondition = new FilterCondition();
                    filterCondition.Condition = (enFilterCondition)comboOutRangeInequalityMin.SelectedValue;
                    filterCondition.FilterValues.Add(numericOutRangeMin.Value.ToString());
                    filterCondition.IsNumUnitType = IsNumUnitType;
                    Conditions.FilterList.Add(filterCondition);
                }

                if (comboOutRangeInequalityMax.SelectedValue is enFilterCondition
                    && (enFilterCondition)comboOutRangeInequalityMax.SelectedValue != enFilterCondition.None)
                {
                    filterCondition = new FilterCondition();
                    filterCondition.Condition = (enFilterCondition)comboOutRangeInequalityMax.SelectedValue;
                    filterCondition.FilterValues.Add(numericOutRangeMax.Value.ToString());
                    filterCondition.IsNumUnitType = IsNumUnitType;
                    Conditions.FilterList.Add(filterCondition);
                }
            }
            else if (radioEqual.IsChecked.Value == true)
            {
                Conditions.AndOr = enAndOr.Or;
                Conditions.FilterType = enFilterType.Condition_Equal;

                // 等しい
                filterCondition = new FilterCondition();
                // The unit-area equality always saves EqualNum; it has no percent form.
                filterCondition.Condition = enFilterCondition.EqualNum;
                filterCondition.FilterValues.Add(numericEqual.Value.ToString());
                filterCondition.IsNumUnitType = IsNumUnitType;
                Conditions.FilterList.Add(filterCondition);
            }
            else if (radioInRangeNum.IsChecked.Value == true)
            {
                Conditions.AndOr = enAndOr.And;
                Conditions.FilterType = enFilterType.Condition_InRange;

                // 範囲内
                if (comboInRangeInequalityNumMin.SelectedValue is enFilterCondition
                    && (enFilterCondition)comboInRangeInequalityNumMin.SelectedValue != enFilterCondition.None)
                {
                    filterCondition = new FilterCondition();
                    filterCondition.Condition = (enFilterCondition)comboInRangeInequalityNumMin.SelectedValue;
                    // A percent input is divided back to a fraction, so 25 entered is saved as
                    // "0.25"; other number types are saved unchanged.
                    decimal InputValue = IsPercent == true ? numericInRangeNumMin.Value / 100 : numericInRangeNumMin.Value;
                    filterCondition.FilterValues.Add(InputValue.ToString());
                    filterCondition.IsNumUnitType = IsNumUnitType;
                    Conditions.FilterList.Add(filterCondition);
                }

                if (comboInRangeInequalityNumMax.SelectedValue is enFilterCondition
                    && (enFilterCondition)comboInRangeInequalityNumMax.SelectedValue != enFilterCondition.None)
                {
                    filterCondition = new FilterCondition();
                    filterCondition.Condition = (enFilterCondition)comboInRangeInequalityNumMax.SelectedValue;
                    decimal InputValue = IsPercent == true ? numericInRangeNumMax.Value / 100 : numericInRangeNumMax.Value;
                    filterCondition.FilterValues.Add(InputValue.ToString());
                    filterCondition.IsNumUnitType = IsNumUnitType;
                    Conditions.FilterList.Add(filterCondition);
                }
            }
            else if (radioOutRangeNum.IsChecked.Value == true)
            {
                Conditions.AndOr = enAndOr.Or;
                Conditions.FilterType = enFilterType.Condition_OutRange;

                // 範囲外
                if (comboOutRangeInequalityNumMin.SelectedValue is enFilterCondition
                    && (enFilterCondition)comboOutRangeInequalityNumMin.SelectedValue != enFilterCondition.None)
                {
                    filterCondition = new FilterCondition();
                    filterCondition.Condition = (enFilterCondition)comboOutRangeInequalityNumMin.SelectedValue;
                    // Same crossed layout as in loading: the Min combo carries LessThan/Under and
                    // the Max combo carries MoreThan/Over, joined with Or.
                    decimal InputValue = IsPercent == true ? numericOutRangeNumMin.Value / 100 : numericOutRangeNumMin.Value;
                    filterCondition.FilterValues.Add(InputValue.ToString());
                    filterCondition.IsNumUnitType = IsNumUnitType;
                    Conditions.FilterList.Add(filterCondition);
                }

                if (comboOutRangeInequalityNumMax.SelectedValue is enFilterCondition
                    && (enFilterCondition)comboOutRangeInequalityNumMax.SelectedValue != enFilterCondition.None)
                {
                    filterCondition = new FilterCondition();
                    filterCondition.Condition = (enFilterCondition)comboOutRangeInequalityNumMax.SelectedValue;
                    decimal InputValue = IsPercent == true ? numericOutRangeNumMax.Value / 100 : numericOutRangeNumMax.Value;
                    filterCondition.FilterValues.Add(InputValue.ToString());
                    filterCondition.IsNumUnitType = IsNumUnitType;
                    Conditions.FilterList.Add(filterCondition);
                }
            }
            else if (radioEqualNum.IsChecked.Value == true)
            {
                Conditions.AndOr = enAndOr.Or;
                Conditions.FilterType = enFilterType.Condition_Equal;

                // 等しい
                filterCondition = new FilterCondition();
                decimal InputValue = numericEqualNum.Value;
                // Percent equality is tagged EqualPer and saved as a fraction (12.5 becomes
                // 0.125); plain numbers use EqualNum.
                if (IsPercent == true)
                {
                    filterCondition.Condition = enFilterCondition.EqualPer;
                    InputValue = InputValue / 100;
                }
                else
                {
                    filterCondition.Condition = enFilterCondition.EqualNum;
                }
                filterCondition.FilterValues.Add(InputValue.ToString());
                filterCondition.IsNumUnitType = IsNumUnitType;
                Conditions.FilterList.Add(filterCondition);
            }
            // If every bound combo was None, nothing was added. AndOr is reset to None so the
            // result reads as no filter, while FilterType keeps the value set above.
            if (Conditions.FilterList.Count == 0)
            {
                Conditions.AndOr = enAndOr.None;
            }
        }

        #endregion
    }
}
