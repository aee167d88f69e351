using System;
using System.Collections.Generic;
using System.Linq;

namespace PAData.Extension.EnumerableEx
{
    /// <summary>
    /// Sequence helpers. The namespace and the class share one name; callers import the namespace.
    /// </summary>
    public static class EnumerableEx
    {
        /// <summary>Count numbers from Start: Range(1, 3) gives 1, 2, 3.</summary>
        public static IEnumerable<uint> Range(uint Start, uint Count)
        {
            for (uint i = 0; i < Count; i++)
            {
                yield return Start + i;
            }
        }

        /// <summary>Top to Last, both included; empty when Last is below Top.</summary>
        public static IEnumerable<uint> RangeTopLast(this uint Top, uint Last)
        {
            return Last < Top ? Enumerable.Empty<uint>() : Range(Top, Last - Top + 1);
        }

        /// <summary>One CSV line of the converted elements.</summary>
        public static string ConvertToCSV<T>(this IEnumerable<T> Source, Func<T, string> Converter)
        {
            return string.Join(",", Source.Select(Converter));
        }

        /// <summary>The first element with the smallest key; throws on an empty sequence.</summary>
        public static T MinBy<T, TKey>(this IEnumerable<T> Source, Func<T, TKey> KeySelector)
        {
            var comparer = Comparer<TKey>.Default;
            using (var e = Source.GetEnumerator())
            {
                if (!e.MoveNext()) throw new InvalidOperationException("Sequence contains no elements");
                var min = e.Current;
                var minKey = KeySelector(min);
                while (e.MoveNext())
                {
                    var key = KeySelector(e.Current);
                    if (comparer.Compare(key, minKey) < 0)
                    {
                        min = e.Current;
                        minKey = key;
                    }
                }
                return min;
            }
        }
    }
}
