using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;
using System;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data.Generic
{

    /// <summary>
    /// Generic data class that encapsulates a String instance.
    /// </summary>
    public class StringData : Data, IStringData, IDeepCopyable<StringData>, IShallowCopyable<StringData>
    {
        #region Private Members
        private String _value;
        #endregion // Private Members

        #region Value - Data
        public String Value
        {
            get { return (this._value); }
            set
            {
                if (this.IsLocked)
                    throw new ObjectLockedException();

                // String comparison is by content, so assigning an equal string raises no
                // notification.
                if (this._value != value)
                {
                    this._value = value;

                    if (this.RaisingPropertyChangedEvent)
                    {
                        this.RaisePropertyChanged("Value");
                    }
                }
            }
        }

        String IStringData.Value
        {
            get { return (this._value); }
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
            StringData otherAsThisType = other as StringData;
            if (otherAsThisType != null)
            {
                // Strings cannot be changed in place, so sharing the reference is the same as
                // copying.
                this.Value = otherAsThisType.Value;
            }
        }

        /// <summary>
        /// Shallow copy state from the other supplied object into the current object.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        public void ShallowCopyFrom(StringData other)
        {
            this.ShallowCopyFromInternal(other as DataObject);
        }

        /// <summary>
        /// Shallow copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        protected override DataObject ShallowCopyInternal()
        {
            StringData copy = new StringData();
            copy.ShallowCopyFrom(this);
            return (copy);
        }

        /// <summary>
        /// Shallow copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        public StringData ShallowCopy()
        {
            return (this.ShallowCopyInternal() as StringData);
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
            StringData otherAsThisType = other as StringData;
            if (otherAsThisType != null)
            {
                this.Value = ValueController.DeepCopy(otherAsThisType.Value);
            }
        }

        /// <summary>
        /// Deep copy state from the other supplied object into the current object.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        public void DeepCopyFrom(StringData other)
        {
            this.DeepCopyFromInternal(other as DataObject);
        }

        /// <summary>
        /// Deep copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        protected override DataObject DeepCopyInternal()
        {
            StringData copy = new StringData();
            copy.DeepCopyFrom(this);
            return (copy);
        }

        /// <summary>
        /// Deep copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        public StringData DeepCopy()
        {
            return (this.DeepCopyInternal() as StringData);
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

            // With no Value element the value stays at its default, null.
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
            element.Name = "LORVIVIO__TechArt__Data__Generic__StringData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__StringData");
            // A null value counts as the default and is left out unless serializeDefaultValues is
            // set.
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
            return (new ReadOnlyStringData(this));
        }

        /// <summary>
        /// Return the read only version of this object.
        /// </summary>
        /// <returns>The read-only version of the current object.</returns>
        public ReadOnlyStringData ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlyStringData);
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
        public static StringData Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<StringData, StringData> objectDataController =
                new DataControllerObject<StringData, StringData>();

            XDocument doc = XDocument.Load(filePath);
            // Copies the root name into the type attribute for type resolution; fileFormat is not
            // read.
            doc.Root.SetAttributeValue("type", doc.Root.Name);

            StringData singleData = objectDataController.MetaDeserialize(doc.Root);
            return (singleData);
        }
        #endregion // Static Methods

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public StringData()
        {
            this.Reset();
        }

        /// <summary>
        /// Copy constructor; performs a deep copy.
        /// </summary>
        /// <param name="other">An instance of this type to copy the data from.</param>
        public StringData(StringData other)
            : this()
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Skips Reset, so the base state is not reset here as it is in the other constructors.
        /// </summary>
        public StringData(String value)
        {
            this.Value = value;
        }
        #endregion // Constructors

        #region Controller Methods
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override String ToString()
        {
            // Returns null while the value is null.
            return (this.Value);
        }
        #endregion // Controller Methods

        #region Static Members
        /// <summary>
        /// The private field used for the <see cref="Value"/> property to get its default value.
        /// </summary>
        private static readonly DataControllerString ValueController =
            new DataControllerString(null);
        #endregion // Static Members
    } // StringData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
