/*
 * The indexer returns null for a missing key instead of throwing; setting goes straight to the
 * base indexer.
 */
using System;
using System.Runtime.CompilerServices;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.MaxUtils
{
    public class MaxObservableDictionary : ObservableDictionary<String, Object>
    {
        public new Object this[String key]
        {
            get { return ContainsKey(key) ? base[key] : null; }
            set { base[key] = value; }
        }
    }
}
