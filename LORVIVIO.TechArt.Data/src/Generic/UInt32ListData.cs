/*
 * Holds a list of uint as a lockable, copyable, XML-serializable data object with a separate
 * read-only view. The Value setter is the one place that replaces the list. It checks the lock,
 * swaps the reference, rebuilds the proxy returned through IUInt32ListData, and then raises
 * PropertyChanged. The static ValueController, built around DataControllerUInt32(0u), handles
 * defaults, copies, XML, locking and hashing of the list, and each override runs its base step
 * first. Editing items of the list in place never passes through the setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    public class UInt32ListData :
        ListData,
        IUInt32ListData, IDeepCopyable<UInt32ListData>
    {
        #region Fields
        
        /// <summary>
        /// Static, so every UInt32ListData shares this one controller; each Value operation below
        /// is delegated to it.
        /// </summary>
        private static readonly DataControllerList<uint, uint> ValueController
            = new DataControllerList<uint, uint>(new DataControllerUInt32(0u));

        private LockableList<uint> _value;

        /// <summary>
        /// Rebuilt only when the setter swaps in a different list instance; the explicit interface
        /// Value returns it.
        /// </summary>
        private IReadOnlyList<uint> _valueReadOnlyProxy;

        #endregion // Fields
        
        #region Properties

        /// <summary>
        /// List of Value
        /// </summary>
        public LockableList<uint> Value
        {
            get { return _value; }
            // The lock check comes first, so even assigning the current list throws once the
            // object is locked. Identity, not content, decides whether anything changed. A new
            // list with the same items still swaps, rebuilds the proxy and notifies, while
            // reassigning the same instance does nothing.
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();

                if (!ReferenceEquals(_value, value))
                {
                    _value = value;

                    // This runs before the change event, so a handler that reads the interface
                    // Value during the event gets the proxy of the new list.
                    _valueReadOnlyProxy = ValueController.AsReadOnly(Value);

                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged(nameof(Value));
                }
            }
        }
        
        /// <summary>
        /// Callers that go through the interface get the proxy, never the LockableList itself.
        /// </summary>
        IReadOnlyList<uint> IUInt32ListData.Value
        {
            get { return _valueReadOnlyProxy; }
        }
        
        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="UInt32ListData"/> class.
        /// </summary>
        public UInt32ListData()
        {
            // Reset assigns the controller default through the setter, which is also where the
            // proxy is first built.
            Reset();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="UInt32ListData"/> class.
        /// </summary>
        public UInt32ListData(UInt32ListData other)
            : this()
        {
            // Reset has already run through this(), and Value is then replaced only if other is a
            // UInt32ListData.
            DeepCopyFromInternal(other);
        }

        public UInt32ListData(int count, uint value = 0)
        {
            // This builds a list of count zero items. Populate is called only for a nonzero value.
            // For example, (3) gives three zeros and (3, 7) passes 7 to Populate. A negative count
            // makes the array allocation throw OverflowException.
            Value = new LockableList<uint>(new uint[count]);
            if (value != 0)
                Value.Populate(value);
        }

        #endregion // Constructors

        #region FromFile (Static method for constructing this from a file)
        /// <summary>
        /// Loads the XML file and copies the root element's name into its type attribute before the
        /// controller deserializes it. This matches what MetaSerialize writes: a root named
        /// LORVIVIO__TechArt__Data__Generic__UInt32ListData gets that same text as its type.
        /// </summary>
        public static UInt32ListData Create(String filePath, FileFormat fileFormat)
        {
            var controller = new DataControllerObject<UInt32ListData, UInt32ListData>();

            XDocument document = XDocument.Load(filePath);
            document.Root.SetAttributeValue("type", document.Root.Name);

            return controller.MetaDeserialize(document.Root);
        }
        #endregion // FromFile (Static method for constructing this from a file)

        #region Copy Methods
        #region ShallowCopy

        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            var otherTyped = other as UInt32ListData;
            if (otherTyped != null)
            {
                // This shares otherTyped's LockableList instance, so in-place item edits on either
                // object show in both. Locking either object later passes that same list to
                // ValueController.Lock.
                Value = otherTyped.Value;
            }
        }

        public void ShallowCopyFrom(UInt32ListData other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            // The default constructor runs Reset first, and the copy then replaces Value.
            var copy = new UInt32ListData();
            copy.ShallowCopyFrom(this);
            return copy;
        }
        
        public UInt32ListData ShallowCopy()
        {
            return ShallowCopyInternal() as UInt32ListData;
        }
        #endregion // ShallowCopy

        #region DeepCopy

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            var otherTyped = other as UInt32ListData;
            if (otherTyped != null)
            {
                // The list comes from ValueController.DeepCopy instead of reusing other's
                // instance, unlike the shallow copy above.
                Value = ValueController.DeepCopy(otherTyped.Value);
            }
        }

        public void DeepCopyFrom(UInt32ListData other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            var copy = new UInt32ListData();
            copy.DeepCopyFrom(this);
            return copy;
        }

        public UInt32ListData DeepCopy()
        {
            return DeepCopyInternal() as UInt32ListData;
        }
        #endregion // DeepCopy
        #endregion // Copy Methods

        #region Methods

        #region Reset

        public override void Reset()
        {
            base.Reset();
            ValueReset();
        }

        public void ValueReset()
        {
            // This goes through the setter, so it throws ObjectLockedException when IsLocked is
            // true, and it rebuilds the proxy when a different list comes back.
            Value = ValueController.GetDefaultValue();
        }

        #endregion // Reset

        #region InDefaultState

        public override bool InDefaultState()
        {
            // True only when the base state and Value are both default. The && operator skips the
            // list check once the base state already differs.
            return base.InDefaultState()
                && ValueInDefaultState();
        }

        public bool ValueInDefaultState()
        {
            return ValueController.InDefaultState(Value);
        }
        #endregion // InDefaultState

        #region Serialization

        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);

            var valueElement = unparsed.Element("Value");
            // A missing Value child keeps the current list, for example the default set at
            // construction.
            if (valueElement != null)
                Value = ValueController.MetaDeserialize(valueElement);
        }

        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement element = base.MetaSerialize(serializeDefaultValues, indentation);

            // Overwrites the name and type attribute that the base method produced with this
            // type's tag, which Create later copies from a root name back into type.
            element.Name = @"LORVIVIO__TechArt__Data__Generic__UInt32ListData";
            element.SetAttributeValue("type", @"LORVIVIO__TechArt__Data__Generic__UInt32ListData");

            // Value is written only when it is non-default or serializeDefaultValues is true. It
            // is nested one indentation deeper and left out if the controller returns null.
            if (!ValueInDefaultState() || serializeDefaultValues)
            {
                var valueElement = ValueController.MetaSerialize(Value, serializeDefaultValues, indentation + 1);
                if (valueElement != null)
                {
                    valueElement.Name = @"Value";
                    element.Add(valueElement);
                }
            }
            return element;
        }

        #endregion // Serialization

        #region Locking

        public override void Lock()
        {
            base.Lock();
            // The base state is locked first, then the list currently held. After a ShallowCopy,
            // that list is the same instance the other object holds.
            ValueController.Lock(Value);
        }
        #endregion // Locking

        #region Converting to Read Only
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            return new ReadOnlyUInt32ListData(this);
        }

        public ReadOnlyUInt32ListData ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyUInt32ListData;
        }
        #endregion

        #region Hashing
        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // Base state and then the list are fed into the same stream, so swapping these calls
            // changes the bytes the stream receives.
            ValueController.Hash(Value, hashStream);
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            // Items are joined with ", ": {1, 2, 3} gives "1, 2, 3", and an empty list gives no
            // text.
            return String.Join(", ", Value.Select(u => u.ToString()));
        }
        #endregion // ToString
        #endregion // Methods

        public override Int32 Count
        {
            // Reads the live list, so in-place additions are counted even though they never pass
            // through the setter.
            get { return Value.Count; }
        }
    }
} // LORVIVIO.TechArt.Data.Generic
