/*
 * Small sequence helpers: a linear index search over read-only lists and a filter that drops null
 * references.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivoVio.Library.Extension
{
    public static class IReadOnlyListExtension
    {
        /// <summary>
        /// 指定された要素のインデックスを求めます。
        /// </summary>
        public static int IndexOf<T>(this IReadOnlyList<T> self, T elementToFind)
        {
            if (self == null) throw new ArgumentNullException("self");

            var i = 0;
            foreach (T element in self)
            {
                // Object.Equals handles null on either side, so a null element matches a null
                // target; the first match wins.
                if (Equals(element, elementToFind)) return i;
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Nullを除いたEnumerableを返します。
        /// </summary>
        public static IEnumerable<T> ExcludeNull<T>(this IEnumerable<T> source) where T : class
        {
            // The filter keeps order and runs lazily when the result is enumerated, but a null
            // source makes Where throw ArgumentNullException at call time.
            return source
                .Where((x) => x != null)
                .OfType<T>();
        }
    }
}
