/*
 * Holds a list of Vector4 as a lockable, copyable, XML-serializable data object with a separate
 * read-only view. The Value setter is the one place that replaces the list: it checks the lock,
 * swaps the reference, rebuilds the proxy returned through IVector4ListData, and then raises
 * PropertyChanged. The static ValueController, built around a DataControllerVector4, handles
 * defaults, copies, XML, locking and hashing of the list. Each override runs its base step first.
 * Editing items in place never passes through the setter.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    public class Vector4ListData :
        ListData,
        IVector4ListData, IDeepCopyable<Vector4ListData>
    {
        #region Fields
        
        /// <summary>
        /// Static, so every Vector4ListData shares this one controller; each Value operation below
        /// is delegated to it.
        /// </summary>
        private static readonly DataControllerList<Vector4, Vector4> ValueController
            = new DataControllerList<Vector4, Vector4>(new DataControllerVector4());

        private LockableList<Vector4> _value;

        /// <summary>
        /// Rebuilt only when the setter swaps in a different list instance; the explicit interface
        /// Value returns it.
        /// </summary>
        private IReadOnlyList<Vector4> _valueReadOnlyProxy;

        #endregion // Fields
        
        #region Properties

        /// <summary>
        /// List of Value
        /// </summary>
        public LockableList<Vector4> Value
        {
            get { return _value; }
            // The lock check comes first, so even assigning the current list throws once the
            // object is locked. Identity, not content, decides whether anything changed. A new
            // list with equal vectors still swaps, rebuilds the proxy and notifies, while
            // reassigning the same instance does nothing.
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();

                if (!ReferenceEquals(_value, value))
                {
                    _value = value;

                    // This runs before the change event, so handlers that read the interface Value
                    // during the event see the new list.
                    _valueReadOnlyProxy = ValueController.AsReadOnly(Value);

                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged(nameof(Value));
                }
            }
        }
        
        IReadOnlyList<Vector4> IVector4ListData.Value
        {
            // Callers that go through the interface get the proxy, never the LockableList itself.
            get { return _valueReadOnlyProxy; }
        }
        
        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="Vector4ListData"/> class.
        /// </summary>
        public Vector4ListData()
        {
            // Reset assigns the controller default through the setter, which is also where the
            // proxy is first built.
            Reset();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Vector4ListData"/> class.
        /// </summary>
        public Vector4ListData(Vector4ListData other)
            : this()
        {
            // Reset has already run through this(), and Value is then replaced only if other is a
            // Vector4ListData.
            DeepCopyFromInternal(other);
        }

        public Vector4ListData(LockableList<Vector4> data)
        {
            // Adopts the caller's list instance without copying it, so later edits made through
            // that list show here.
            this.Value = data;
        }

        public Vector4ListData(int count, Vector4 value = new Vector4())
        {
            // Vector4 is a value type, so new Vector4() is its default value and the array starts
            // with count such items. Populate is called only when value differs from that default.
            // For example, (4) gives four default vectors, and a negative count makes the
            // allocation throw OverflowException.
            Value = new LockableList<Vector4>(new Vector4[count]);
            if (value != new Vector4())
                Value.Populate(value);
        }

        #endregion // Constructors

        #region FromFile (Static method for constructing this from a file)
        /// <summary>
        /// Loads the XML file and copies the root element's name into its type attribute before the
        /// controller deserializes it. This matches what MetaSerialize writes: a root named
        /// LORVIVIO__TechArt__Data__Generic__Vector4ListData gets that same text as its type.
        /// </summary>
        public static Vector4ListData Create(String filePath, FileFormat fileFormat)
        {
            var controller = new DataControllerObject<Vector4ListData, Vector4ListData>();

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
            var otherTyped = other as Vector4ListData;
            if (otherTyped != null)
            {
                // This shares otherTyped's LockableList instance, so in-place item edits on either
                // object show in both. Locking either object later passes that same list to
                // ValueController.Lock.
                Value = otherTyped.Value;
            }
        }

        public void ShallowCopyFrom(Vector4ListData other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            // The default constructor runs Reset first, and the copy then replaces Value.
            var copy = new Vector4ListData();
            copy.ShallowCopyFrom(this);
            return copy;
        }
        
        public Vector4ListData ShallowCopy()
        {
            return ShallowCopyInternal() as Vector4ListData;
        }
        #endregion // ShallowCopy

        #region DeepCopy

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            var otherTyped = other as Vector4ListData;
            if (otherTyped != null)
            {
                // The list comes from ValueController.DeepCopy instead of reusing other's
                // instance, unlike the shallow copy above.
                Value = ValueController.DeepCopy(otherTyped.Value);
            }
        }

        public void DeepCopyFrom(Vector4ListData other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            var copy = new Vector4ListData();
            copy.DeepCopyFrom(this);
            return copy;
        }

        public Vector4ListData DeepCopy()
        {
            return DeepCopyInternal() as Vector4ListData;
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
            element.Name = @"LORVIVIO__TechArt__Data__Generic__Vector4ListData";
            element.SetAttributeValue("type", @"LORVIVIO__TechArt__Data__Generic__Vector4ListData");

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
            // The wrapper's constructor locks this object, so after ToReadOnly the wrapper's
            // ToEditable is the way to get a separate copy to edit.
            return new ReadOnlyVector4ListData(this);
        }

        public ReadOnlyVector4ListData ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyVector4ListData;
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
        #endregion // Methods

        public override Int32 Count
        {
            // Reads the live list, so in-place additions are counted even though they never pass
            // through the setter.
            get { return Value.Count; }
        }
    }
} // LORVIVIO.TechArt.Data.Generic
