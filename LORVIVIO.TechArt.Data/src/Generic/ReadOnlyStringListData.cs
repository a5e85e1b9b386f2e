namespace LORVIVIO.TechArt.Data.Generic
{
    using System.Collections.Generic;

    /// <summary>
    /// Read-only view of a StringListData; building it locks the source list.
    /// </summary>
    public class ReadOnlyStringListData : ReadOnlyListData, IStringListData
    {
        #region Private Members
        /// <summary>
        /// Reference to a member instance where the editable object will be stored.
        /// </summary>
        private StringListData StringListData { get; }
        #endregion // Private Members

        #region Constructors
        /// <summary>
        /// Initialises a read-only view over the supplied object, locking it.
        /// </summary>
        public ReadOnlyStringListData(StringListData stringListData)
            : base(stringListData)
        {
            // Locks the source and its list, so neither the list nor its items can be changed
            // afterwards.
            stringListData.Lock();
            this.StringListData = stringListData;
        }
        #endregion // Constructors

        #region Value - Data
        public IReadOnlyList<string> Value
        {
            // The cast picks the interface property, which returns the read-only proxy instead of
            // the editable list.
            get { return (((IStringListData)this.StringListData).Value); }
        }
        #endregion // Value - Data

        #region ToEditable Method
        /// <summary>
        /// Returns the editable version of this class.
        /// </summary>
        /// <returns>The editable version of the current object.</returns>
        public StringListData ToEditable()
        {
            // Returns an independent unlocked copy with its own list.
            return (this.StringListData.DeepCopy());
        }
        #endregion // ToEditable Method

        #region Count - ICountable
        public override int Count
        {
            get { return (this.Value.Count); }
        }
        #endregion // Count - ICountable
    } // ReadOnlyStringListData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
