// Stand-in for Prism's Collection<T>.AddRange extension, written from this code's call (NumericComboBox.cs); not Prism's own source.
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
            return collection;
        }
    }
}
