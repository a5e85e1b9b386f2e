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
    /// Generic data class that encapsulates a list of Guid instances.
    /// </summary>
    public class GuidListData : ListData, IGuidListData, IDeepCopyable<GuidListData>, IShallowCopyable<GuidListData>
    {
        #region Private Members
        /// <summary>
        /// The backing list; it is replaced as a whole by the Value setter, so the read-only proxy
        /// must be rebuilt on every replacement.
        /// </summary>
        LockableList<Guid> _value;

        /// <summary>
        /// Cached read-only wrapper over _value, handed out through the interface so callers of
        /// IGuidListData cannot edit the list.
        /// </summary>
        IReadOnlyList<Guid> _valueReadOnlyProxy;
        #endregion // Private Members

        #region Value - Data
        /// <summary>
        /// Editable list; assigning a different list instance raises a change notification, while
        /// editing the list in place does not pass through this setter.
        /// </summary>
        public LockableList<Guid> Value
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
        IReadOnlyList<Guid> IGuidListData.Value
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
            GuidListData otherAsThisType = other as GuidListData;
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
        public void ShallowCopyFrom(GuidListData other)
        {
            this.ShallowCopyFromInternal(other as DataObject);
        }

        /// <summary>
        /// Shallow copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        protected override DataObject ShallowCopyInternal()
        {
            GuidListData copy = new GuidListData();
            copy.ShallowCopyFrom(this);
            return (copy);
        }

        /// <summary>
        /// Shallow copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        public GuidListData ShallowCopy()
        {
            return (this.ShallowCopyInternal() as GuidListData);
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
            GuidListData otherAsThisType = other as GuidListData;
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
        public void DeepCopyFrom(GuidListData other)
        {
            this.DeepCopyFromInternal(other as DataObject);
        }

        /// <summary>
        /// Deep copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        protected override DataObject DeepCopyInternal()
        {
            GuidListData copy = new GuidListData();
            copy.DeepCopyFrom(this);
            return (copy);
        }

        /// <summary>
        /// Deep copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        public GuidListData DeepCopy()
        {
            return (this.DeepCopyInternal() as GuidListData);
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
            element.Name = "LORVIVIO__TechArt__Data__Generic__GuidListData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__GuidListData");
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
            return (new ReadOnlyGuidListData(this));
        }

        /// <summary>
        /// Return the read only version of this object.
        /// </summary>
        /// <returns>The read-only version of the current object.</returns>
        public ReadOnlyGuidListData ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlyGuidListData);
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
        public static GuidListData Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<GuidListData, GuidListData> objectDataController =
                new DataControllerObject<GuidListData, GuidListData>();

            XDocument doc = XDocument.Load(filePath);
            // The root element name is copied into the type attribute, the attribute that
            // MetaSerialize writes, so the controller can resolve the type; fileFormat is not read
            // here.
            doc.Root.SetAttributeValue("type", doc.Root.Name);

            GuidListData singleData = objectDataController.MetaDeserialize(doc.Root);
            return (singleData);
        }
        #endregion // Static Methods

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public GuidListData()
        {
            this.Reset();
        }

        /// <summary>
        /// Copy constructor; performs a deep copy.
        /// </summary>
        /// <param name="other">An instance of this type to copy the data from.</param>
        public GuidListData(GuidListData other)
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
        public GuidListData(IReadOnlyCollection<Guid> other)
            : this()
        {
            foreach (Guid otherChild in other)
            {
                this.Value.Add(otherChild);
            }
        }

        /// <summary>
        /// Skips Reset and builds a list of count zeros; for example count 3 with value 7 gives 7,
        /// 7, 7. A negative count throws.
        /// </summary>
        public GuidListData(int count, Guid value = default(Guid))
        {
            this.Value = new LockableList<Guid>(new Guid[count]);
            // A new array is already all zeros, so filling it is needed only for a non-zero value.
            if (!value.Equals(default(Guid)))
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
        private static readonly DataControllerList<Guid, Guid> ValueController =
            new DataControllerList<Guid, Guid>(new DataControllerGuid(Guid.Empty));
        #endregion // Static Members
    } // GuidListData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
