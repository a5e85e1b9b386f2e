/*
 * Holds an editable list of two-dimensional vectors as a list data object. A static controller
 * shared by all instances supplies the default, copies, the read-only view, locking, hashing and
 * XML handling. Each replacement of the list goes through the Value setter, which throws when
 * locked, rebuilds the proxy and raises a change event. Construction runs Reset first,
 * serialization omits a default list that deserialization then keeps, and ToReadOnly locks this
 * instance inside a ReadOnlyVector2ListData.
 */
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.Math;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Miscellaneous.Attributes;
using LORVIVIO.TechArt.Miscellaneous.Constants;

namespace LORVIVIO.TechArt.Data.Generic
{
    [Author("Sam Porter")]
    [Author("Chris Holden")]
    [DataName("Vector2 List", "A list of two dimensional vectors.")]
    [DataIconProvider(typeof(DataIconTextureAttribute), IconConstants.DataIconFolder, "Vector2List.png")]
    public class Vector2ListData :
        ListData,
        IVector2ListData, IDeepCopyable<Vector2ListData>
    {
        #region Fields
        /// <summary>
        /// One controller for every instance, wrapping a DataControllerVector2 for the elements.
        /// </summary>
        private static readonly DataControllerList<Vector2, Vector2> ValueController = new DataControllerList<Vector2, Vector2>(new DataControllerVector2());

        private LockableList<Vector2> _value;
        /// <summary>
        /// Read-only view that IVector2ListData.Value returns; the setter replaces it together with
        /// the list.
        /// </summary>
        private IReadOnlyList<Vector2> _valueReadOnlyProxy;
        #endregion

        #region Constructors
        public Vector2ListData()
        {
            // Puts the default list and its proxy in place before first use.
            Reset();
        }

        public Vector2ListData(Vector2ListData other)
            : this()
        {
            // The chained constructor has already reset this object, and the deep copy then
            // replaces its list with a new one built from other.
            DeepCopyFromInternal(other);
        }
        #endregion

        #region Properties
        public LockableList<Vector2> Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (IsLocked == true)
                {
                    // A locked object throws ObjectLockedException here, leaving field, proxy and
                    // listeners untouched.
                    throw new ObjectLockedException();
                }
                // Assigning a list that != treats as the same skips the proxy rebuild and the
                // event.
                if (_value != value)
                {
                    _value = value;
                    // Built after _value changes, since AsReadOnly receives the Value getter;
                    // built earlier, it would wrap the previous list.
                    _valueReadOnlyProxy = ValueController.AsReadOnly(Value);
                    if (RaisingPropertyChangedEvent == true)
                    {
                        RaisePropertyChanged("Value");
                    }
                }
            }
        }
        /// <summary>
        /// Interface callers get the read-only proxy; class callers get the editable LockableList.
        /// </summary>
        IReadOnlyList<Vector2> IVector2ListData.Value => _valueReadOnlyProxy;

        /// <summary>
        /// Number of vectors in the list held by Value.
        /// </summary>
        public override int Count => Value.Count;
        #endregion

        #region Methods
        public override void Reset()
        {
            // Resets the base part, then restores the default list through the setter, which
            // throws on a locked object.
            base.Reset();
            ValueReset();
        }

        public void ValueReset()
        {
            Value = ValueController.GetDefaultValue();
        }

        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);

            // If other is null or another DataObject type, the cast gives null and only the base
            // part is copied.
            Vector2ListData otherTyped = other as Vector2ListData;
            if (otherTyped != null)
            {
                // Shares the same list instance with the source, so vector edits through either
                // object appear in both.
                Value = otherTyped.Value;
            }
        }

        public void ShallowCopyFrom(Vector2ListData other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            // Its constructor runs Reset before ShallowCopyFrom gives it this object's list.
            Vector2ListData other = new Vector2ListData();
            other.ShallowCopyFrom(this);
            return other;
        }

        public Vector2ListData ShallowCopy()
        {
            return ShallowCopyInternal() as Vector2ListData;
        }

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);

            Vector2ListData otherTyped = other as Vector2ListData;
            if (otherTyped != null)
            {
                // A new list from the controller's DeepCopy, so the two objects stop sharing
                // elements.
                Value = ValueController.DeepCopy(otherTyped.Value);
            }
        }

        public void DeepCopyFrom(Vector2ListData other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            Vector2ListData other = new Vector2ListData();
            other.DeepCopyFrom(this);
            return other;
        }

        public Vector2ListData DeepCopy()
        {
            return DeepCopyInternal() as Vector2ListData;
        }

        public override bool InDefaultState()
        {
            // With &&, the list is checked only when the base state is already default.
            return base.InDefaultState() && ValueInDefaultState();
        }

        public bool ValueInDefaultState()
        {
            return ValueController.InDefaultState(Value);
        }

        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);

            XElement valueElement = unparsed.Element("Value");
            // Absent Value keeps the current list, the default for a fresh instance, matching the
            // way MetaSerialize omits defaults.
            if (valueElement != null)
            {
                Value = ValueController.MetaDeserialize(valueElement);
            }
        }

        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
            // Sets both the element name and the type attribute to the underscored class name,
            // which Create expects to be identical.
            element.Name = "LORVIVIO__TechArt__Data__Generic__Vector2ListData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__Vector2ListData");

            // The list is serialized only when non-default or when serializeDefaultValues is true,
            // one indentation level deeper.
            if (ValueInDefaultState() == false || serializeDefaultValues == true)
            {
                XElement serializedValue = ValueController.MetaSerialize(Value, serializeDefaultValues, indentation + 1);
                if (serializedValue != null)
                {
                    // Named Value so MetaDeserialize can find it; a null from the controller adds
                    // nothing.
                    serializedValue.Name = "Value";
                    element.Add(serializedValue);
                }
            }

            return element;
        }

        public override void Lock()
        {
            base.Lock();
            // After the base lock, the controller's Lock is given the list itself, so the lock
            // covers its contents and not just the setter.
            ValueController.Lock(Value);
        }

        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Hands this instance to the wrapper, whose constructor locks it.
            return new ReadOnlyVector2ListData(this);
        }

        public ReadOnlyVector2ListData ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyVector2ListData;
        }

        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // Base state is hashed first, then the vectors; reordering would change the hash.
            ValueController.Hash(Value, hashStream);
        }

        public static Vector2ListData Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<Vector2ListData, Vector2ListData> controller = new DataControllerObject<Vector2ListData, Vector2ListData>();
            XDocument document = XDocument.Load(filePath);
            // Overwrites the root's type attribute with its element name, so the controller reads
            // the name MetaSerialize writes.
            document.Root.SetAttributeValue("type", document.Root.Name);
            return controller.MetaDeserialize(document.Root);
        }
        #endregion
    }
}
