/*
 * Presents another read-only list as a list of a different item type by running a conversion
 * function on each item as it is read by index or enumerated. Count and positions come straight
 * from the source, so later changes to it show through.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Collections
{
    public class ReadOnlyProxyList<TItem, TItemReadOnly> : IReadOnlyList<TItemReadOnly>
    {
        public int Count => SourceList.Count;

        private Func<TItem, TItemReadOnly> ConversionFunc { get; }

        private IReadOnlyList<TItem> SourceList { get; }

        public TItemReadOnly this[int index] => ConversionFunc(SourceList[index]);



        public ReadOnlyProxyList(IReadOnlyList<TItem> sourceList, Func<TItem, TItemReadOnly> conversionFunc)
        {
            SourceList = sourceList;
            ConversionFunc = conversionFunc;
        }



        public IEnumerator<TItemReadOnly> GetEnumerator()
        {
            // Enumeration uses the same conversion function as the indexer.
            return new Enumerators.ProxyEnumerator<TItem, TItemReadOnly>(SourceList.GetEnumerator(),
                ConversionFunc);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
