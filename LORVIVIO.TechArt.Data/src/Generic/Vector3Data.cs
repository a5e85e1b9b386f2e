/*
 * Wraps one Vector3 as a lockable, copyable, XML-serializable data object. Every path that changes
 * the vector in this class goes through the Value setter. That includes the constructors, Reset,
 * both copies and deserialization, so the lock check and change notification apply to each of
 * them. A static ValueController handles defaults, default checks, deep copies, XML, locking and
 * hashing of the value. The overrides of Reset, the copy methods, serialization, Lock and Hash
 * call their base first and then add the Value step. ToReadOnly wraps this object and locks it in
 * the process.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
    public class Vector3Data :
        Data,
        IVector3Data, IDeepCopyable<Vector3Data>
    {
        #region Fields
        /// <summary>
        /// Static, so every Vector3Data shares this one controller; each Value operation below is
        /// delegated to it.
        /// </summary>
        private static readonly DataControllerVector3 ValueController
            = new DataControllerVector3();

        private Vector3 _value;

        #endregion // Fields
        
        #region Properties

        public Vector3 Value
        {
            get { return _value; }
            // Setting throws ObjectLockedException once the object is locked, even when the new
            // value equals the old one. A value equal by Vector3's != raises nothing. For example,
            // setting (1,2,3) over (1,2,3) is a no-op, while (1,2,4) is stored and announced when
            // RaisingPropertyChangedEvent is true.
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();

                if (_value != value)
                {
                    _value = value;

                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged(nameof(Value));
                }
            }
        }

        Vector3 IVector3Data.Value
        {
            // Reads the field directly, so it returns the same vector as Value.
            get { return _value; }
        }
        
        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="Vector3Data"/> class.
        /// </summary>
        public Vector3Data()
        {
            // Reset assigns the controller default, so MetaSerialize leaves Value out until it is
            // changed.
            Reset();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Vector3Data"/> class.
        /// </summary>
        public Vector3Data(Vector3Data other)
            : this()
        {
            // this() has already run Reset, so Value starts at the default and is overwritten from
            // other. If other isn't a Vector3Data, the typed step is skipped and the default
            // stays.
            DeepCopyFromInternal(other);
        }

        #endregion // Constructors

        #region FromFile (Static method for constructing this from a file)
        /// <summary>
        /// Loads the XML file and copies the root element's name into its type attribute before the
        /// controller deserializes it. This matches what MetaSerialize writes: a root named
        /// LORVIVIO__TechArt__Data__Generic__Vector3Data gets that same text as its type.
        /// </summary>
        public static Vector3Data Create(String filePath, FileFormat fileFormat)
        {
            var controller = new DataControllerObject<Vector3Data, Vector3Data>();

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
            // The as cast yields null for any other type, and then only the base copy runs.
            var otherTyped = other as Vector3Data;
            if (otherTyped != null)
            {
                // Primitives and immutable objects are just referenced. Mutable objects are shallow cloned.
                Value = otherTyped.Value;
            }
        }

        public void ShallowCopyFrom(Vector3Data other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            // The default constructor runs Reset first, and the copy then overwrites Value.
            var copy = new Vector3Data();
            copy.ShallowCopyFrom(this);
            return copy;
        }
        
        public Vector3Data ShallowCopy()
        {
            return ShallowCopyInternal() as Vector3Data;
        }
        #endregion // ShallowCopy

        #region DeepCopy

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            var otherTyped = other as Vector3Data;
            if (otherTyped != null)
            {
                // The value passes through ValueController.DeepCopy rather than being assigned
                // straight from other, as the shallow copy does.
                Value = ValueController.DeepCopy(otherTyped.Value);
            }
        }

        public void DeepCopyFrom(Vector3Data other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            var copy = new Vector3Data();
            copy.DeepCopyFrom(this);
            return copy;
        }

        public Vector3Data DeepCopy()
        {
            return DeepCopyInternal() as Vector3Data;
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
            // This goes through the setter, so Reset throws ObjectLockedException when IsLocked is
            // true.
            Value = ValueController.GetDefaultValue();
        }

        #endregion // Reset

        #region InDefaultState

        public override bool InDefaultState()
        {
            // True only when the base state and Value are both default. The && operator skips the
            // value check once the base state already differs.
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
            // A missing Value child leaves Value as it was, for example the constructor default. A
            // child that holds the current vector raises no change event.
            if (valueElement != null)
                Value = ValueController.MetaDeserialize(valueElement);
        }

        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            // The base method builds the element; its name and type attribute are then replaced
            // with this type's tag, which Create copies from a root name back into type.
            XElement element = base.MetaSerialize(serializeDefaultValues, indentation);

            element.Name = @"LORVIVIO__TechArt__Data__Generic__Vector3Data";
            element.SetAttributeValue("type", @"LORVIVIO__TechArt__Data__Generic__Vector3Data");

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
            // Base state is locked first, then the held value through the controller.
            ValueController.Lock(Value);
        }
        #endregion // Locking

        #region Converting to Read Only
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // The wrapper's constructor locks this object, so after ToReadOnly the wrapper's
            // ToEditable is the way to get a separate copy to edit.
            return new ReadOnlyVector3Data(this);
        }

        public ReadOnlyVector3Data ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyVector3Data;
        }
        #endregion

        #region Hashing
        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // Base state and then Value are fed into the same stream, so swapping these calls
            // changes the bytes the stream receives.
            ValueController.Hash(Value, hashStream);
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return Value.ToString();
        }
        #endregion // ToString
        #endregion // Methods

        #region Convenience Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="Vector3Data"/> class.
        /// </summary>
        public Vector3Data(float x, float y, float z)
        {
            // This uses the setter, so the vector is announced if RaisingPropertyChangedEvent is
            // already true and it differs from the field's current value.
            Value = new Vector3(x, y, z);
        }
        #endregion // Convenience Constructors
    }
} // LORVIVIO.TechArt.Data.Generic
