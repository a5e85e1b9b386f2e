/*
 * Pairs an editable byte holder with a read-only wrapper around it. ByteData keeps one byte; its
 * setter refuses writes while the object is locked and only stores and announces a real change. A
 * static controller supplies the default of 0 and does the per-value work for copying, XML,
 * locking and hashing. ReadOnlyByteData locks the ByteData it is given and then exposes only the
 * getter, through IByteData. ToEditable hands back a separate deep copy, and Create and
 * MetaDeserialize read back the XML that MetaSerialize writes.
 */
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
#region Read Only Class

    public class ReadOnlyByteData : ReadOnlyData, IByteData
    {
        
        #region Constructor

        /// <summary>
        /// Locks the instance it is given rather than a copy, so the ByteData that ToReadOnly was
        /// called on is locked as well as wrapped.
        /// </summary>
        public ReadOnlyByteData(ByteData byteData)
            : base(byteData)
        {
            byteData.Lock();
            this.ByteData = byteData;
        }

        #endregion // Constructor

        private ByteData ByteData { get; }

        #region Value Getter

        public byte Value
        {
            get
            {
                // Goes through the explicit IByteData getter, which returns the field directly
                // with no lock check and no event.
                return ((IByteData)ByteData).Value;
            }
        }

        #endregion // Value Getter

        #region ToEditable Method

        /// <summary>
        /// The result is a new ByteData filled by DeepCopy, so edits to it never reach the locked
        /// instance held here.
        /// </summary>
        public ByteData ToEditable()
        {
            return this.ByteData.DeepCopy();
        }

        #endregion // ToEditable Method
    }

#endregion // Read Only Class

#region Class

    public class ByteData : Data, IByteData, IDeepCopyable<ByteData>, IShallowCopyable<ByteData>
    {

        #region Value Property

        private byte _value;
        public byte Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The lock check comes before the equality check, so even assigning the current
                // value to a locked object throws.
                if (IsLocked)
                {
                    throw new LORVIVIO.TechArt.Exceptions.ObjectLockedException();
                }

                // Assigning 5 when the value is already 5 stores nothing and raises no
                // PropertyChanged.
                if (_value != value)
                {
                    _value = value;
                    if (RaisingPropertyChangedEvent)
                    {
                        RaisePropertyChanged(nameof(Value));
                    }
                }
            }
        }
        byte IByteData.Value
        {
            get
            {
                return _value;
            }
        }

        #endregion // Value Property

        #region Static Data

        /// <summary>
        /// Shared by every ByteData; its default of 0 is what Reset assigns and what InDefaultState
        /// and MetaSerialize compare against.
        /// </summary>
        private static readonly DataControllerByte ValueController = new DataControllerByte(defaultValue: 0);

        #endregion // Static Data

        #region DataController Methods

        /// <summary>
        /// Base state is reset before Value. ValueReset goes through the setter, so Reset on a
        /// locked instance throws.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ValueReset();
        }

        public void ValueReset()
        {
            Value = ValueController.GetDefaultValue();
        }

        #endregion // DataController Methods

        #region Copying Methods

        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            // When other is not a ByteData, only the base part is copied and Value keeps what it
            // had.
            ByteData otherData = other as ByteData;
            if (otherData != null)
            {
                this.Value = otherData.Value;
            }
        }
        public void ShallowCopyFrom(ByteData other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            ByteData clone = new ByteData();
            clone.ShallowCopyFrom(this);
            return clone;
        }
        public ByteData ShallowCopy()
        {
            return ShallowCopyInternal() as ByteData;
        }

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            ByteData otherData = other as ByteData;
            if (otherData != null)
            {
                this.Value = ValueController.DeepCopy(otherData.Value);
            }
        }
        public void DeepCopyFrom(ByteData other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            ByteData clone = new ByteData();
            clone.DeepCopyFrom(this);
            return clone;
        }
        public ByteData DeepCopy()
        {
            return DeepCopyInternal() as ByteData;
        }

        #endregion // Copying Methods

        #region Default State Checking Methods

        public override bool InDefaultState()
        {
            return base.InDefaultState() && ValueInDefaultState();
        }
        public bool ValueInDefaultState()
        {
            return ValueController.InDefaultState(Value);
        }

        #endregion // Default State Checking Methods

        #region Serailization Methods

        public override void MetaDeserialize(System.Xml.Linq.XElement unparsed)
        {
            base.MetaDeserialize(unparsed);
            System.Xml.Linq.XElement data;
            // A missing Value child leaves Value untouched, which pairs with MetaSerialize leaving
            // out a default Value: a freshly reset instance read from such XML stays at 0.
            data = unparsed.Element("Value");
            if (data != null)
            {
                this.Value = ValueController.MetaDeserialize(data);
            }
        }

        public override System.Xml.Linq.XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            System.Xml.Linq.XElement element;
            element = base.MetaSerialize(serializeDefaultValues, indentation);
            element.Name = "LORVIVIO__TechArt__Data__Generic__ByteData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__ByteData");
            // Value is written only when it differs from the default or defaults were asked for,
            // and its element gets indentation + 1 as the nested level.
            if (!ValueInDefaultState() || serializeDefaultValues)
            {
                System.Xml.Linq.XElement data = ValueController.MetaSerialize(Value, serializeDefaultValues, (indentation + 1));
                if (data != null)
                {
                    data.Name = "Value";
                    element.Add(data);
                }
            }

            return element;
        }

        #endregion // Serailization Methods

        #region Locking Methods

        public override void Lock()
        {
            base.Lock();
            ValueController.Lock(Value);
        }

        #endregion //  Locking Methods

        #region ReadOnly Creation Methods

        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Building the wrapper locks this instance, so after ToReadOnly the editable object
            // can no longer be set either.
            return new ReadOnlyByteData(this);
        }
        public ReadOnlyByteData ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyByteData;
        }

        #endregion // ReadOnly Creation Methods

        #region Hash Methods

        public override void Hash(HashStream hashStream)
        {
            // Base state goes into the stream before Value; changing this order changes the
            // resulting hash for the same data.
            base.Hash(hashStream);
            ValueController.Hash(Value, hashStream);
        }

        #endregion // Hash Methods

        #region Static Create Methods

        public static ByteData Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<ByteData, ByteData> controller =
                new DataControllerObject<ByteData, ByteData>();

            // Loads the whole file as XML and copies the root's element name into its type
            // attribute, overwriting any existing one; MetaSerialize writes the same string to
            // both.
            System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Load(filePath);
            document.Root.SetAttributeValue("type", document.Root.Name);
            return controller.MetaDeserialize(document.Root);
        }

        #endregion // Static Create Methods

        #region Constructors

        public ByteData()
        {
            this.Reset();
        }

        public ByteData(ByteData other)
            : this()
        {
            // Runs after this() has reset the instance, so when other is not a ByteData, Value
            // stays at 0.
            this.DeepCopyFromInternal(other);
        }

        #endregion // Constructors

        #region ToString Method

        public override string ToString()
        {
            return Value.ToString();
        }

        #endregion // ToString Method
    }

#endregion // Class

} // LORVIVIO.TechArt.Data.Generic namespace
