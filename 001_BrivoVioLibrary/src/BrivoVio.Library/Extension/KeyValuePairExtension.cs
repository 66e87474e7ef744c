/*
 * Builds a key/value pair, appends it to the list and returns that same pair to the caller.
 */
using System;
using System.Collections.Generic;

namespace BrivoVio.Library.Extension
{
    public static class KeyValuePairExtension
    {
        /// <summary>
        /// KeyValuePairを作成して、listに保存し、生成した値を返します。
        /// </summary>
        public static KeyValuePair<T1, T2> AddPair<T1, T2>(this List<KeyValuePair<T1, T2>> list, T1 key, T2 value)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            // Keys are not checked, so adding the same key twice leaves two entries in the list.
            var kv = new KeyValuePair<T1, T2>(key, value);
            list.Add(kv);
            return kv;
        }
    }
}
