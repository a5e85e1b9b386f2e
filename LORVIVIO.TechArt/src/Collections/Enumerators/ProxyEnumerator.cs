using System;
using System.Collections;
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Collections.Enumerators
{
    /// <summary>
    /// Walks a source enumerator and hands out each item through a conversion function, so a
    /// collection can be exposed as another (e.g. read-only) item type without copying it.
    /// </summary>
    public class ProxyEnumerator<TSource, TTarget> : IEnumerator<TTarget>
    {
        #region Fields
        private readonly IEnumerator<TSource> _sourceEnumerator;
        private readonly Func<TSource, TTarget> _conversionFunc;
        #endregion // Fields

        #region Constructor(s)
        public ProxyEnumerator(IEnumerator<TSource> sourceEnumerator, Func<TSource, TTarget> conversionFunc)
        {
            _sourceEnumerator = sourceEnumerator;
            _conversionFunc = conversionFunc;
        }
        #endregion // Constructor(s)

        #region IEnumerator<TTarget>
        public TTarget Current
        {
            get { return _conversionFunc(_sourceEnumerator.Current); }
        }

        Object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return _sourceEnumerator.MoveNext();
        }

        public void Reset()
        {
            _sourceEnumerator.Reset();
        }

        public void Dispose()
        {
            _sourceEnumerator.Dispose();
        }
        #endregion // IEnumerator<TTarget>
    }
}
