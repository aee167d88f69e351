/*
 * Holds which step results the measurement statistics leave out, and converts these settings to
 * and from XML. ToXml writes the two flags and the two sets, with each entry as an Item element in
 * sorted order. FromXml starts from a new filter's defaults and replaces only what the element
 * contains, so a settings file that lacks some part keeps that part's default.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PAData
{
    /// <summary>
    /// Which step results the measurement statistics leave out: those with an omitted judgment
    /// code (when UseStepMeasStatJudgFilter) or an omitted output judgment (when
    /// UseStepMeasStatOJudgFilter).
    /// </summary>
    public class StepMeasStatFilter
    {
        /// <summary>
        /// Defaults to NG alone. FromXml clears the set only when an OmitJudgment element is
        /// present, so an absent element keeps NG while an empty one omits nothing.
        /// </summary>
        public ICollection<eJudgmentCodeStep> OmitJudgment { get; } = new HashSet<eJudgmentCodeStep> { eJudgmentCodeStep.NG };
        public ICollection<string> OmitOJudgment { get; } = new HashSet<string> { "" };
        public bool UseStepMeasStatJudgFilter { get; set; }
        public bool UseStepMeasStatOJudgFilter { get; set; }

        /// <summary>The filter as XML; the lists are sorted, so equal filters give equal text.</summary>
        public string ConvertToXmlString() => ToXml().ToString();

        internal XElement ToXml()
        {
            return new XElement(nameof(StepMeasStatFilter),
                new XElement(nameof(UseStepMeasStatJudgFilter), UseStepMeasStatJudgFilter),
                new XElement(nameof(UseStepMeasStatOJudgFilter), UseStepMeasStatOJudgFilter),
                new XElement(nameof(OmitJudgment), OmitJudgment.OrderBy(e => e).Select(e => new XElement("Item", e))),
                new XElement(nameof(OmitOJudgment), OmitOJudgment.OrderBy(e => e, System.StringComparer.Ordinal).Select(e => new XElement("Item", e))));
        }

        internal static StepMeasStatFilter FromXml(XElement Element)
        {
            var ret = new StepMeasStatFilter();
            // A null element gives the defaults: both flags off, with NG and the empty output
            // judgment omitted.
            if (Element == null) return ret;
            ret.UseStepMeasStatJudgFilter = XmlHelper.ReadBool(Element, nameof(UseStepMeasStatJudgFilter), false);
            ret.UseStepMeasStatOJudgFilter = XmlHelper.ReadBool(Element, nameof(UseStepMeasStatOJudgFilter), false);
            var judg = Element.Element(nameof(OmitJudgment));
            if (judg != null)
            {
                ret.OmitJudgment.Clear();
                foreach (var item in judg.Elements("Item"))
                {
                    // Items that do not parse are dropped. Enum.TryParse also accepts numeric
                    // text, even for a value the enum does not define.
                    if (System.Enum.TryParse<eJudgmentCodeStep>(item.Value, out var code)) ret.OmitJudgment.Add(code);
                }
            }
            var ojudg = Element.Element(nameof(OmitOJudgment));
            if (ojudg != null)
            {
                ret.OmitOJudgment.Clear();
                foreach (var item in ojudg.Elements("Item"))
                {
                    ret.OmitOJudgment.Add(item.Value);
                }
            }
            return ret;
        }
    }
}
