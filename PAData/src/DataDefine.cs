using System;
using System.IO;
using System.Linq;

namespace PAData
{
    /// <summary>
    /// File kinds and judgment texts. Test data comes as "*.td" (front) with "*.cop" (back), both
    /// of the kind Test_Result, or as XY-fly data "*.xyf"; an analysis is saved as "*.hpa".
    /// </summary>
    public static class DataDefine
    {
        /// <summary>Significant digits of the values in the grids.</summary>
        public const int GridDigit = 4;

        const string EXT_HPA = ".hpa";
        const string EXT_TD = ".td";
        const string EXT_TD_BACK = ".cop";
        const string EXT_XYFLY = ".xyf";

        static bool HasExt(string Path_, string Ext)
        {
            return !string.IsNullOrEmpty(Path_) && string.Equals(Path.GetExtension(Path_), Ext, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A *.hpa path, whether or not the file exists.</summary>
        public static bool IsHPAFile(string Path_) => HasExt(Path_, EXT_HPA);

        public static bool IsTestData(string Path_) => GetTestDataType(Path_) != eTestDataType.Unknown;

        public static eTestDataType GetTestDataType(string Path_)
        {
            if (HasExt(Path_, EXT_TD) || HasExt(Path_, EXT_TD_BACK)) return eTestDataType.Test_Result;
            if (HasExt(Path_, EXT_XYFLY)) return eTestDataType.XyFly;
            return eTestDataType.Unknown;
        }

        /// <summary>The extension (with its dot) of the front file of a kind.</summary>
        public static string GetExt(eTestDataType Type)
        {
            switch (Type)
            {
                case eTestDataType.Test_Result: return EXT_TD;
                case eTestDataType.XyFly: return EXT_XYFLY;
                default: return "";
            }
        }

        /// <summary>Whether test data of this file's kind comes with a back file ("" and null give None).</summary>
        public static eNeedReadBack GetNeedReadBack(string TestDataPath)
        {
            return GetTestDataType(TestDataPath) == eTestDataType.Test_Result ? eNeedReadBack.Required : eNeedReadBack.None;
        }

        /// <summary>Categories with measured values, which the singularity degree can take.</summary>
        public static bool CanUseForSingularValue(eMeasCategory MeasCategory)
        {
            switch (MeasCategory)
            {
                case eMeasCategory.Visual:
                case eMeasCategory.Function:
                case eMeasCategory.EAD:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>Whether a step judgment code is offered in the filter (all but "no judgment").</summary>
        public static bool IsUsed(eJudgmentCodeStep Judg) => Judg != eJudgmentCodeStep.No && Enum.IsDefined(typeof(eJudgmentCodeStep), Judg);

        public static string GetStringFromJudg(eJudge Judg)
        {
            switch (Judg)
            {
                case eJudge.None: return "-";
                case eJudge.OK: return "OK";
                case eJudge.NG: return "NG";
                default: return ((byte)Judg).ToString();
            }
        }

        public static string GetStringFromJudg(eJudgmentCodeStep Judg)
        {
            switch (Judg)
            {
                case eJudgmentCodeStep.No: return "";
                case eJudgmentCodeStep.Pass: return "Pass";
                case eJudgmentCodeStep.NG: return "NG";
                case eJudgmentCodeStep.Undefined: return "Undefined";
                default: return ((byte)Judg).ToString();
            }
        }

        /// <summary>An output judgment's name; the blank name (no output judgment) shows as "(Blank)".</summary>
        public static string GetStringFromJudg(string OJudg) => string.IsNullOrEmpty(OJudg) ? "(Blank)" : OJudg;

        static readonly char[] INVALID_OJUDG_CHARS = { ',', '"', '<', '>', '&' };

        /// <summary>A new output judgment name: not empty, no control characters, no , " &lt; &gt; &amp;.</summary>
        public static bool OJudgmentNameValidate(string Name)
        {
            return !string.IsNullOrEmpty(Name) && !Name.Any(char.IsControl) && Name.IndexOfAny(INVALID_OJUDG_CHARS) < 0;
        }
    }
}
