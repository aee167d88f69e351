/*
 * Holds display colours per judgment as rows that store a packed 32-bit ARGB value, converting to
 * WPF Color only in the Color property and when brushes are built. Initialize fills the
 * judgment-code lists from fixed defaults and leaves each output-judgment list with one blank-name
 * row. FromXml starts from those defaults and overlays the XML, while ToXml writes every list as
 * Item elements with Judg and Color attributes. GetSolidColorBrushDict turns the sheet and piece
 * lists into frozen brushes keyed by judgment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using System.Xml.Linq;

namespace PAData
{
    /// <summary>
    /// The display colour of each judgment and output judgment. Colours are kept as ARGB values;
    /// only Color and GetSolidColorBrushDict hand out WPF types.
    /// </summary>
    public class JudgmentColorTable
    {
        /// <summary>One row of the table: a judgment and its colour.</summary>
        public class JudgColor<T> : INotifyPropertyChanged
        {
            public T Judg { get; private set; }

            public Color Color
            {
                // Bits 24-31 give alpha, then red, green and blue; e.g. 0xFF4169E1 gives A=255,
                // R=65, G=105, B=225.
                get => Color.FromArgb((byte)(Argb >> 24), (byte)(Argb >> 16), (byte)(Argb >> 8), (byte)Argb);
                set
                {
                    // Argb changes with Color, but only Color is announced through
                    // PropertyChanged.
                    Argb = ToArgb(value);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Color)));
                }
            }

            internal uint Argb { get; private set; }

            /// <summary>IsUserAdded (true for an output judgment the user added) changes nothing in the table.</summary>
            public JudgColor(T Judg, Color Color, bool IsUserAdded)
            {
                this.Judg = Judg;
                this.Argb = ToArgb(Color);
            }

            /// <summary>
            /// A row from an ARGB value. It is made without running a constructor: a second
            /// constructor beside the one taking a WPF Color makes the runtime load WPF to tell them
            /// apart, and this path must also run where WPF is missing (tests under Mono).
            /// </summary>
            internal static JudgColor<T> FromArgb(T Judg, uint Argb)
            {
                // GetUninitializedObject runs no constructor or field initializer, so everything
                // but Judg and Argb stays at its default, PropertyChanged included.
                var ret = (JudgColor<T>)FormatterServices.GetUninitializedObject(typeof(JudgColor<T>));
                ret.Judg = Judg;
                ret.Argb = Argb;
                return ret;
            }

            /// <summary>
            /// The inverse of the Color getter: A=255 with R, G and B of 128 packs to 0xFF808080,
            /// which is DEFAULT_ARGB.
            /// </summary>
            static uint ToArgb(Color c) => ((uint)c.A << 24) | ((uint)c.R << 16) | ((uint)c.G << 8) | c.B;

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>The brushes of the judgments, for drawing.</summary>
        public class BrushDict
        {
            public Dictionary<eJudge, SolidColorBrush> SheetJudg;
            public Dictionary<eJudge, SolidColorBrush> PieceJudg;
            public Dictionary<string, SolidColorBrush> SheetOJudg;
            public Dictionary<string, SolidColorBrush> PieceOJudg;
        }

        internal const uint DEFAULT_ARGB = 0xFF808080;
        /// <summary>
        /// Only the codes listed here get a row from Initialize; another code gets one only when
        /// FromXml reads it.
        /// </summary>
        static readonly Dictionary<eJudge, uint> DefaultJudge = new Dictionary<eJudge, uint>
        {
            { eJudge.None, DEFAULT_ARGB },
            { eJudge.OK, 0xFF4169E1 },
            { eJudge.NG, 0xFFDC143C },
        };
        static readonly Dictionary<eJudgmentCodeStep, uint> DefaultStep = new Dictionary<eJudgmentCodeStep, uint>
        {
            { eJudgmentCodeStep.No, DEFAULT_ARGB },
            { eJudgmentCodeStep.Pass, 0xFF4169E1 },
            { eJudgmentCodeStep.NG, 0xFFDC143C },
            { eJudgmentCodeStep.Undefined, 0xFFFFA500 },
        };

        /// <summary>
        /// The getter-only collections are edited in place by Initialize and FromXml, so views
        /// bound to them see rows cleared, added and replaced.
        /// </summary>
        public ObservableCollection<JudgColor<eJudge>> SheetJudgColor { get; } = new ObservableCollection<JudgColor<eJudge>>();
        public ObservableCollection<JudgColor<eJudge>> PieceJudgColor { get; } = new ObservableCollection<JudgColor<eJudge>>();
        public ObservableCollection<JudgColor<eJudgmentCodeStep>> StepJudgColor { get; } = new ObservableCollection<JudgColor<eJudgmentCodeStep>>();
        public ObservableCollection<JudgColor<string>> SheetOJudgColor { get; } = new ObservableCollection<JudgColor<string>>();
        public ObservableCollection<JudgColor<string>> PieceOJudgColor { get; } = new ObservableCollection<JudgColor<string>>();
        public ObservableCollection<JudgColor<string>> StepOJudgColor { get; } = new ObservableCollection<JudgColor<string>>();

        public JudgmentColorTable()
        {
            Initialize();
        }

        /// <summary>
        /// Back to the default colours: every judgment code with its default, and of the output
        /// judgments only the blank one (no output judgment).
        /// </summary>
        public void Initialize()
        {
            // Reset clears first, so rows added since are dropped and only the defaults remain.
            Reset(SheetJudgColor, DefaultJudge);
            Reset(PieceJudgColor, DefaultJudge);
            Reset(StepJudgColor, DefaultStep);
            foreach (var list in new[] { SheetOJudgColor, PieceOJudgColor, StepOJudgColor })
            {
                list.Clear();
                list.Add(JudgColor<string>.FromArgb("", DEFAULT_ARGB));
            }
        }

        static void Reset<T>(ObservableCollection<JudgColor<T>> List, Dictionary<T, uint> Defaults)
        {
            List.Clear();
            foreach (var pair in Defaults)
            {
                List.Add(JudgColor<T>.FromArgb(pair.Key, pair.Value));
            }
        }

        public BrushDict GetSolidColorBrushDict()
        {
            return new BrushDict
            {
                SheetJudg = ToBrushes(SheetJudgColor),
                PieceJudg = ToBrushes(PieceJudgColor),
                SheetOJudg = ToBrushes(SheetOJudgColor),
                PieceOJudg = ToBrushes(PieceOJudgColor),
            };
        }

        static Dictionary<T, SolidColorBrush> ToBrushes<T>(IEnumerable<JudgColor<T>> List)
        {
            var ret = new Dictionary<T, SolidColorBrush>();
            foreach (var item in List)
            {
                var brush = new SolidColorBrush(item.Color);
                // A frozen brush can't be changed and can be used from other threads; a repeated
                // Judg keeps its last row's brush.
                brush.Freeze();
                ret[item.Judg] = brush;
            }
            return ret;
        }

        #region XML

        internal XElement ToXml()
        {
            return new XElement(nameof(JudgmentColorTable),
                ListToXml(nameof(SheetJudgColor), SheetJudgColor),
                ListToXml(nameof(PieceJudgColor), PieceJudgColor),
                ListToXml(nameof(StepJudgColor), StepJudgColor),
                ListToXml(nameof(SheetOJudgColor), SheetOJudgColor),
                ListToXml(nameof(PieceOJudgColor), PieceOJudgColor),
                ListToXml(nameof(StepOJudgColor), StepOJudgColor));
        }

        static XElement ListToXml<T>(string Name, IEnumerable<JudgColor<T>> List)
        {
            // Judg is written by ToString, the enum name for codes, which ReadCodes parses back,
            // or the name itself for output judgments.
            return new XElement(Name, List.Select(e => new XElement("Item",
                new XAttribute("Judg", e.Judg.ToString()),
                new XAttribute("Color", XmlHelper.ArgbToString(e.Argb)))));
        }

        /// <summary>
        /// The table of the XML. A judgment code the XML doesn't name keeps its default colour;
        /// the output judgment lists are taken as the XML has them.
        /// </summary>
        internal static JudgmentColorTable FromXml(XElement Element)
        {
            var ret = new JudgmentColorTable();
            if (Element == null) return ret;
            ReadCodes(Element.Element(nameof(SheetJudgColor)), ret.SheetJudgColor);
            ReadCodes(Element.Element(nameof(PieceJudgColor)), ret.PieceJudgColor);
            ReadCodes(Element.Element(nameof(StepJudgColor)), ret.StepJudgColor);
            ReadNames(Element.Element(nameof(SheetOJudgColor)), ret.SheetOJudgColor);
            ReadNames(Element.Element(nameof(PieceOJudgColor)), ret.PieceOJudgColor);
            ReadNames(Element.Element(nameof(StepOJudgColor)), ret.StepOJudgColor);
            return ret;
        }

        static void ReadCodes<T>(XElement Element, ObservableCollection<JudgColor<T>> List) where T : struct
        {
            if (Element == null) return;
            foreach (var item in Element.Elements("Item"))
            {
                // An item is skipped only on its own bad Judg or Color; Enum.TryParse also accepts
                // numbers, so "7" parses even when no code has that value and is appended as a new
                // row.
                if (!Enum.TryParse<T>((string)item.Attribute("Judg"), out var judg)) continue;
                if (!XmlHelper.TryParseArgb((string)item.Attribute("Color"), out var argb)) continue;
                // The copy gives FindIndex; replacing at the found index keeps the row's position
                // in the list.
                var index = List.ToList().FindIndex(e => e.Judg.Equals(judg));
                var entry = JudgColor<T>.FromArgb(judg, argb);
                if (index < 0) List.Add(entry); else List[index] = entry;
            }
        }

        static void ReadNames(XElement Element, ObservableCollection<JudgColor<string>> List)
        {
            if (Element == null) return;
            // Clearing happens only when the element exists, so a missing list keeps its blank
            // default row while an empty one leaves the list empty.
            List.Clear();
            foreach (var item in Element.Elements("Item"))
            {
                var judg = (string)item.Attribute("Judg");
                // The first item of a name wins, compared by case; this check runs before the
                // colour parse, so an item with an unreadable colour doesn't block a later one of
                // the same name.
                if (judg == null || List.Any(e => e.Judg == judg)) continue;
                if (!XmlHelper.TryParseArgb((string)item.Attribute("Color"), out var argb)) continue;
                List.Add(JudgColor<string>.FromArgb(judg, argb));
            }
        }

        #endregion
    }
}
