using System;
using System.Xml.Linq;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.Math;

namespace LORVIVIO.TechArt.Data.Generic
{
    /* A UI32 as an XML element in meta files, treated as a leaf node in the data structure tree
     * Does not extend DataStructureNode */
    public class UInt32Data : Data, IUInt32Data, IHashable128Bit, IDeepCopyable<UInt32Data>, IShallowCopyable<UInt32Data>
    {
        #region Properties
        // UInt32
        private uint _value;
        public uint Value
        {
            get { return _value; }
            set
            {
                // This check runs before the equality test, so every write through this setter
                // fails once locked, including Reset, the copy methods and MetaDeserialize.
                if (IsLocked)
                {
                    throw new ObjectLockedException();
                }
                // Equal values are not stored again and raise no change event, but a locked object
                // throws even when the value would not change.
                if (_value != value)
                {
                    _value = value;
                    if (RaisingPropertyChangedEvent)
                    {
                        RaisePropertyChanged("Value");
                    }
                }
            }
        }
        /// <summary>
        /// This read-only interface view reads the field directly and offers no setter.
        /// </summary>
        uint IUInt32Data.Value
        {
            get { return _value; }
        }
        #endregion


        #region Controllers and Copy Constructors
        // The default value
        private static readonly DataControllerUInt32 ValueController = new DataControllerUInt32(0);

        // Reset to default
        public override void Reset()
        {
            base.Reset();
            // Runs after the base reset and goes through the setter, so it throws on a locked
            // object.
            ValueReset();
            
        }    
        #endregion
        

        #region MetaData
        #region ValueReset
        // ValueReset: set to default value
        public void ValueReset()
        {
            Value = ValueController.GetDefaultValue();
        }
        #endregion

        #region ShallowCopy
        // Shallow copy: Copy the pointer of all data that recursively derives from reference types
        // E.g. strings will share the same pointer, but values types (byte, int, float) will have a copy of the data
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);

            UInt32Data otherAsThis = other as UInt32Data;

            // A null or non-UInt32Data source copies only the base data and leaves Value
            // unchanged.
            if (otherAsThis != null)
            {
                Value = otherAsThis.Value;
            }
        }

        public void ShallowCopyFrom(UInt32Data other)
        {
            ShallowCopyFromInternal(other);
        }
        
        protected override DataObject ShallowCopyInternal()
        {
            UInt32Data result = new UInt32Data();
            result.ShallowCopyFrom(this);
            return result;
        }
        public UInt32Data ShallowCopy()
        {
            return ShallowCopyInternal() as UInt32Data;
        }
        #endregion
        
        #region DeepCopy
        // Deep copy: Copy all data recursively by invoking DeepCopyX(), or Shallow copy when DeepCopy is not supported
        // E.g. Each class needs to know how to clone itself
        // Value types will be copied by assignment / invoking a DeepCopy function that is internal to its own class
        // Strings will be deep-copied by invoking some other function in the string class which will pass in whatever it takes to make a 'clone'
        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            UInt32Data otherAsThis = other as UInt32Data;
            if (otherAsThis != null)
            {
                Value = ValueController.DeepCopy(otherAsThis.Value);
            }
        }
        public void DeepCopyFrom(UInt32Data other)
        {
            DeepCopyFromInternal(other);
        }
        protected override DataObject DeepCopyInternal()
        {
            UInt32Data result = new UInt32Data();
            result.DeepCopyFrom(this);
            return result;
        }
        public UInt32Data DeepCopy()
        {
            return DeepCopyInternal() as UInt32Data;
        }
        #endregion

        #region InDefaultState
        // Returns true when all values are set to their default
        public override bool InDefaultState()
        {
            return base.InDefaultState() && ValueInDefaultState();
        }
        public bool ValueInDefaultState()
        {
            return ValueController.InDefaultState(Value);
        }
        #endregion

        #region Deserialize
        // The value is specified within this node as a child element named "Value"
        public override void MetaDeserialize(XElement unparsed)
        {
            // Value
            base.MetaDeserialize(unparsed);
            XElement unparsedValue = unparsed.Element("Value");
            // Without a "Value" child the current value is kept.
            if (unparsedValue != null)
                Value = ValueController.MetaDeserialize(unparsedValue);
        }
        #endregion

        #region Serialize
        // The value is treated as a node of its own, or not treated as a node when serializeDefaultValues is false and Value is InDefaultState()
        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement xe = base.MetaSerialize(serializeDefaultValues, indentation);
            // The element name and the "type" attribute always carry the same full type name;
            // Create rebuilds this attribute from the root name when loading a file.
            xe.Name = "LORVIVIO__TechArt__Data__Generic__UInt32Data";
            xe.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__UInt32Data");
            {
                // Value
                if (!(ValueInDefaultState()) || serializeDefaultValues)
                {
                    XElement unparsedValue = ValueController.MetaSerialize(Value, serializeDefaultValues, indentation + 1);
                    // The controller may return null, and then no "Value" child is written at all.
                    if (unparsedValue != null)
                    {
                        // The controller's element is renamed to "Value" so MetaDeserialize can
                        // find it again with Element("Value").
                        unparsedValue.Name = "Value";
                        xe.Add(unparsedValue);
                    }
                }
            }
            return xe;
        }
        #endregion

        #region Lock
        // Prevents setting properties
        public override void Lock()
        {
            // Once locked, the Value setter throws ObjectLockedException.
            base.Lock();

            ValueController.Lock(Value);
        }
        #endregion

        #region ToReadOnlyAccessor
        // ToReadOnlyAccessor
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            return new ReadOnlyUInt32Data(this);
        }
        public ReadOnlyUInt32Data ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyUInt32Data;
        }
        #endregion
        
        #region Hash
        // Return a hash value for this node
        public override void Hash(HashStream hashStream)
        {
            // Add the underlying data to our hash stream
            base.Hash(hashStream);

            // The base data is hashed before the value; this order is part of the result, so equal
            // data gives an equal hash only if the order stays the same.
            ValueController.Hash(Value, hashStream);
        }
        #endregion

        #region Factory Methods
        /* Create from file */
        public static UInt32Data Create(string filePath, FileFormat fileFormat)
        {
            // Create the datatree
            DataControllerObject<UInt32Data, UInt32Data> dataController = new DataControllerObject<UInt32Data, UInt32Data>();

            // Open the file as XDocument
            XDocument xdoc = XDocument.Load(filePath);

            // Add namespace attribute to XElements for Meta Deserializing
            xdoc.Root.SetAttributeValue("type", xdoc.Root.Name);

            // Deserialize xdoc
            UInt32Data instance = dataController.MetaDeserialize(xdoc.Root);
            return instance;
        }
        #endregion
        #endregion
        
        // Constructor
        public UInt32Data() : base() { Reset(); }

        // Copy constructor
        public UInt32Data(UInt32Data other)
            : this()
        {
            // this() has already run Reset, so the copy overwrites a value that starts as the
            // default.
            DeepCopyFromInternal(other);
        }

        #region Overrides
        public override string ToString()
        {
            return Value.ToString();
        }
        #endregion
    }
}
