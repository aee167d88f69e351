/*
 * Keeps a most-recent-first list of analysis paths compared without regard to case, so adding a
 * path again moves it to the front instead of duplicating it; ToXml and FromXml store it as Item
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PAData
{
    /// <summary>The recently used .hpa files, the latest first.</summary>
    public class History
    {
        readonly List<string> Items = new List<string>();

        public IEnumerable<string> HistItems => Items.AsReadOnly();

        public bool Has(string HPAPath) => Items.Any(e => string.Equals(e, HPAPath, StringComparison.OrdinalIgnoreCase));

        public void Add(string HPAPath)
        {
            // Removing first means an entry differing only in case is dropped, and the new
            // spelling takes index 0.
            Remove(HPAPath);
            Items.Insert(0, HPAPath);
        }

        public void Remove(string HPAPath) => Items.RemoveAll(e => string.Equals(e, HPAPath, StringComparison.OrdinalIgnoreCase));

        public void Clear() => Items.Clear();

        internal XElement ToXml() => new XElement(nameof(History), Items.Select(e => new XElement("Item", e)));

        internal static History FromXml(XElement Element)
        {
            var ret = new History();
            if (Element != null) ret.Items.AddRange(Element.Elements("Item").Select(e => e.Value));
            return ret;
        }
    }
}
