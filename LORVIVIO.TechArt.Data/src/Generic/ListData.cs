using System;
using System.Xml.Linq;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// An abstract class for a generic type of list data.
    /// </summary>
    public abstract class ListData :
        Data,
        IListData,
        IDeepCopyable<ListData>,
        IShallowCopyable<ListData>
    {
        #region Properties

        /// <summary>
        /// Gets the count from the list.
        /// </summary>
        public abstract int Count { get; }

        #endregion // Properties

        #region Public Functions

        /// <summary>
        /// Resets this instance to the state it was in when it was first created.
        /// </summary>
        public override void Reset()
        {
            // ListData has no state of its own, so resetting only resets the base part. Derived
            // lists reset their own list after this call returns.
            base.Reset();
        }

        #endregion // Public Functions

        #region Protected Functions

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a shallow copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            // Nothing list-specific is copied here. Each derived list copies its own contents
            // after calling this.
            base.ShallowCopyFromInternal(other);
        }

        #endregion // Protected Functions

        #region IShallowCopyable<ListData> Implementation

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a shallow copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        public void ShallowCopyFrom(ListData other)
        {
            // This goes through the virtual hook, so a derived list also copies its contents when
            // it is reached through this base type.
            ShallowCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a new object that is a shallow copy of the current instance.
        /// </summary>
        /// <returns>
        /// A clone of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// </returns>
        public ListData ShallowCopy()
        {
            // ShallowCopyInternal is overridden by the concrete list type. The cast returns null
            // if that override returns something that is not a ListData.
            return ShallowCopyInternal() as ListData;
        }

        #endregion // IShallowCopyable<ListData> Implementation

        #region IDeepCopyable<ListData> Implementation

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a deep copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            // This only copies the base part. Derived lists add their own deep copy of the
            // contents after this call.
            base.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a deep copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        public void DeepCopyFrom(ListData other)
        {
            // This goes through the virtual hook, so the most derived override does the copy.
            DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a new object that is a deep copy of the current instance.
        /// </summary>
        /// <returns>
        /// A copy of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// If the object returned is not a reference of this object and it is mutable then its values will be the same as this instance.
        /// </returns>
        public ListData DeepCopy()
        {
            // The result is null if the derived DeepCopyInternal returns something that is not a
            // ListData.
            return DeepCopyInternal() as ListData;
        }

        #endregion // IDeepCopyable<ListData> Implementation

        #region DataObject Functions

        /// <summary>
        /// Determines if this data object is in its default state, i.e. if it equals its default values
        /// </summary>
        /// <returns> If this value is in its default state </returns>
        public override bool InDefaultState()
        {
            // With no state of its own, ListData is in its default state exactly when its base
            // part is.
            return base.InDefaultState();
        }

        /// <summary>
        /// Called by the MetaDeserialize method to deserialize the data object.
        /// </summary>
        /// <param name="unparsed"> The xml object that is to be deserialized. </param>
        public override void MetaDeserialize(XElement unparsed)
        {
            // There are no list-specific elements to read here. Derived lists read their own
            // "Value" child.
            base.MetaDeserialize(unparsed);
        }

        /// <summary>
        /// Called by the MetaSerialize method to serialize the data object.
        /// </summary>
        /// <param name="serializeDefaultValues"> Indicates if we are serializing even if we are in the default values state. </param>
        /// <param name="indentation"> How many indentations to give. Just for formatting purposes. </param>
        /// <returns> The xml object that has been serialized. </returns>
        public override XElement MetaSerialize(
            Boolean serializeDefaultValues = false,
            UInt32 indentation = 0)
        {
            // The base element is renamed and given the same text as its "type" attribute. Derived
            // lists overwrite both with their own name afterwards.
            XElement toBeReturned = base.MetaSerialize(serializeDefaultValues, indentation);
            toBeReturned.Name = "LORVIVIO__TechArt__Data__Generic__ListData";
            toBeReturned.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__ListData");
            return toBeReturned;
        }

        /// <summary>
        /// Locks this object which will make it immutable.
        /// </summary>
        public override void Lock()
        {
            // There is nothing of its own to lock. Derived lists lock their contents after the
            // base has been locked.
            base.Lock();
        }

        /// <summary>
        /// Converts the current instance to its read-only equivalent.
        /// </summary>
        /// <returns>
        /// A read-only version of the current instance. Or, if the current instance is immutable and doesn't have a read-only equivalent it may return a reference to itself.
        /// </returns>
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Wrapping this instance in a read-only view may lock it, as the other read-only views
            // in this namespace do in their constructors.
            return new ReadOnlyListData(this);
        }

        /// <summary>
        /// Converts the current instance to its read-only equivalent.
        /// </summary>
        /// <returns>
        /// A read-only version of the current instance. Or, if the current instance is immutable and doesn't have a read-only equivalent it may return a reference to itself.
        /// </returns>
        public ReadOnlyListData ToReadOnly()
        {
            // The cast gives null if an override returns a view that is not a ReadOnlyListData.
            return ToReadOnlyInternal() as ReadOnlyListData;
        }

        /// <summary>
        /// When overridden in a derived class, adds a dataobject's properties to a hash stream
        /// </summary>
        /// <param name="hashStream"> The stream to add the object to </param>
        public override void Hash(HashStream hashStream)
        {
            // Only the base part feeds the hash here. Derived lists append their contents after
            // it, so the order of contributions stays base first.
            base.Hash(hashStream);
        }

        #endregion // DataObject Functions

        #region Static Functions

        /// <summary>
        /// Creates a value that has been created from a file.
        /// </summary>
        /// <param name="filePath"> A file that contains the data to initialise this value with. </param>
        /// <param name="fileFormat"> The format the file is in. </param>
        /// <returns> A value that has been initialised with the contents of the file. </returns>
        public static ListData Create(String filePath, FileFormat fileFormat)
        {
            // The file is always read as XML. The root element's name is copied into its "type"
            // attribute, which mirrors what MetaSerialize writes: the element name and "type"
            // carry the same text. Any "type" attribute already on the root is overwritten.
            DataControllerObject<ListData, ListData> controller = new DataControllerObject<ListData, ListData>();
            XDocument xDoc = XDocument.Load(filePath);
            xDoc.Root.SetAttributeValue("type", xDoc.Root.Name);
            return controller.MetaDeserialize(xDoc.Root);
        }

        #endregion // Static Functions

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the ListData class.
        /// </summary>
        public ListData()
        {
            // Reset runs as part of construction, so every instance starts in its default state.
            this.Reset();
        }

        /// <summary>
        /// Initialises a new instance of the ListData class.
        /// </summary>
        /// <param name="other"> The other ListData instance to copy the values from. </param>
        public ListData(ListData other)
            : this()
        {
            // this() has already reset the instance, so the deep copy overwrites a fully
            // initialised default state.
            this.DeepCopyFromInternal(other);
        }

        #endregion // Constructors
    } // LORVIVIO.TechArt.Data.Generic.ListData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
