using System;

namespace LORVIVIO.Base.Collections
{
    /// <summary>
    /// Two values kept together; both can be changed after construction.
    /// </summary>
    public class Pair<T1, T2>
    {
        #region Properties
        /// <summary>
        /// First value.
        /// </summary>
        public T1 First
        {
            get;
            set;
        }

        /// <summary>
        /// Second value.
        /// </summary>
        public T2 Second
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A pair of default values.
        /// </summary>
        public Pair()
        {
        }

        /// <summary>
        /// A pair of the given values.
        /// </summary>
        public Pair(T1 first, T2 second)
        {
            this.First = first;
            this.Second = second;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Collections namespace
