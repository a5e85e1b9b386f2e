namespace LORVIVIO.TechArt.Data.Generic
{
    using System.Collections.Generic;

    /// <summary>
    /// Read-only view of a UInt32ListData; building it locks the source.
    /// </summary>
    public class ReadOnlyUInt32ListData : ReadOnlyListData, IUInt32ListData
    {
        #region Private Members
        /// <summary>
        /// Reference to a member instance where the editable object will be stored.
        /// </summary>
        private UInt32ListData UInt32ListData { get; }
        #endregion // Private Members

        #region Constructors
        /// <summary>
        /// Initialises a read-only view over the supplied object, locking it.
        /// </summary>
        public ReadOnlyUInt32ListData(UInt32ListData uInt32ListData)
            : base(uInt32ListData)
        {
            // Locks the source before storing it, so the view never sees it change.
            uInt32ListData.Lock();
            this.UInt32ListData = uInt32ListData;
        }
        #endregion // Constructors

        #region Value - Data
        public IReadOnlyList<uint> Value
        {
            // The cast reaches the interface Value, the read-only view of the list.
            get { return (((IUInt32ListData)this.UInt32ListData).Value); }
        }
        #endregion // Value - Data

        #region ToEditable Method
        /// <summary>
        /// Returns the editable version of this class.
        /// </summary>
        /// <returns>The editable version of the current object.</returns>
        public UInt32ListData ToEditable()
        {
            // Returns an independent unlocked copy.
            return (this.UInt32ListData.DeepCopy());
        }
        #endregion // ToEditable Method

        #region Count - ICountable
        public override int Count
        {
            get { return (this.Value.Count); }
        }
        #endregion // Count - ICountable
    } // ReadOnlyUInt32ListData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
