namespace LORVIVIO.TechArt.Data.Generic
{

    /// <summary>
    /// Generic data class that encapsulates a UInt32 instance.
    /// </summary>
    public class ReadOnlyUInt32Data : ReadOnlyData, IUInt32Data
    {
        #region Private Members
        /// <summary>
        /// Reference to a member instance where the editable object will be stored.
        /// </summary>
        private UInt32Data UInt32Data { get; }
        #endregion // Private Members

        #region Constructors
        /// <summary>
        /// Initialises a read-only view over the supplied object, locking it.
        /// </summary>
        public ReadOnlyUInt32Data(UInt32Data uInt32Data)
            : base(uInt32Data)
        {
            // Locks the wrapped object, so the instance passed in can no longer be changed.
            uInt32Data.Lock();
            this.UInt32Data = uInt32Data;
        }
        #endregion // Constructors

        #region Value - Data
        public uint Value
        {
            get { return (this.UInt32Data.Value); }
        }
        #endregion // Value - Data

        #region ToEditable Method
        /// <summary>
        /// Returns the editable version of this class.
        /// </summary>
        /// <returns>The editable version of the current object.</returns>
        public UInt32Data ToEditable()
        {
            // Returns an independent unlocked copy.
            return (this.UInt32Data.DeepCopy());
        }
        #endregion // ToEditable Method
    } // ReadOnlyUInt32Data {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
