using System;
using System.Collections.Generic;
using System.Xml.Linq;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// An class containing instances of <see cref="IData"/>.
    /// </summary>
    public class StringKeyDataValueDictionaryData :
        Data,
        IStringKeyDataValueDictionaryData,
        IDeepCopyable<StringKeyDataValueDictionaryData>,
        IShallowCopyable<StringKeyDataValueDictionaryData>
    {
        /// <summary>
        /// Controls the individual <see cref="Value"/> property instances.
        /// </summary>
        private static readonly DataControllerDictionary<string, Data, IData> ValueController =
            new DataControllerDictionary<string, Data, IData>(
                new DataControllerString(null),
                new DataControllerObject<Data, IData>());

        /// <summary>
        /// Private field for the <see cref="Value"/> property.
        /// </summary>
        private LockableDictionary<string, Data> _value;

        /// <summary>
        /// Private field for the read-only view of the <see cref="Value"/> property.
        /// </summary>
        private IReadOnlyDictionary<string, IData> _valueReadOnlyProxy;

        /// <summary>
        /// Gets or sets the collection of <see cref="IData"/> objects.
        /// </summary>
        public LockableDictionary<string, Data> Value
        {
            get
            {
                return this._value;
            }
            set
            {
                // A locked instance rejects every assignment, including one with the same
                // dictionary.
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                // Reassigning the same dictionary raises no event and keeps the existing proxy.
                if (this._value != value)
                {
                    this._value = value;
                    // The proxy is rebuilt on every change, so the interface's Value always
                    // exposes the dictionary currently held, typed as IData.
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
        IReadOnlyDictionary<string, IData> IStringKeyDataValueDictionaryData.Value => this._valueReadOnlyProxy;

        /// <summary>
        /// Resets this instance to the state it was in when it was first created.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // The base is reset first, then the dictionary is replaced with the controller's
            // default through the setter, which also builds the proxy.
            ValueReset();
        }

        /// <summary>
        /// Resets the <see cref="Value"/> property in the class.
        /// </summary>
        public void ValueReset()
        {
            this.Value = ValueController.GetDefaultValue();
        }

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a shallow copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            // A source of another type only contributes its base part.
            if (other is StringKeyDataValueDictionaryData orderedData)
            {
                // The same dictionary instance is assigned, not copied. Entries added or removed
                // through either object are seen by both, and so are the nested Data objects.
                this.Value = orderedData.Value;
            }
        }

        #region IShallowCopyable<StringKeyDataValueDictionaryData> Implementation

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a shallow copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        public void ShallowCopyFrom(StringKeyDataValueDictionaryData other)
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
            // The new instance starts from its reset default before the shallow copy replaces the
            // dictionary.
            StringKeyDataValueDictionaryData copy = new StringKeyDataValueDictionaryData();
            copy.ShallowCopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Creates a new object that is a shallow copy of the current instance.
        /// </summary>
        /// <returns>
        /// A clone of this object. Or, if this object is immutable or supports copy on write then this function may return a reference to itself.
        /// </returns>
        public StringKeyDataValueDictionaryData ShallowCopy()
        {
            return this.ShallowCopyInternal() as StringKeyDataValueDictionaryData;
        }

        #endregion // IShallowCopyable<StringKeyDataValueDictionaryData> Implementation

        #region IDeepCopyable<StringKeyDataValueDictionaryData> Implementation

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a deep copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            if (other is StringKeyDataValueDictionaryData orderedData)
            {
                // The controller copies the dictionary, copying keys with the string controller
                // and values with the object controller, so the nested data is not shared with the
                // source.
                this.Value = ValueController.DeepCopy(orderedData.Value);
            }
        }

        /// <summary>
        /// Makes this data objects properties have the same value as the given other objects corresponding properties (i.e. a deep copy).
        /// </summary>
        /// <param name="other"> The other object to copy the values across from. </param>
        public void DeepCopyFrom(StringKeyDataValueDictionaryData other)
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
            // The new instance starts from its reset default before the deep copy replaces the
            // dictionary.
            StringKeyDataValueDictionaryData copy = new StringKeyDataValueDictionaryData();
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
        public StringKeyDataValueDictionaryData DeepCopy()
        {
            return this.DeepCopyInternal() as StringKeyDataValueDictionaryData;
        }

        #endregion // IDeepCopyable<StringKeyDataValueDictionaryData> Implementation

        #region DataObject Functions

        /// <summary>
        /// Determines if this data object is in its default state, i.e. if it equals its default values
        /// </summary>
        /// <returns> If this value is in its default state </returns>
        public override bool InDefaultState()
        {
            // Both the base part and the dictionary must be at their defaults.
            return (base.InDefaultState() && ValueInDefaultState());
        }

        /// <summary>
        /// Determines if the <see cref="Value"/> property is in its default state.
        /// </summary>
        /// <returns> True if the <see cref="Value"/> property is in its default state. </returns>
        public Boolean ValueInDefaultState()
        {
            // The dictionary is compared with the controller's default, which is the same value
            // ValueReset assigns.
            return ValueController.InDefaultState(this.Value);
        }

        /// <summary>
        /// Called by the MetaDeserialize method to deserialize the data object.
        /// </summary>
        /// <param name="unparsed"> The xml object that is to be deserialized. </param>
        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);
            // A missing "Value" element keeps the current dictionary. After construction that is
            // the default, which matches MetaSerialize omitting a default dictionary.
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
            // The element name and the "type" attribute carry the same text, and Create copies the
            // root name back into "type" when loading.
            metaSerialized.Name = "LORVIVIO__TechArt__Data__Generic__StringKeyDataValueDictionaryData";
            metaSerialized.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__StringKeyDataValueDictionaryData");

            // The dictionary is written only when it is not the default or when the caller forces
            // it. Nested entries are then serialised one level deeper in indentation.
            if (!ValueInDefaultState() || serializeDefaultValues)
            {
                XElement valueElement =
                    ValueController.MetaSerialize(this.Value, serializeDefaultValues, indentation + 1);
                if (valueElement != null)
                {
                    // The child is renamed to "Value" because MetaDeserialize looks it up by that
                    // exact name.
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
            // The base is locked first so reassignment throws. Then the dictionary and its
            // contents are locked through the controller.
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
            // Constructing the view locks this instance and its dictionary.
            return new ReadOnlyStringKeyDataValueDictionaryData(this);
        }

        /// <summary>
        /// Converts the current instance to its read-only equivalent.
        /// </summary>
        /// <returns>
        /// A read-only version of the current instance. Or, if the current instance is immutable and doesn't have a read-only equivalent it may return a reference to itself.
        /// </returns>
        public ReadOnlyStringKeyDataValueDictionaryData ToReadOnly()
        {
            return this.ToReadOnlyInternal() as ReadOnlyStringKeyDataValueDictionaryData;
        }

        /// <summary>
        /// When overridden in a derived class, adds a dataobject's properties to a hash stream
        /// </summary>
        /// <param name="hashStream"> The stream to add the object to </param>
        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // The base part is hashed before the dictionary. Changing this order changes every
            // resulting hash.
            ValueController.Hash(this.Value, hashStream);
        }

        #endregion // DataObject Functions

        #region Static Functions

        /// <summary>
        /// Creates a value that has been created from a file.
        /// </summary>
        /// <param name="filePath"> A file that contains the data to initialise this value with. </param>
        /// <param name="fileFormat"> The format the file is in. </param>
        /// <returns> A value that has been initialised with the contents of the file. </returns>
        public static StringKeyDataValueDictionaryData Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<StringKeyDataValueDictionaryData, StringKeyDataValueDictionaryData> controller =
                new DataControllerObject<StringKeyDataValueDictionaryData, StringKeyDataValueDictionaryData>();
            XDocument xDoc = XDocument.Load(filePath);
            // The root name is copied into "type" to mirror MetaSerialize's output, and any
            // existing "type" attribute is overwritten.
            xDoc.Root.SetAttributeValue("type", xDoc.Root.Name);
            return controller.MetaDeserialize(xDoc.Root);
        }

        #endregion // Static Functions

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the StringKeyDataValueDictionaryData class.
        /// </summary>
        public StringKeyDataValueDictionaryData()
        {
            // The instance is reset during construction, so it starts with the default dictionary
            // and a built proxy.
            this.Reset();
        }

        /// <summary>
        /// Initialises a new instance of the StringKeyDataValueDictionaryData class.
        /// </summary>
        /// <param name="other"> The other StringKeyDataValueDictionaryData instance to copy the values from. </param>
        public StringKeyDataValueDictionaryData(StringKeyDataValueDictionaryData other)
            : this()
        {
            // this() has already reset the instance, and the deep copy then replaces the default
            // dictionary.
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Initialises a new instance of the StringKeyDataValueDictionaryData class.
        /// </summary>
        /// <param name="data"> The collection to initialise this datas value with. </param>
        public StringKeyDataValueDictionaryData(LockableDictionary<string, Data> data)
        {
            // The given dictionary is stored as is, not copied, so later changes made to it by the
            // caller show through this instance.
            this.Value = data;
        }

        #endregion // Constructors
    } // LORVIVIO.TechArt.Data.Generic.StringKeyDataValueDictionaryData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
