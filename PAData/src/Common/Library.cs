using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PAData.Common
{
    /// <summary>
    /// Paths and work folders, date and time formats, and the formatting of measured values.
    /// </summary>
    public static class Library
    {
        public enum eDateFormatType
        {
            /// <summary>The date in the configured order.</summary>
            Default,
            /// <summary>The date as year, month, day whatever the configured order.</summary>
            YMD,
            /// <summary>The date in the configured order (as Default).</summary>
            Date,
            /// <summary>The date in the configured order with the time down to milliseconds.</summary>
            WithMS,
        }

        #region Paths and work folders

        internal const string APP_DIR_NAME = "ProcessAnalyzer";
        internal const string WORK_DIR_PREFIX = "Work_";

        /// <summary>The per-user folder of the settings.</summary>
        public static string GetLocalAppDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APP_DIR_NAME);
        }

        /// <summary>The folder beside the program that holds the sample analyses (*.hpa).</summary>
        public static string SampleDataDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleData");

        /// <summary>
        /// Deletes the work folders that instances which no longer run left in the temporary
        /// folder. The work folder of a running instance is kept.
        /// </summary>
        public static void DeleteWorkDirAllUnused(AppConfig Config)
        {
            if (Config == null || !Directory.Exists(Config.TmpRootDir)) return;
            var current = Process.GetCurrentProcess();
            foreach (var dir in Directory.GetDirectories(Config.TmpRootDir, WORK_DIR_PREFIX + "*"))
            {
                if (!int.TryParse(Path.GetFileName(dir).Substring(WORK_DIR_PREFIX.Length), out var pid)) continue;
                if (pid == current.Id || IsRunning(pid, current.ProcessName)) continue;
                DeleteDirectory(dir);
            }
        }

        /// <summary>Deletes this instance's work folder and the folder the open analysis is kept in.</summary>
        public static void DeleteWorkDir(AppConfig Config, MainData Data)
        {
            if (Data != null) DeleteDirectory(Data.HPAData.WorkDir);
            if (Config != null) DeleteDirectory(Config.TmpWorkDir);
        }

        /// <summary>Deletes the folder of the downloaded update files.</summary>
        public static void DeleteInstallerDir(AppConfig Config)
        {
            if (Config != null) DeleteDirectory(Config.TmpInstallerDir);
        }

        static bool IsRunning(int Pid, string ProcessName)
        {
            try
            {
                using (var p = Process.GetProcessById(Pid))
                {
                    return !p.HasExited && p.ProcessName == ProcessName;
                }
            }
            catch
            {
                return false;
            }
        }

        internal static void DeleteDirectory(string Dir)
        {
            try
            {
                if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            }
            catch
            {
                // A file still in use keeps the folder until the next clean-up.
            }
        }

        /// <summary>
        /// The given folders and all their subfolders, each once (folders that don't exist are
        /// passed on as they are). A subfolder that can't be read throws, as it would when the
        /// result files are looked for in it.
        /// </summary>
        public static IEnumerable<string> GetUniqRecursiveDirectory(IEnumerable<string> Dirs)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var dir in Dirs)
            {
                var all = new List<string> { dir };
                if (Directory.Exists(dir)) all.AddRange(Directory.GetDirectories(dir, "*", SearchOption.AllDirectories));
                foreach (var d in all)
                {
                    var key = Path.GetFullPath(d).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    if (seen.Add(key)) yield return d;
                }
            }
        }

        #endregion

        #region Date and time formats

        /// <summary>The earliest date the charts take (OLE automation date 0).</summary>
        public static readonly DateTime DATE_TIME_ZERO = DateTime.FromOADate(0);

        /// <summary>The date, or DATE_TIME_ZERO when it lies before it.</summary>
        public static DateTime PositiveDateTime(DateTime Value)
        {
            return Value < DATE_TIME_ZERO ? DATE_TIME_ZERO : Value;
        }

        static eDateOrder DateOrder = eDateOrder.YMD;
        static eDateDelimiter DateDelimiter = eDateDelimiter.Slash;

        /// <summary>The date format of the settings (see UpdateDateTimeFormat).</summary>
        public static string DateFormat_UI { get; private set; } = GetDateFormat_UI_Detail(eDateFormatType.Default, eDateOrder.YMD, eDateDelimiter.Slash);
        /// <summary>The short time format of the current culture.</summary>
        public static string ShortTimeFormat { get; private set; } = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
        /// <summary>The long time format of the current culture.</summary>
        public static string LongTimeFormat { get; private set; } = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

        /// <summary>
        /// Rebuilds the formats from the date order and delimiter of the settings and from the
        /// current culture's time patterns.
        /// </summary>
        public static void UpdateDateTimeFormat(AppConfig Config)
        {
            if (Config != null)
            {
                DateOrder = Config.DateOrder;
                DateDelimiter = Config.DateDelimiter;
            }
            DateFormat_UI = GetDateFormat_UI_Detail(eDateFormatType.Default, DateOrder, DateDelimiter);
            ShortTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            LongTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
        }

        /// <summary>A date format in the order and delimiter of the settings.</summary>
        public static string GetDateFormat_UI(eDateFormatType Type, string Year, string Month, string Day)
        {
            return GetDateFormat_UI_Detail(Type, DateOrder, DateDelimiter, Year, Month, Day);
        }

        /// <summary>
        /// A date format from the given year, month and day parts; an empty part is left out. The
        /// delimiter is quoted, so it appears as it is whatever the culture.
        /// </summary>
        public static string GetDateFormat_UI_Detail(eDateFormatType Type, eDateOrder Order, eDateDelimiter Delimiter, string Year = "yyyy", string Month = "MM", string Day = "dd")
        {
            string[] parts;
            switch (Type == eDateFormatType.YMD ? eDateOrder.YMD : Order)
            {
                case eDateOrder.MDY: parts = new[] { Month, Day, Year }; break;
                case eDateOrder.DMY: parts = new[] { Day, Month, Year }; break;
                default: parts = new[] { Year, Month, Day }; break;
            }
            string sep;
            switch (Delimiter)
            {
                case eDateDelimiter.Hyphen: sep = "'-'"; break;
                case eDateDelimiter.Dot: sep = "'.'"; break;
                default: sep = "'/'"; break;
            }
            var format = string.Join(sep, parts.Where(p => !string.IsNullOrEmpty(p)));
            if (Type == eDateFormatType.WithMS)
            {
                format += " HH':'mm':'ss.fff";
            }
            return format;
        }

        #endregion

        #region Values and units

        static readonly string[] AUX_UNITS = { "p", "n", "µ", "m", "", "k", "M", "G", "T" };
        const int AUX_MIN = -4;
        const int AUX_MAX = 4;

        /// <summary>The SI prefix of 1000^n ("m" for -1, "k" for 1).</summary>
        public static string GetAuxUnit(int n)
        {
            return (n < AUX_MIN || n > AUX_MAX) ? "" : AUX_UNITS[n - AUX_MIN];
        }

        /// <summary>
        /// Splits a value into ScaledValue × 1000^n with 1 ≤ |ScaledValue| &lt; 1000 (n from -4 to 4;
        /// 0 for zero, NaN and infinity).
        /// </summary>
        public static void GetAuxUnitValue(float Value, ref float ScaledValue, ref int n)
        {
            n = 0;
            if (Value != 0 && !float.IsNaN(Value) && !float.IsInfinity(Value))
            {
                n = (int)Math.Floor(GetDoubleIndex(Value) / 3.0);
                n = Math.Max(AUX_MIN, Math.Min(AUX_MAX, n));
            }
            ScaledValue = (float)(Value / Math.Pow(1000, n));
        }

        /// <summary>The decimal exponent of a value (floor of log10 |v|); 0 for zero, NaN and infinity.</summary>
        public static int GetDoubleIndex(double Value)
        {
            if (Value == 0 || double.IsNaN(Value) || double.IsInfinity(Value)) return 0;
            var abs = Math.Abs(Value);
            var idx = (int)Math.Floor(Math.Log10(abs));
            // Log10 may miss an exact power of ten by one ulp.
            if (Math.Pow(10, idx + 1) <= abs) idx++;
            else if (Math.Pow(10, idx) > abs) idx--;
            return idx;
        }

        /// <summary>Rounds to the given number of significant digits; zero, NaN and infinity stay.</summary>
        public static double RoundSig(double Value, int Digits)
        {
            if (Value == 0 || double.IsNaN(Value) || double.IsInfinity(Value) || Digits <= 0) return Value;
            int e = Digits - 1 - GetDoubleIndex(Value);
            if (e >= 0)
            {
                var p = Math.Pow(10, e);
                return Math.Round(Value * p, MidpointRounding.AwayFromZero) / p;
            }
            else
            {
                var p = Math.Pow(10, -e);
                return Math.Round(Value / p, MidpointRounding.AwayFromZero) * p;
            }
        }

        /// <summary>
        /// A value with the given significant digits, an SI prefix and the unit ("4.200mΩ"). NaN and
        /// infinity give the culture's symbols.
        /// </summary>
        public static string GetValueString(float Value, int Digit, eUnit Unit = eUnit.Undef)
        {
            if (float.IsNaN(Value) || float.IsInfinity(Value)) return Value.ToString();
            float scaled = 0;
            int n = 0;
            GetAuxUnitValue(Value, ref scaled, ref n);
            var rounded = RoundSig(scaled, Digit);
            if (Math.Abs(rounded) >= 1000 && n < AUX_MAX)
            {
                // Rounding carried into the next prefix (999.96 -> 1.000k).
                n++;
                rounded = RoundSig(rounded / 1000, Digit);
            }
            var decimals = Math.Max(0, Digit - 1 - GetDoubleIndex(rounded));
            return rounded.ToString("F" + decimals) + GetAuxUnit(n) + GetUnit(Unit);
        }

        /// <summary>
        /// A ratio as a percentage (1.02 gives "102.0%"). A ratio above Max or below Min shows as
        /// "&gt;" or "&lt;" that bound.
        /// </summary>
        public static string GetValuePercentString(float Value, int Digit = 1, float Min = float.NegativeInfinity, float Max = float.PositiveInfinity)
        {
            if (float.IsNaN(Value)) return Value.ToString();
            var format = "F" + Math.Max(0, Digit);
            if (Value > Max) return ">" + ((double)Max * 100).ToString(format) + "%";
            if (Value < Min) return "<" + ((double)Min * 100).ToString(format) + "%";
            return ((double)Value * 100).ToString(format) + "%";
        }

        /// <summary>The symbol of a unit.</summary>
        public static string GetUnit(eUnit Unit)
        {
            switch (Unit)
            {
                case eUnit.Ohm: return "Ω";
                case eUnit.F: return "F";
                case eUnit.H: return "H";
                case eUnit.V: return "V";
                case eUnit.A: return "A";
                case eUnit.s: return "s";
                case eUnit.Deg: return "°";
                case eUnit.Rad: return "rad";
                default: return "";
            }
        }

        /// <summary>What a measurement mode measures and which values the views show for it.</summary>
        public static MeasModeInfo GetMeasModeInfo(eMeasMode MeasMode)
        {
            switch (MeasMode)
            {
                case eMeasMode.Resistance: return Electrical("Resistance", eUnit.Ohm, eAcDc.Dc);
                case eMeasMode.Capacitance: return Electrical("Capacitance", eUnit.F, eAcDc.Ac);
                case eMeasMode.Inductance: return Electrical("Inductance", eUnit.H, eAcDc.Ac);
                case eMeasMode.Impedance: return Electrical("Impedance", eUnit.Ohm, eAcDc.Ac);
                case eMeasMode.Voltage: return Electrical("Voltage", eUnit.V, eAcDc.Dc);
                case eMeasMode.Current: return Electrical("Current", eUnit.A, eAcDc.Dc);
                case eMeasMode.OperationTime:
                case eMeasMode.ReactionTime:
                case eMeasMode.ReleaseTime:
                case eMeasMode.ResponseTime:
                case eMeasMode.StepTime:
                    // Times have no reference, limits or range; the axis starts at 0.
                    return new MeasModeInfo(MeasMode.ToString(), eUnit.s, eAcDc.Dc, true, false, false, true, false, false);
                default:
                    return new MeasModeInfo("", eUnit.Undef, eAcDc.Dc, true, false, false, false, false, false);
            }
        }

        static MeasModeInfo Electrical(string Name, eUnit Unit, eAcDc AcDc)
        {
            return new MeasModeInfo(Name, Unit, AcDc, true, true, true, true, true, true);
        }

        /// <summary>CSV text: one line per row; a cell holding a comma, quote or line break is quoted.</summary>
        public static string ConvertToCSV(List<List<string>> Data)
        {
            return string.Join("\r\n", Data.Select(row => string.Join(",", row.Select(QuoteCSV))));
        }

        static string QuoteCSV(string Cell)
        {
            if (Cell == null) return "";
            if (Cell.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return Cell;
            return "\"" + Cell.Replace("\"", "\"\"") + "\"";
        }

        #endregion
    }
}
