namespace LORVIVIO.TechArt.Data.Generic
{

    /// <summary>
    /// Generic data class that encapsulates a Single instance.
    /// </summary>
    public class ReadOnlySingleData : ReadOnlyData, ISingleData
    {
        #region Private Members
        /// <summary>
        /// Reference to a member instance where the editable object will be stored.
        /// </summary>
        private SingleData SingleData { get; }
        #endregion // Private Members

        #region Constructors
        /// <summary>
        /// Initialises a read-only view over the supplied object, locking it.
        /// </summary>
        public ReadOnlySingleData(SingleData singleData)
            : base(singleData)
        {
            // Locks the wrapped object itself, so the editable instance passed in can no longer be
            // changed by anyone.
            singleData.Lock();
            this.SingleData = singleData;
        }
        #endregion // Constructors

        #region Value - Data
        public float Value
        {
            get { return (this.SingleData.Value); }
        }
        #endregion // Value - Data

        #region ToEditable Method
        /// <summary>
        /// Returns the editable version of this class.
        /// </summary>
        /// <returns>The editable version of the current object.</returns>
        public SingleData ToEditable()
        {
            // Returns an independent unlocked copy, since the wrapped object stays locked.
            return (this.SingleData.DeepCopy());
        }
        #endregion // ToEditable Method
    } // ReadOnlySingleData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
