namespace LORVIVIO.TechArt.Data.Generic
{

    /// <summary>
    /// Generic data class that encapsulates a String instance.
    /// </summary>
    public class ReadOnlyStringData : ReadOnlyData, IStringData
    {
        #region Private Members
        /// <summary>
        /// Reference to a member instance where the editable object will be stored.
        /// </summary>
        private StringData StringData { get; }
        #endregion // Private Members

        #region Constructors
        /// <summary>
        /// Initialises a read-only view over the supplied object, locking it.
        /// </summary>
        public ReadOnlyStringData(StringData stringData)
            : base(stringData)
        {
            // Locks the wrapped object, so the instance passed in becomes read-only for everyone.
            stringData.Lock();
            this.StringData = stringData;
        }
        #endregion // Constructors

        #region Value - Data
        public string Value
        {
            get { return (this.StringData.Value); }
        }
        #endregion // Value - Data

        #region ToEditable Method
        /// <summary>
        /// Returns the editable version of this class.
        /// </summary>
        /// <returns>The editable version of the current object.</returns>
        public StringData ToEditable()
        {
            // Returns an independent unlocked copy.
            return (this.StringData.DeepCopy());
        }
        #endregion // ToEditable Method
    } // ReadOnlyStringData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
