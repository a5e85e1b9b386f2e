/*
 * Wraps a single ushort as a data object that adds lock checks, change notification, shallow and
 * deep copying, default-state tests, XML serialization and hashing on top of the base Data class.
 * Each overridden operation first runs the base version and then handles the value through one
 * static DataControllerUInt16 shared by all instances. Reset, both copy paths and deserialization
 * all assign through the Value setter, so they all obey the lock check and change notification.
 * Create builds an instance from an XML file through a generic object controller.
 */
using System.Xml.Linq;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    public class UInt16Data : Data, IUInt16Data, IData, IHashable128Bit, IDeepCopyable<UInt16Data>, IShallowCopyable<UInt16Data>
    {
        /// <summary>
        /// Static, so every instance uses the same controller for the value's default, copying,
        /// serialization, locking and hashing.
        /// </summary>
        private static readonly DataControllerUInt16 ValueController =
            new DataControllerUInt16(0);

        private ushort _value;

        public ushort Value
        {
            get { return _value; }
            set
            {
                // The lock check comes before the comparison, so a locked object throws even when
                // the assigned value equals the current one.
                if (IsLocked)
                    throw new ObjectLockedException();

                // Writing 5 over an existing 5 changes nothing and raises no event; a real change
                // notifies only while RaisingPropertyChangedEvent is set.
                if (_value != value)
                {
                    _value = value;

                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("Value");
                }
            }
        }

        #region Explicit Interface Properties

        /// <summary>
        /// The interface exposes only a getter, so callers holding an IUInt16Data cannot write the
        /// value.
        /// </summary>
        ushort IUInt16Data.Value
        {
            get { return _value; }
        }

        #endregion

        #region Reset Methods

        public override void Reset()
        {
            base.Reset();
            // Runs after the base reset and goes through the setter, so resetting a locked object
            // throws.
            ValueReset();
        }

        public void ValueReset()
        {
            Value = ValueController.GetDefaultValue();
        }

        #endregion

        #region ShallowCopy Methods

        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            // When other is not a UInt16Data, the cast yields null and only the base part is
            // copied; the value stays as it was.
            UInt16Data otherUInt16Data = other as UInt16Data;
            if (otherUInt16Data != null)
            {
                Value = otherUInt16Data.Value;
            }
        }

        public void ShallowCopyFrom(UInt16Data other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            // The parameterless constructor resets the new object first, so the copy starts from
            // the default state.
            UInt16Data other = new UInt16Data();
            other.ShallowCopyFrom(this);
            return other;
        }

        public new UInt16Data ShallowCopy()
        {
            return ShallowCopyInternal() as UInt16Data;
        }

        #endregion

        #region DeepCopy Methods

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            UInt16Data otherUInt16Data = other as UInt16Data;
            if (otherUInt16Data != null)
            {
                Value = ValueController.DeepCopy(otherUInt16Data.Value);
            }
        }

        public void DeepCopyFrom(UInt16Data other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            UInt16Data other = new UInt16Data();
            other.DeepCopyFrom(this);
            return other;
        }

        public new UInt16Data DeepCopy()
        {
            return DeepCopyInternal() as UInt16Data;
        }

        #endregion

        #region IsDefault Method

        public override bool InDefaultState()
        {
            // Both the base state and the value must be at their defaults for the object to count
            // as default.
            return base.InDefaultState()
                && ValueInDefaultState();
        }

        public bool ValueInDefaultState()
        {
            return ValueController.InDefaultState(Value);
        }

        #endregion

        #region Serialization Methods

        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);

            XElement valueElem = unparsed.Element("Value");
            // With no Value child the current value is kept, which after construction is the
            // controller's default.
            if (valueElem != null)
            {
                Value = ValueController.MetaDeserialize(valueElem);
            }
        }

        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
            // Renamed after the base call so the tag and the type attribute name this concrete
            // class.
            element.Name = "LORVIVIO__TechArt__Data__Generic__UInt16Data";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__UInt16Data");

            // Default values are left out unless serializeDefaultValues is set; deserializing such
            // output leaves a fresh object at its default. The child is indented one level deeper.
            if (!ValueInDefaultState() || serializeDefaultValues)
            {
                XElement valueElement = ValueController.MetaSerialize(Value, serializeDefaultValues, indentation + 1);
                if (valueElement != null)
                {
                    valueElement.Name = "Value";
                    element.Add(valueElement);
                }
            }

            return element;
        }

        #endregion

        #region Post Loading Methods

        public override void Lock()
        {
            base.Lock();
            // The base lock is applied first, then the controller locks the value.
            ValueController.Lock(Value);
        }

        #endregion

        #region ToReadOnly Methods

        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            return new ReadOnlyUInt16Data(this);
        }

        public new ReadOnlyUInt16Data ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyUInt16Data;
        }

        #endregion

        #region Hash Methods

        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);

            // The value is hashed after the base state, so the order of hashing is fixed.
            ValueController.Hash(Value, hashStream);
        }

        #endregion

        #region Static Methods

        public static UInt16Data Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<UInt16Data, UInt16Data> controller
                = new DataControllerObject<UInt16Data, UInt16Data>();

            XDocument doc = XDocument.Load(filePath);
            // Copies the root's element name into its type attribute, the same pairing of name and
            // type that MetaSerialize writes.
            doc.Root.SetAttributeValue("type", doc.Root.Name);

            return controller.MetaDeserialize(doc.Root);
        }

        #endregion
        
        public UInt16Data()
        {
            Reset();
        }

        public UInt16Data(UInt16Data other)
            : this()
        {
            // Runs after this(), so the object is reset before the deep copy from other.
            DeepCopyFromInternal(other);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
