/*
 * Holds the settings for grid columns: a filter test that checks a cell value against a set of
 * filter strings, and the column parameters that tie a judge-count column type to a judge code.
 * FilterCondition.CheckFilter picks a comparison by Condition. Numeric comparisons run both the
 * cell value and each filter string through DecimalTryParse, so both sides are rounded the same
 * way. GridJudgeCountColParam records a column type and a code, and uses JudgeTypeDict to decide
 * whether that code is a defined member of the enum mapped to the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAData;

namespace PAUIModule.DataGrid {
    /// <summary>
    /// グリッドのフィルタリング用にデータリストに型チェックを追加した class
    /// </summary>
    public class FilterCondition {
        /// <summary>
        /// 個別の列に対して適用されるフィルタ条件
        /// </summary>
        public enFilterCondition Condition { get; set; }
        /// <summary>
        /// Frame列、SEQ列など単位がμmではない場合True
        /// </summary>
        public bool IsNumUnitType { get; set; }
        /// <summary>
        /// フィルタと一致するか判定する
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool CheckFilter(object value) {
            // value must not be null, since every case calls ToString on it. An empty FilterValues
            // set makes every case false except NotEqual and NotInclude.
            decimal val;
            decimal cpr_val;
            switch (this.Condition) {

                // Both sides are parsed as float and compared by their display strings at
                // DataDefine.GridDigit. Filter entries that don't parse are skipped, and a match
                // on any one entry is enough.
                case enFilterCondition.EqualNum:       //等しい：表示桁数で丸めた数値が同じ場合
                    if (!float.TryParse(value.ToString(), out var valFloat)) return false;
                    foreach (var filter in this.FilterValues) {
                        if (float.TryParse(filter.ToString(), out var filterFloat)
                            && PAData.Common.Library.GetValueString(filterFloat, DataDefine.GridDigit) == PAData.Common.Library.GetValueString(valFloat, DataDefine.GridDigit)) return true;
                    }
                    return false;

                case enFilterCondition.EqualPer:       //等しい：パーセント表示が同じ場合
                    if (!float.TryParse(value.ToString(), out valFloat)) return false;
                    foreach (var filter in this.FilterValues) {
                        if (float.TryParse(filter.ToString(), out var filterFloat)
                            && PAData.Common.Library.GetValuePercentString(filterFloat) == PAData.Common.Library.GetValuePercentString(valFloat)) return true;
                    }
                    return false;

                // Only the cell text is trimmed, and the filter strings are used as stored.
                // HashSet lookup with the default comparer is exact and case-sensitive.
                case enFilterCondition.EqualString:       //等しい：前後の空白を除いた文字列が同じ場合
                    return this.FilterValues.Contains(value.ToString().Trim());

                case enFilterCondition.NotEqual:          //等しくない
                    return !this.FilterValues.Contains(value.ToString());

                // Returns true if the value is greater than at least one filter value. Example:
                // with filters {"5","20"} and a value of 10, the filter 5 is below 10, so the
                // result is true.
                case enFilterCondition.Over:              //条件より多い
                    if (!DecimalTryParse(value.ToString(), out val)) return false;
                    foreach (var filter in this.FilterValues) {
                        if (DecimalTryParse(filter.ToString(), out cpr_val) && cpr_val < val)return true;
                    }
                    return false;
                case enFilterCondition.MoreThan:          //条件以上
                    if (!DecimalTryParse(value.ToString(), out val)) return false;
                    foreach (var filter in this.FilterValues) {
                        if (DecimalTryParse(filter.ToString(), out cpr_val) && cpr_val <= val) return true;
                    }
                    return false;
                // Under and LessThan mirror Over and MoreThan: they return true when some filter
                // value is above the cell value, or at least equal to it for LessThan.
                case enFilterCondition.Under:             //条件より少ない
                    if (!DecimalTryParse(value.ToString(), out val)) return false;
                    foreach (var filter in this.FilterValues) {
                        if (DecimalTryParse(filter.ToString(), out cpr_val) && cpr_val > val) return true;
                    }
                    return false;
                case enFilterCondition.LessThan:          //条件以下
                    if (!DecimalTryParse(value.ToString(), out val)) return false;
                    foreach (var filter in this.FilterValues) {
                        if (DecimalTryParse(filter.ToString(), out cpr_val) && cpr_val >= val) return true;
                    }
                    return false;
                // string.Contains does an ordinal, case-sensitive substring test, and one matching
                // filter is enough.
                case enFilterCondition.Include:           //含む
                    foreach (var filter in this.FilterValues) {
                        if (value.ToString().Contains(filter)) return true;
                    }
                    return false;
                case enFilterCondition.NotInclude:        //含まない
                    // True only when every filter value is absent from the text.
                    foreach (var filter in this.FilterValues) {
                        if (value.ToString().Contains(filter)) return false;
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Parses with the current culture's separators, sign and exponent rules, then rounds the
        /// result. Unit-type values keep about four significant digits, and other values keep three
        /// decimal places.
        /// </summary>
        private bool DecimalTryParse(string s, out decimal result) {
            const decimal DECIMAL_THOUSAND = 1000M;

            const decimal Ten = 10M;
            if (!decimal.TryParse(s, System.Globalization.NumberStyles.AllowLeadingWhite |
                              System.Globalization.NumberStyles.AllowTrailingWhite |
                              System.Globalization.NumberStyles.AllowLeadingSign |
                              System.Globalization.NumberStyles.AllowTrailingSign |
                              System.Globalization.NumberStyles.AllowDecimalPoint |
                              System.Globalization.NumberStyles.AllowThousands |
                              System.Globalization.NumberStyles.AllowExponent,
              System.Globalization.CultureInfo.CurrentCulture, out result)) {
                return false;
            }

            // Returning early here is required, because the scaling loop below would never reach
            // 1000 from zero.
            if (result == 0.0m) return true;

            decimal wariVal = 1.0m;
            // A negative value is made positive, and its sign moves into the divisor. Example:
            // -12.34 becomes 1234 with a divisor of -100, which gives -12.34 again. Likewise
            // 5.6789 scales to 5678.9 with a divisor of 1000, rounds to 5679, and ends as 5.679.
            // Values of 1000 or more are only rounded to a whole number.
            if(this.IsNumUnitType) {
                if (result < 0.0m) {
                    result *= -1.0m;
                    wariVal *= -1.0m;
                }


                while (result < DECIMAL_THOUSAND) {
                    result *= Ten;
                    wariVal *= Ten;
                }
            } else {
                // Example: 1.23456 becomes 1234.56, rounds to 1235, and becomes 1.235.
                result *= DECIMAL_THOUSAND;
                wariVal *= DECIMAL_THOUSAND;
            }

            // Math.Round on a decimal rounds midpoints to even, so 1234.5 becomes 1234. The
            // division then restores the original magnitude.
            result = Math.Round(result);
            result = result / wariVal;
            return true;
        }

        /// <summary>
        /// フィルタ比較文字列
        /// </summary>
        public HashSet<string> FilterValues { get; set; } = new HashSet<string>();
    }



    /// <summary>
    /// Holds the column type and judge code a judge-count column needs. CodeDefined shows whether
    /// that code is valid for the column type.
    /// </summary>
    public class GridJudgeCountColParam {
        public enum enGridColType {
            NoDef, Judge, Step_JudgeCode_Count, Step_JudgeCode_Ratio, Step_CatJudge_Count, Step_CatJudge_Ratio,
            Step_OJudge_Count, Step_OJudge_Ratio,
            Piece_Judge_Count, Piece_Judge_Ratio, Piece_CatJudge_Count, Piece_CatJudge_Ratio, Piece_OJudge_Count, Piece_OJudge_Ratio,
            Sheet_Judge_Count, Sheet_Judge_Ratio, Sheet_CatJudge_Count, Sheet_CatJudge_Ratio, Sheet_OJudge_Count, Sheet_OJudge_Ratio}

        /// <summary>
        /// カラム初期化時のColType指定時は必須
        /// </summary>
        public enGridColType GridColType { get; set; }
        /// <summary>
        /// カラム初期化前に必須パラメータ　無し不可
        /// </summary>
        public byte Code { get; set; }

        public bool CodeDefined;
        /// <summary>
        /// Sets the type and code and then updates CodeDefined. A type mapped to null accepts any
        /// code. A type mapped to an enum checks the code with Enum.IsDefined, which requires that
        /// enum's underlying type to be byte.
        /// </summary>
        public void RegJudgeCountColParam(enGridColType coltype, byte code) {
            this.GridColType = coltype;
            this.Code = code;
            if (JudgeTypeDict.ContainsKey(this.GridColType) && JudgeTypeDict[this.GridColType] == null) {
                CodeDefined = true;
                return;
            }
            // Types that are not keys in the dictionary, such as the CatJudge ones, leave
            // CodeDefined unchanged, which is false on a new instance.
            if (JudgeTypeDict.ContainsKey(this.GridColType)) CodeDefined = Enum.IsDefined(JudgeTypeDict[this.GridColType], this.Code);
        }
        /// <summary>
        /// Maps each column type to the enum its code must belong to. A null entry means no code
        /// check is done.
        /// </summary>
        public Dictionary<enGridColType, Type> JudgeTypeDict = new Dictionary<enGridColType, Type>()
        {
            {enGridColType.NoDef, null},
            {enGridColType.Judge,  typeof( eJudge )},
            {enGridColType.Step_JudgeCode_Count,  typeof( eJudgmentCodeStep)},
            {enGridColType.Step_JudgeCode_Ratio,  typeof(eJudgmentCodeStep)},
            {enGridColType.Step_OJudge_Count,  null},
            {enGridColType.Step_OJudge_Ratio,  null},
            {enGridColType.Piece_Judge_Count,  typeof(eJudge)},
            {enGridColType.Piece_Judge_Ratio,  typeof(eJudge)},
            {enGridColType.Piece_OJudge_Count,  null},
            {enGridColType.Piece_OJudge_Ratio,  null},
            {enGridColType.Sheet_Judge_Count,  typeof(eJudge)},
            {enGridColType.Sheet_Judge_Ratio,  typeof(eJudge)},
            {enGridColType.Sheet_OJudge_Count,  null},
            {enGridColType.Sheet_OJudge_Ratio,  null}
        };

    }
}
