using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data.Generic
{

    /// <summary>
    /// Generic data class that encapsulates a list of String instances.
    /// </summary>
    public class StringListData : ListData, IStringListData, IDeepCopyable<StringListData>, IShallowCopyable<StringListData>
    {
        #region Private Members
        /// <summary>
        /// The backing list; the whole list is replaced through the Value setter, which also
        /// rebuilds the proxy.
        /// </summary>
        LockableList<String> _value;

        /// <summary>
        /// Cached read-only wrapper handed out through IStringListData.
        /// </summary>
        IReadOnlyList<String> _valueReadOnlyProxy;
        #endregion // Private Members

        #region Value - Data
        public LockableList<String> Value
        {
            get { return (this._value); }
            set
            {
                if (this.IsLocked)
                    throw new ObjectLockedException();

                // Reference comparison: a different list instance with equal contents still counts
                // as a change.
                if (this._value != value)
                {
                    this._value = value;

                    // Rebuilt before the notification, so an event handler sees the new list
                    // through the interface.
                    this._valueReadOnlyProxy = ValueController.AsReadOnly(this.Value);

                    if (this.RaisingPropertyChangedEvent)
                    {
                        this.RaisePropertyChanged("Value");
                    }
                }
            }
        }

        IReadOnlyList<String> IStringListData.Value
        {
            get { return (this._valueReadOnlyProxy); }
        }
        #endregion // Value - Data

        #region Data Reset
        /// <summary>
        /// Resets all the objects properties to their default values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.ValueReset();
        }

        /// <summary>
        /// Resets the <see cref="Value"/> property to its default value.
        /// </summary>
        public void ValueReset()
        {
            this.Value = ValueController.GetDefaultValue();
        }
        #endregion // Data Reset

        #region Shallow Copy
        /// <summary>
        /// Shallow copy state from the other supplied object into the current object.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            StringListData otherAsThisType = other as StringListData;
            if (otherAsThisType != null)
            {
                // Shares the list instance, so edits made through either object show up in both.
                this.Value = otherAsThisType.Value;
            }
        }

        /// <summary>
        /// Shallow copy state from the other supplied object into the current object.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        public void ShallowCopyFrom(StringListData other)
        {
            this.ShallowCopyFromInternal(other as DataObject);
        }

        /// <summary>
        /// Shallow copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        protected override DataObject ShallowCopyInternal()
        {
            StringListData copy = new StringListData();
            copy.ShallowCopyFrom(this);
            return (copy);
        }

        /// <summary>
        /// Shallow copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        public StringListData ShallowCopy()
        {
            return (this.ShallowCopyInternal() as StringListData);
        }
        #endregion // Shallow Copy

        #region Deep Copy
        /// <summary>
        /// Deep copy state from the other supplied object into the current object.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            StringListData otherAsThisType = other as StringListData;
            if (otherAsThisType != null)
            {
                // Gives this object its own list, so it is independent of the source.
                this.Value = ValueController.DeepCopy(otherAsThisType.Value);
            }
        }

        /// <summary>
        /// Deep copy state from the other supplied object into the current object.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        public void DeepCopyFrom(StringListData other)
        {
            this.DeepCopyFromInternal(other as DataObject);
        }

        /// <summary>
        /// Deep copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        protected override DataObject DeepCopyInternal()
        {
            StringListData copy = new StringListData();
            copy.DeepCopyFrom(this);
            return (copy);
        }

        /// <summary>
        /// Deep copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        public StringListData DeepCopy()
        {
            return (this.DeepCopyInternal() as StringListData);
        }
        #endregion // Deep Copy

        #region Default State
        /// <summary>
        /// Returns a value indicating whether this object instance is in its default state.
        /// </summary>
        /// <returns>
        /// A value indicating whether this object instance is in its default state;
        /// otherwise false.
        /// </returns>
        public override bool InDefaultState()
        {
            return (base.InDefaultState() && this.ValueInDefaultState());
        }

        /// <summary>
        /// Returns a value indicating if the <see cref="Value"/> property is in its default state.
        /// </summary>
        /// <returns>
        /// true if the <see cref="Value"/> property is in its default state; otherwise false.
        /// </returns>
        public bool ValueInDefaultState()
        {
            return (ValueController.InDefaultState(this.Value));
        }
        #endregion // Default State

        #region Meta Serialization
        /// <summary>
        /// Initialises this object from the supplied xml element.
        /// </summary>
        /// <param name="unparsed">An xml element that represents an instance of this object.</param>
        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);

            // A missing Value element keeps the default list.
            XElement ValueNode = unparsed.Element("Value");
            if (ValueNode != null)
            {
                this.Value = ValueController.MetaDeserialize(ValueNode);
            }
        }

        /// <summary>
        /// Serialises this object instance into an xml element instance.
        /// </summary>
        /// <param name="serializeDefaultValues">
        /// Optional flag (defaults to false) that indicates whether properties set to their
        /// default values are outputted to the serialised form. This serialised form is
        /// the default serialised object format.
        /// </param>
        /// <param name="indentation">
        /// Optional indentation (represented in tab counts) that specified the tab depth
        /// at which this node will appear in.
        /// </param>
        /// <returns>The serialised form of this object.</returns>
        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
            element.Name = "LORVIVIO__TechArt__Data__Generic__StringListData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__StringListData");
            // A default list is left out unless serializeDefaultValues is set.
            if ((!this.ValueInDefaultState()) || serializeDefaultValues)
            {
                XElement ValueNode = ValueController.MetaSerialize(this.Value, serializeDefaultValues, (indentation + 1)) as XElement;
                if (ValueNode != null)
                {
                    ValueNode.Name = "Value";
                    element.Add(ValueNode);
                }
            }
            return (element);
        }
        #endregion // Meta Serialization

        #region Lock
        /// <summary>
        /// Locks this instance.
        /// </summary>
        public override void Lock()
        {
            base.Lock();
            // Locks the list too, so in-place edits are refused.
            ValueController.Lock(this.Value);
        }
        #endregion // Lock

        #region To Read Only
        /// <summary>
        /// Return the read only version of this object.
        /// </summary>
        /// <returns>The read-only version of the current object.</returns>
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            return (new ReadOnlyStringListData(this));
        }

        /// <summary>
        /// Return the read only version of this object.
        /// </summary>
        /// <returns>The read-only version of the current object.</returns>
        public ReadOnlyStringListData ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlyStringListData);
        }
        #endregion // To Read Only

        #region Hash Value Calculation
        /// <summary>
        /// Hashes all data objects properties into the specified stream.
        /// </summary>
        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            ValueController.Hash(this.Value, hashStream);
        }
        #endregion // Hash Value Calculation

        #region Static Methods
        /// <summary>
        /// Creates a new instance from the contents of the specified file.
        /// </summary>
        /// <param name="filePath">Absolute filepath to a serialised form of this object.</param>
        /// <param name="fileFormat">The format of the serialised form.</param>
        /// <returns>A new instance built from the contents of the file.</returns>
        public static StringListData Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<StringListData, StringListData> objectDataController =
                new DataControllerObject<StringListData, StringListData>();

            XDocument doc = XDocument.Load(filePath);
            // Copies the root name into the type attribute for type resolution; fileFormat is not
            // read.
            doc.Root.SetAttributeValue("type", doc.Root.Name);

            StringListData singleData = objectDataController.MetaDeserialize(doc.Root);
            return (singleData);
        }
        #endregion // Static Methods

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public StringListData()
        {
            this.Reset();
        }

        /// <summary>
        /// Copy constructor; performs a deep copy.
        /// </summary>
        /// <param name="other">An instance of this type to copy the data from.</param>
        public StringListData(StringListData other)
            : this()
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Appends to the default list from Reset; a null collection throws.
        /// </summary>
        public StringListData(IReadOnlyCollection<String> other)
            : this()
        {
            foreach (String otherChild in other)
            {
                this.Value.Add(otherChild);
            }
        }
        #endregion // Constructors

        #region Controller Methods
        /// <summary>
        /// Returns a string representation of the current collection.
        /// </summary>
        /// <returns>A string that represents the current collection.</returns>
        public override String ToString()
        {
            // Example: a, b gives "a, b"; null items appear as empty text.
            return (String.Join(", ", this.Value));
        }
        #endregion // Controller Methods

        #region ICountable Implementation
        /// <summary>
        /// Gets the number of elements contained in this collection.
        /// </summary>
        public override int Count
        {
            get { return (this.Value.Count); }
        }
        #endregion // ICountable Implementation

        #region Static Members
        /// <summary>
        /// The private field used for the <see cref="Value"/> property to get its default value.
        /// </summary>
        private static readonly DataControllerList<String, String> ValueController =
            new DataControllerList<String, String>(new DataControllerString(null));
        #endregion // Static Members
    } // StringListData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
