/*
 * Holds a list of bytes in an editable form and in a locked read-only wrapper. ByteListData keeps
 * a LockableList<byte> plus a read-only proxy of it that is rebuilt whenever the list is replaced.
 * Its public Value hands out the list itself, while the IByteListData view hands out only the
 * proxy. ReadOnlyByteListData locks the ByteListData it wraps and reads through that interface, so
 * its callers get the proxy and a Count, and ToEditable returns a separate deep copy. A static
 * list controller built over a byte controller does defaults, deep copies, XML, locking and
 * hashing of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    #region Read Only Class

    public class ReadOnlyByteListData : ReadOnlyListData, IByteListData
    {

        #region Constructor

        public ReadOnlyByteListData(ByteListData byteListData)
            : base(byteListData)
        {
            // Locks the caller's ByteListData itself before keeping it, so its setter refuses to
            // swap the list from then on.
            byteListData.Lock();
            this.ByteListData = byteListData;
        }

        #endregion // Constructor

        private ByteListData ByteListData { get; }

        #region Value Getter

        public System.Collections.Generic.IReadOnlyList<byte> Value
        {
            get
            {
                // Returns the proxy made by ValueController.AsReadOnly the last time the list was
                // replaced, not the LockableList.
                return ((IByteListData)ByteListData).Value;
            }
        }

        #endregion // Value Getter

        #region ToEditable Method

        public ByteListData ToEditable()
        {
            return this.ByteListData.DeepCopy();
        }

        #endregion // ToEditable Method

        #region Count Getter

        public override int Count
        {
            get
            {
                // Counts through the same proxy that Value returns.
                return Value.Count;
            }
        }

        #endregion // Count Getter
    }

    #endregion // Read Only Class

    #region Class

    public class ByteListData : ListData, IByteListData, IDeepCopyable<ByteListData>, IShallowCopyable<ByteListData>
    {

        #region Value Property

        private LORVIVIO.TechArt.Collections.LockableList<byte> _value;
        /// <summary>
        /// Kept in step with _value by the setter, so the interface view always shows the current
        /// list without exposing it for editing.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<byte> _valueReadOnlyProxy;
        public LORVIVIO.TechArt.Collections.LockableList<byte> Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (IsLocked)
                {
                    throw new LORVIVIO.TechArt.Exceptions.ObjectLockedException();
                }

                // Only replacing the whole list goes through here; adding or changing bytes inside
                // the current list neither rebuilds the proxy nor raises PropertyChanged.
                if (_value != value)
                {
                    _value = value;
                    // The proxy must follow every replacement, or the IByteListData view and the
                    // read-only wrapper would keep showing the old list.
                    _valueReadOnlyProxy = ValueController.AsReadOnly(Value);

                    if (RaisingPropertyChangedEvent)
                    {
                        RaisePropertyChanged(nameof(Value));
                    }
                }
            }
        }
        System.Collections.Generic.IReadOnlyList<byte> IByteListData.Value
        {
            get
            {
                // Callers holding only the interface get this proxy rather than the editable list.
                return _valueReadOnlyProxy;
            }
        }

        #endregion // Value Property

        #region Static Data

        /// <summary>
        /// The outer controller handles the list as a whole; the inner byte controller, built with
        /// default 0, handles the single elements.
        /// </summary>
        private static readonly DataControllerList<byte, byte> ValueController = new DataControllerList<byte, byte>(new DataControllerByte(defaultValue: (byte)0));

        #endregion // Static Data

        #region DataController Methods

        public override void Reset()
        {
            base.Reset();
            ValueReset();
        }

        public void ValueReset()
        {
            // Assigned through the setter, so the proxy is rebuilt and a locked instance throws.
            Value = ValueController.GetDefaultValue();
        }

        #endregion // DataController Methods

        #region Copying Methods

        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            ByteListData otherData = other as ByteListData;
            if (otherData != null)
            {
                // Assigns the same list reference, so the copy and the source share one list and
                // in-place edits to either show in both.
                this.Value = otherData.Value;
            }
        }
        public void ShallowCopyFrom(ByteListData other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            ByteListData clone = new ByteListData();
            clone.ShallowCopyFrom(this);
            return clone;
        }
        public ByteListData ShallowCopy()
        {
            return ShallowCopyInternal() as ByteListData;
        }

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            ByteListData otherData = other as ByteListData;
            if (otherData != null)
            {
                // Unlike the shallow copy, the list comes from ValueController.DeepCopy before it
                // is assigned.
                this.Value = ValueController.DeepCopy(otherData.Value);
            }
        }
        public void DeepCopyFrom(ByteListData other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            ByteListData clone = new ByteListData();
            clone.DeepCopyFrom(this);
            return clone;
        }
        public ByteListData DeepCopy()
        {
            return DeepCopyInternal() as ByteListData;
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
            // A missing Value child leaves the current list as it is, matching MetaSerialize,
            // which leaves out a list in default state.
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
            element.Name = "LORVIVIO__TechArt__Data__Generic__ByteListData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__ByteListData");
            // The list is written only when it is not in default state or defaults were asked for;
            // the nested element gets indentation + 1.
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
            // After the base lock, the current list is also passed to the controller's Lock.
            ValueController.Lock(Value);
        }

        #endregion //  Locking Methods

        #region ReadOnly Creation Methods

        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Constructing the wrapper locks this instance.
            return new ReadOnlyByteListData(this);
        }
        public ReadOnlyByteListData ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyByteListData;
        }

        #endregion // ReadOnly Creation Methods

        #region Hash Methods

        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // Base state is hashed before the list; swapping the order changes the hash of the
            // same data.
            ValueController.Hash(Value, hashStream);
        }

        #endregion // Hash Methods

        #region Static Create Methods

        public static ByteListData Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<ByteListData, ByteListData> controller =
                new DataControllerObject<ByteListData, ByteListData>();

            // Loads the file as XML and copies the root's element name into its type attribute,
            // the same string MetaSerialize writes to both.
            System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Load(filePath);
            document.Root.SetAttributeValue("type", document.Root.Name);
            return controller.MetaDeserialize(document.Root);
        }

        #endregion // Static Create Methods

        #region Constructors

        public ByteListData()
        {
            this.Reset();
        }

        public ByteListData(ByteListData other)
            : this()
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Does not chain to this(), so Reset is not run; Value gets a new list over a zero-filled
        /// array of count bytes, and a negative count throws at the array creation.
        /// </summary>
        public ByteListData(int count, byte value = 0)
        {
            this.Value = new LORVIVIO.TechArt.Collections.LockableList<byte>(new byte[count]);
            // A new byte[] already holds only zeros, so Populate is skipped when value is 0; (3,
            // 0) gives 0, 0, 0 with no further work.
            if (value != 0)
            {
                Value.Populate(value);
            }
        }

        #endregion // Constructors

        #region ToString Method

        public override string ToString()
        {
            // Joins the bytes in decimal with a comma and space: the bytes 1, 16, 255 give "1, 16,
            // 255", and an empty list gives an empty string.
            return String.Join(", ", Value.Select(b => b.ToString()));
        }

        #endregion // ToString Method

        #region Count Getter

        public override int Count
        {
            get
            {
                return Value.Count;
            }
        }

        #endregion // Count Getter
    }

#endregion // Class

} // LORVIVIO.TechArt.Data.Generic namespace
