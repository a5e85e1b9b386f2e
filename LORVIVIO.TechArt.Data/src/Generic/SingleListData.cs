using System;
using System.Collections.Generic;
using System.Xml.Linq;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// A list of single types.
    /// </summary>
    public class SingleListData :
        ListData,
        ISingleListData,
        IDeepCopyable<SingleListData>,
        IShallowCopyable<SingleListData>
    {
        /// <summary>
        /// Controls the type of values that make up this list.
        /// </summary>
        private static readonly DataControllerList<float, float> ValueController =
            new DataControllerList<float, float>(
                new DataControllerSingle(0));

        /// <summary>
        /// Private field for the <see cref="Value"/> property.
        /// </summary>
        private LockableList<float> _value;

        /// <summary>
        /// Private field for the read-only view of the <see cref="Value"/> property.
        /// </summary>
        private IReadOnlyList<float> _valueReadOnlyProxy;

        /// <summary>
        /// Gets or sets the underlying value.
        /// </summary>
        public LockableList<float> Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // A locked instance rejects every assignment, even one with the same list.
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                // Assigning the same value does nothing, so it raises no event and the existing
                // proxy is kept.
                if (this._value != value)
                {
                    this._value = value;
                    // The read-only proxy is rebuilt on each change, so the interface's Value
                    // always wraps the list currently held. If it were not rebuilt, it would keep
                    // exposing the previous list.
                    this._valueReadOnlyProxy = ValueController.AsReadOnly(this.Value);

                    if (this.RaisingPropertyChangedEvent)
                    {
                        this.RaisePropertyChanged("Value");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the underlying value.
        /// </summary>
        IReadOnlyList<float> ISingleListData.Value => this._valueReadOnlyProxy;

        /// <summary>
        /// Resets this instance to the state it was in when it was first created.
        /// </summary>
        public override void Reset()
        {
            // The base is reset first, then the list is replaced with the controller's default
            // list.
            base.Reset();
            ValueReset();
        }

        /// <summary>
        /// Resets the <see cref="Value"/> property in the class.
        /// </summary>
        public void ValueReset()
        {
            // Going through the setter also rebuilds the read-only proxy, so the proxy is never
            // left unset after construction.
            this.Value = ValueController.GetDefaultValue();
        }

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a shallow copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            // A source that is not a SingleListData only contributes its base part.
            if (other is SingleListData singleListData)
            {
                // The same list instance is assigned, not copied. Changes made to the list's
                // elements through either object are seen by both.
                this.Value = singleListData.Value;
            }
        }

        #region IShallowCopyable<SingleListData> Implementation

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a shallow copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        public void ShallowCopyFrom(SingleListData other)
        {
            this.ShallowCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a new <see cref="DataObject"/> that is a shallow copy of the current instance.
        /// </summary>
        /// <returns>
        /// A clone of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// </returns>
        protected override DataObject ShallowCopyInternal()
        {
            // The new instance starts from its reset default, and the shallow copy then replaces
            // its list.
            SingleListData copy = new SingleListData();
            copy.ShallowCopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Creates a new object that is a shallow copy of the current instance.
        /// </summary>
        /// <returns>
        /// A clone of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// </returns>
        public SingleListData ShallowCopy()
        {
            return this.ShallowCopyInternal() as SingleListData;
        }

        #endregion // IShallowCopyable<SingleListData> Implementation

        #region IDeepCopyable<SingleListData> Implementation

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a deep copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            if (other is SingleListData singleListData)
            {
                // The controller copies the list, using its per-element float controller, so later
                // element edits on either side stay separate.
                this.Value = ValueController.DeepCopy(singleListData.Value);
            }
        }

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a deep copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        public void DeepCopyFrom(SingleListData other)
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a new <see cref="DataObject"/> that is a deep copy of the current instance.
        /// </summary>
        /// <returns>
        /// A copy of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// If the object returned is not a reference of this object and it is mutable then its values will be the same as this instance.
        /// </returns>
        protected override DataObject DeepCopyInternal()
        {
            // The new instance starts from its reset default, and the deep copy then replaces its
            // list.
            SingleListData copy = new SingleListData();
            copy.DeepCopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Creates a new object that is a deep copy of the current instance.
        /// </summary>
        /// <returns>
        /// A copy of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// If the object returned is not a reference of this object and it is mutable then its values will be the same as this instance.
        /// </returns>
        public SingleListData DeepCopy()
        {
            return this.DeepCopyInternal() as SingleListData;
        }

        #endregion // IDeepCopyable<SingleListData> Implementation

        #region DataObject Functions

        /// <summary>
        /// Determines if this data object is in its default state, i.e. if it equals its default values
        /// </summary>
        /// <returns> If this value is in its default state </returns>
        public override bool InDefaultState()
        {
            // Both the base part and the list must be at their defaults for the instance to count
            // as default.
            return (base.InDefaultState() && ValueInDefaultState());
        }

        /// <summary>
        /// Determines if the <see cref="Value"/> property is in its default state.
        /// </summary>
        /// <returns> True if the <see cref="Value"/> property is in its default state. </returns>
        public Boolean ValueInDefaultState()
        {
            // The comparison is made against the controller's default list, which is the same
            // value ValueReset assigns.
            return ValueController.InDefaultState(this.Value);
        }

        /// <summary>
        /// Called by the MetaDeserialize method to deserialize the data object.
        /// </summary>
        /// <param name="unparsed"> The xml object that is to be deserialized. </param>
        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);
            // A missing "Value" element keeps the current list. After construction that is the
            // default, which matches MetaSerialize omitting a default list.
            XElement valueElement = unparsed.Element("Value");
            if (valueElement != null)
            {
                this.Value = ValueController.MetaDeserialize(valueElement);
            }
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
            XElement metaSerialized = base.MetaSerialize(serializeDefaultValues, indentation);
            // The element name and "type" attribute both name this concrete type, overwriting what
            // ListData wrote.
            metaSerialized.Name = "LORVIVIO__TechArt__Data__Generic__SingleListData";
            metaSerialized.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__SingleListData");

            // The list is written only when it is not the default or when the caller forces it.
            if (!ValueInDefaultState() || serializeDefaultValues)
            {
                XElement valueElement =
                    ValueController.MetaSerialize(this.Value, serializeDefaultValues, indentation + 1);
                if (valueElement != null)
                {
                    // The child is renamed to "Value" because MetaDeserialize reads exactly that
                    // name.
                    valueElement.Name = "Value";
                    metaSerialized.Add(valueElement);
                }
            }

            return metaSerialized;
        }

        /// <summary>
        /// Locks this object which will make it immutable.
        /// </summary>
        public override void Lock()
        {
            base.Lock();
            // After the base lock blocks reassignment, the list contents are locked too, so
            // elements cannot be changed in place.
            ValueController.Lock(this.Value);
        }

        /// <summary>
        /// Converts the current instance to its read-only equivalent.
        /// </summary>
        /// <returns>
        /// A read-only version of the current instance. Or, if the current instance is immutable and doesn't have a read-only equivalent it may return a reference to itself.
        /// </returns>
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Constructing the view locks this instance and its list.
            return new ReadOnlySingleListData(this);
        }

        /// <summary>
        /// Converts the current instance to its read-only equivalent.
        /// </summary>
        /// <returns>
        /// A read-only version of the current instance. Or, if the current instance is immutable and doesn't have a read-only equivalent it may return a reference to itself.
        /// </returns>
        public ReadOnlySingleListData ToReadOnly()
        {
            return this.ToReadOnlyInternal() as ReadOnlySingleListData;
        }

        /// <summary>
        /// When overridden in a derived class, adds a dataobject's properties to a hash stream
        /// </summary>
        /// <param name="hashStream"> The stream to add the object to </param>
        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // The base part is hashed first and the list after it. Reordering these changes the
            // hash.
            ValueController.Hash(this.Value, hashStream);
        }

        #endregion // DataObject Functions

        #region List functions

        /// <summary>
        /// Gets the list count.
        /// </summary>
        public override int Count => this.Value.Count;

        #endregion

        #region Static Functions

        /// <summary>
        /// Creates a value that has been created from a file.
        /// </summary>
        /// <param name="filePath"> A file that contains the data to initialise this value with. </param>
        /// <param name="fileFormat"> The format the file is in. </param>
        /// <returns> A value that has been initialised with the contents of the file. </returns>
        public static SingleListData Create(String filePath, FileFormat fileFormat)
        {
            // The root name is copied into "type" to mirror MetaSerialize's output, and any
            // existing "type" attribute is overwritten.
            DataControllerObject<SingleListData, SingleListData> controller = new DataControllerObject<SingleListData, SingleListData>();
            XDocument xDoc = XDocument.Load(filePath);
            xDoc.Root.SetAttributeValue("type", xDoc.Root.Name);
            return controller.MetaDeserialize(xDoc.Root);
        }

        #endregion // Static Functions

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the SingleListData class.
        /// </summary>
        public SingleListData()
        {
            // The instance is reset during construction, so it starts with the controller's
            // default list and a valid proxy.
            this.Reset();
        }

        /// <summary>
        /// Initialises a new instance of the SingleListData class.
        /// </summary>
        /// <param name="other"> The other SingleListData instance to copy the values from. </param>
        public SingleListData(SingleListData other)
            : this()
        {
            // this() has already reset the instance, and the deep copy then replaces the default
            // list.
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Initialises a new instance of the SingleListData class.
        /// </summary>
        /// <param name="count"> The number of items in the list. </param>
        /// <param name="value"> Optional. The default value to set each list item. </param>
        public SingleListData(int count, Single value = 0.0f)
        {
            // A new float array is already filled with zeros, so zero needs no further work. A
            // negative count throws when the array is created. For example, count 3 with value 2
            // gives [2, 2, 2], while count 3 with the default gives [0, 0, 0].
            this.Value = new LockableList<Single>(new Single[count]);
            if (value != 0.0f)
            {
                this.Value.Populate(value);
            }
        }

        #endregion // Constructors
    } // LORVIVIO.TechArt.Data.Generic.SingleListData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
