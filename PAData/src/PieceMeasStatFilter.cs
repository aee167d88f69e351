/*
 * Keeps the set of measurement categories used in the singularity-degree statistics and turns it
 * to and from XML. The set starts with every category DataDefine.CanUseForSingularValue accepts.
 * FromXml keeps that default when the element or its list is absent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PAData
{
    /// <summary>The measurement categories that enter the singularity-degree statistics.</summary>
    public class PieceMeasStatFilter
    {
        /// <summary>
        /// A HashSet, so adding a category twice keeps one copy.
        /// </summary>
        public ICollection<eMeasCategory> TargetCategory { get; } = new HashSet<eMeasCategory>(
            System.Enum.GetValues(typeof(eMeasCategory)).Cast<eMeasCategory>().Where(DataDefine.CanUseForSingularValue));

        /// <summary>The filter as XML; the list is sorted, so equal filters give equal text.</summary>
        public string ConvertToXmlString() => ToXml().ToString();

        internal XElement ToXml()
        {
            return new XElement(nameof(PieceMeasStatFilter),
                new XElement(nameof(TargetCategory), TargetCategory.OrderBy(e => e).Select(e => new XElement("Item", e))));
        }

        internal static PieceMeasStatFilter FromXml(XElement Element)
        {
            var ret = new PieceMeasStatFilter();
            var target = Element?.Element(nameof(TargetCategory));
            if (target == null) return ret;
            // A list that is present replaces the defaults, so an empty list leaves no category.
            ret.TargetCategory.Clear();
            foreach (var item in target.Elements("Item"))
            {
                // Items that Enum.TryParse rejects are skipped without error.
                if (System.Enum.TryParse<eMeasCategory>(item.Value, out var category)) ret.TargetCategory.Add(category);
            }
            return ret;
        }
    }
}
