using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Generic data class that encapsulates a list of Int32 instances.
    /// </summary>
    public class Int32ListData : ListData, IInt32ListData, IDeepCopyable<Int32ListData>, IShallowCopyable<Int32ListData>
    {
        #region Private Members
        /// <summary>
        /// The backing list; it is replaced as a whole by the Value setter, so the read-only proxy
        /// must be rebuilt on every replacement.
        /// </summary>
        LockableList<Int32> _value;

        /// <summary>
        /// Cached read-only wrapper over _value, handed out through the interface so callers of
        /// IInt32ListData cannot edit the list.
        /// </summary>
        IReadOnlyList<Int32> _valueReadOnlyProxy;
        #endregion // Private Members

        #region Value - Data
        /// <summary>
        /// Editable list; assigning a different list instance raises a change notification, while
        /// editing the list in place does not pass through this setter.
        /// </summary>
        public LockableList<Int32> Value
        {
            get { return (this._value); }
            set
            {
                // A locked instance refuses any replacement of the list, including Reset and copy
                // operations that go through this setter.
                if (this.IsLocked)
                    throw new ObjectLockedException();

                // This is a reference comparison, so assigning a list with equal contents but a
                // different instance still counts as a change.
                if (this._value != value)
                {
                    this._value = value;

                    // The proxy is rebuilt before the notification, so a handler reading the
                    // interface Value during the event sees the new list.
                    this._valueReadOnlyProxy = ValueController.AsReadOnly(this.Value);

                    if (this.RaisingPropertyChangedEvent)
                    {
                        this.RaisePropertyChanged("Value");
                    }
                }
            }
        }

        /// <summary>
        /// Interface view returns the cached proxy instead of the editable list.
        /// </summary>
        IReadOnlyList<Int32> IInt32ListData.Value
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
            // Going through the setter means Reset throws on a locked instance and rebuilds the
            // proxy.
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
            Int32ListData otherAsThisType = other as Int32ListData;
            if (otherAsThisType != null)
            {
                // Both objects share one list instance afterwards, so an edit through either one
                // is seen by the other.
                this.Value = otherAsThisType.Value;
            }
        }

        /// <summary>
        /// Shallow copy state from the other supplied object into the current object.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        public void ShallowCopyFrom(Int32ListData other)
        {
            this.ShallowCopyFromInternal(other as DataObject);
        }

        /// <summary>
        /// Shallow copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        protected override DataObject ShallowCopyInternal()
        {
            Int32ListData copy = new Int32ListData();
            copy.ShallowCopyFrom(this);
            return (copy);
        }

        /// <summary>
        /// Shallow copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        public Int32ListData ShallowCopy()
        {
            return (this.ShallowCopyInternal() as Int32ListData);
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
            Int32ListData otherAsThisType = other as Int32ListData;
            if (otherAsThisType != null)
            {
                // Gives this object its own list, so later edits do not reach the source.
                this.Value = ValueController.DeepCopy(otherAsThisType.Value);
            }
        }

        /// <summary>
        /// Deep copy state from the other supplied object into the current object.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        public void DeepCopyFrom(Int32ListData other)
        {
            this.DeepCopyFromInternal(other as DataObject);
        }

        /// <summary>
        /// Deep copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        protected override DataObject DeepCopyInternal()
        {
            Int32ListData copy = new Int32ListData();
            copy.DeepCopyFrom(this);
            return (copy);
        }

        /// <summary>
        /// Deep copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        public Int32ListData DeepCopy()
        {
            return (this.DeepCopyInternal() as Int32ListData);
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
            // Both the base state and the list must be default; an empty list is the default only
            // if the controller treats it so.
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

            // A missing Value element leaves the list as it was, normally the default from the
            // constructor.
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
            element.Name = "LORVIVIO__TechArt__Data__Generic__Int32ListData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__Int32ListData");
            // Default values are left out unless asked for, which keeps files small; loading then
            // falls back to the default because the element is absent.
            if ((!this.ValueInDefaultState()) || serializeDefaultValues)
            {
                XElement ValueNode = ValueController.MetaSerialize(this.Value, serializeDefaultValues, (indentation + 1)) as XElement;
                if (ValueNode != null)
                {
                    // The controller's node is renamed so that MetaDeserialize can find it under
                    // "Value".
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
            // Locks the list as well as this object, so in-place edits are refused too.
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
            return (new ReadOnlyInt32ListData(this));
        }

        /// <summary>
        /// Return the read only version of this object.
        /// </summary>
        /// <returns>The read-only version of the current object.</returns>
        public ReadOnlyInt32ListData ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlyInt32ListData);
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
        public static Int32ListData Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<Int32ListData, Int32ListData> objectDataController =
                new DataControllerObject<Int32ListData, Int32ListData>();

            XDocument doc = XDocument.Load(filePath);
            // The root element name is copied into the type attribute, the attribute that
            // MetaSerialize writes, so the controller can resolve the type; fileFormat is not read
            // here.
            doc.Root.SetAttributeValue("type", doc.Root.Name);

            Int32ListData singleData = objectDataController.MetaDeserialize(doc.Root);
            return (singleData);
        }
        #endregion // Static Methods

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Int32ListData()
        {
            this.Reset();
        }

        /// <summary>
        /// Copy constructor; performs a deep copy.
        /// </summary>
        /// <param name="other">An instance of this type to copy the data from.</param>
        public Int32ListData(Int32ListData other)
            : this()
        {
            // Runs after the default constructor, so the list already exists and is then replaced
            // by a deep copy.
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Appends each item to the default list from Reset; a null collection throws when it is
        /// enumerated.
        /// </summary>
        public Int32ListData(IReadOnlyCollection<Int32> other)
            : this()
        {
            foreach (Int32 otherChild in other)
            {
                this.Value.Add(otherChild);
            }
        }

        /// <summary>
        /// Skips Reset and builds a list of count zeros; for example count 3 with value 7 gives 7,
        /// 7, 7. A negative count throws.
        /// </summary>
        public Int32ListData(int count, Int32 value = 0)
        {
            this.Value = new LockableList<Int32>(new Int32[count]);
            // A new array is already all zeros, so filling it is needed only for a non-zero value.
            if (value != 0)
            {
                this.Value.Populate(value);
            }
        }
        #endregion // Constructors

        #region Controller Methods
        /// <summary>
        /// Returns a string representation of the current collection.
        /// </summary>
        /// <returns>A string that represents the current collection.</returns>
        public override string ToString()
        {
            // Example: a list of 1, 2, 3 gives "1, 2, 3".
            return (String.Join(", ", this.Value.Select(u => u.ToString())));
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
        private static readonly DataControllerList<Int32, Int32> ValueController =
            new DataControllerList<Int32, Int32>(new DataControllerInt32(0));
        #endregion // Static Members
    } // Int32ListData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
