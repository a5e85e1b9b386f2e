using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;
using System;
using System.Globalization;
using System.Xml.Linq;

namespace LORVIVIO.TechArt.Data.Generic
{
    /// <summary>
    /// Generic data class that encapsulates a Single instance.
    /// </summary>
    public class SingleData : Data, ISingleData, IDeepCopyable<SingleData>, IShallowCopyable<SingleData>
    {
        #region Private Members
        private Single _value;
        #endregion // Private Members

        #region Value - Data
        public Single Value
        {
            get { return (this._value); }
            set
            {
                // A locked instance throws even when the new value equals the current one.
                if (this.IsLocked)
                    throw new ObjectLockedException();

                // Float inequality: NaN never equals itself, so assigning NaN always raises the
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

        Single ISingleData.Value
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
            SingleData otherAsThisType = other as SingleData;
            if (otherAsThisType != null)
            {
                // Single is a value type, so the shallow and the deep copy give the same result.
                this.Value = otherAsThisType.Value;
            }
        }

        /// <summary>
        /// Shallow copy state from the other supplied object into the current object.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        public void ShallowCopyFrom(SingleData other)
        {
            this.ShallowCopyFromInternal(other as DataObject);
        }

        /// <summary>
        /// Shallow copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        protected override DataObject ShallowCopyInternal()
        {
            SingleData copy = new SingleData();
            copy.ShallowCopyFrom(this);
            return (copy);
        }

        /// <summary>
        /// Shallow copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        public SingleData ShallowCopy()
        {
            return (this.ShallowCopyInternal() as SingleData);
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
            SingleData otherAsThisType = other as SingleData;
            if (otherAsThisType != null)
            {
                this.Value = ValueController.DeepCopy(otherAsThisType.Value);
            }
        }

        /// <summary>
        /// Deep copy state from the other supplied object into the current object.
        /// </summary>
        /// <param name="other">The object to copy from.</param>
        public void DeepCopyFrom(SingleData other)
        {
            this.DeepCopyFromInternal(other as DataObject);
        }

        /// <summary>
        /// Deep copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        protected override DataObject DeepCopyInternal()
        {
            SingleData copy = new SingleData();
            copy.DeepCopyFrom(this);
            return (copy);
        }

        /// <summary>
        /// Deep copy the current object into a newly created instance.
        /// </summary>
        /// <returns>The copied object instance.</returns>
        public SingleData DeepCopy()
        {
            return (this.DeepCopyInternal() as SingleData);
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

            // If there is no Value element, the value from Reset stays, which is 0.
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
            element.Name = "LORVIVIO__TechArt__Data__Generic__SingleData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__SingleData");
            // With the default of 0, a value of 0 is not written unless serializeDefaultValues is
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
            return (new ReadOnlySingleData(this));
        }

        /// <summary>
        /// Return the read only version of this object.
        /// </summary>
        /// <returns>The read-only version of the current object.</returns>
        public ReadOnlySingleData ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlySingleData);
        }
        #endregion // To Read Only

        #region Hash Value Calculation
        /// <summary>
        /// Hashes all properties of this data object into the specified stream.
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
        public static SingleData Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<SingleData, SingleData> objectDataController =
                new DataControllerObject<SingleData, SingleData>();

            XDocument doc = XDocument.Load(filePath);
            // Copies the root name into the type attribute so the controller can resolve the type;
            // fileFormat is not read.
            doc.Root.SetAttributeValue("type", doc.Root.Name);

            SingleData singleData = objectDataController.MetaDeserialize(doc.Root);
            return (singleData);
        }
        #endregion // Static Methods

        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SingleData()
        {
            this.Reset();
        }

        /// <summary>
        /// Copy constructor; performs a deep copy.
        /// </summary>
        /// <param name="other">An instance of this type to copy the data from.</param>
        public SingleData(SingleData other)
            : this()
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Reset runs first, so the value is set last and the object ends up holding the given
        /// number.
        /// </summary>
        public SingleData(Single value)
            : this()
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
            // Invariant culture gives a dot as the decimal separator, for example 1.5 rather than
            // 1,5.
            return (this.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        #endregion // Controller Methods

        #region Static Members
        /// <summary>
        /// The private field used for the <see cref="Value"/> property to get its default value.
        /// </summary>
        private static readonly DataControllerSingle ValueController =
            new DataControllerSingle(0.0f);
        #endregion // Static Members
    } // SingleData {Class}
} // LORVIVIO.TechArt.Data.Generic {Namespace}
