/*
 * Holds an editable list of three-dimensional vectors as a list data object, and a static
 * controller shared by all instances does its default, copies, read-only view, locking, hashing
 * and XML. The Value setter is the one place the list is replaced: it throws when locked, rebuilds
 * the proxy and raises a change event. The parameterless and copy constructors start from Reset,
 * while the list and count constructors set Value directly. A default list is left out of
 * serialization and kept when absent on deserialization, and ToReadOnly locks this instance inside
 * a ReadOnlyVector3ListData.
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
    [Author("Jordan Blake")]
    [DataName("Vector3 List", "A list of three dimensional vectors.")]
    [DataIconProvider(typeof(DataIconTextureAttribute), IconConstants.DataIconFolder, "Vector3List.png")]
    public class Vector3ListData :
        ListData,
        IVector3ListData, IDeepCopyable<Vector3ListData>
    {
        #region Fields
        /// <summary>
        /// Static, so one controller, wrapping a DataControllerVector3 for the elements, serves
        /// every instance.
        /// </summary>
        private static readonly DataControllerList<Vector3, Vector3> ValueController = new DataControllerList<Vector3, Vector3>(new DataControllerVector3());

        private LockableList<Vector3> _value;
        /// <summary>
        /// Read-only view returned through IVector3ListData.Value; the setter rebuilds it on each
        /// replacement.
        /// </summary>
        private IReadOnlyList<Vector3> _valueReadOnlyProxy;
        #endregion

        #region Constructors
        public Vector3ListData()
        {
            // Gives a new object its default list and matching proxy.
            Reset();
        }

        public Vector3ListData(Vector3ListData other)
            : this()
        {
            // Reset has already run through this(), so the deep copy then swaps in a new list
            // built from other.
            DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Stores the caller's list through the setter without copying it and without calling
        /// Reset, so later edits to that list show through this object.
        /// </summary>
        public Vector3ListData(LockableList<Vector3> data)
        {
            Value = data;
        }

        /// <summary>
        /// new Vector3[count] is filled with default(Vector3), so Populate is called only when
        /// value differs from that default; a negative count throws OverflowException.
        /// </summary>
        public Vector3ListData(int count, Vector3 value = default(Vector3))
        {
            Value = new LockableList<Vector3>(new Vector3[count]);
            if (value != default(Vector3))
            {
                Value.Populate(value);
            }
        }
        #endregion

        #region Properties
        public LockableList<Vector3> Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Swapping the list on a locked object throws ObjectLockedException before any
                // state changes.
                if (IsLocked == true)
                {
                    throw new ObjectLockedException();
                }
                // A list that != does not count as new leaves the proxy in place and raises no
                // event.
                if (_value != value)
                {
                    _value = value;
                    // Has to come after _value is set, because AsReadOnly is passed the Value
                    // getter; built earlier, the proxy would wrap the previous list.
                    _valueReadOnlyProxy = ValueController.AsReadOnly(Value);
                    if (RaisingPropertyChangedEvent == true)
                    {
                        RaisePropertyChanged("Value");
                    }
                }
            }
        }
        /// <summary>
        /// The interface exposes only the read-only proxy, while the class property gives the
        /// editable LockableList.
        /// </summary>
        IReadOnlyList<Vector3> IVector3ListData.Value => _valueReadOnlyProxy;

        /// <summary>
        /// Vector count of the list currently held in Value.
        /// </summary>
        public override int Count => Value.Count;
        #endregion

        #region Methods
        public override void Reset()
        {
            // Base state first, then the controller's default list through the setter, which
            // throws if the object is locked.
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

            // A null or differently typed source fails the cast, so Value is left as it was after
            // the base copy.
            Vector3ListData otherTyped = other as Vector3ListData;
            if (otherTyped != null)
            {
                // Both objects end up holding one LockableList, so vector edits through either are
                // visible in both.
                Value = otherTyped.Value;
            }
        }

        public void ShallowCopyFrom(Vector3ListData other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            // The new instance is reset by its constructor before it receives this list.
            Vector3ListData other = new Vector3ListData();
            other.ShallowCopyFrom(this);
            return other;
        }

        public Vector3ListData ShallowCopy()
        {
            return ShallowCopyInternal() as Vector3ListData;
        }

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);

            Vector3ListData otherTyped = other as Vector3ListData;
            if (otherTyped != null)
            {
                // The controller's DeepCopy gives this object its own list, so later changes on
                // either side stay apart.
                Value = ValueController.DeepCopy(otherTyped.Value);
            }
        }

        public void DeepCopyFrom(Vector3ListData other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            Vector3ListData other = new Vector3ListData();
            other.DeepCopyFrom(this);
            return other;
        }

        public Vector3ListData DeepCopy()
        {
            return DeepCopyInternal() as Vector3ListData;
        }

        public override bool InDefaultState()
        {
            // The && skips the list check whenever the base state is not default.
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
            // Without a Value child the current list stays, which fits MetaSerialize leaving out a
            // default list.
            if (valueElement != null)
            {
                Value = ValueController.MetaDeserialize(valueElement);
            }
        }

        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
            // Element name and type attribute get the same underscored class name, which Create
            // copies back from the root name.
            element.Name = "LORVIVIO__TechArt__Data__Generic__Vector3ListData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__Vector3ListData");

            // The list is serialized only when it is not the default or serializeDefaultValues is
            // true, one indentation level deeper.
            if (ValueInDefaultState() == false || serializeDefaultValues == true)
            {
                XElement serializedValue = ValueController.MetaSerialize(Value, serializeDefaultValues, indentation + 1);
                if (serializedValue != null)
                {
                    // Renamed to Value so MetaDeserialize finds it; a null from the controller is
                    // skipped.
                    serializedValue.Name = "Value";
                    element.Add(serializedValue);
                }
            }

            return element;
        }

        public override void Lock()
        {
            base.Lock();
            // The list itself is passed to the controller's Lock after the base lock, so locking
            // reaches the collection too.
            ValueController.Lock(Value);
        }

        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // This instance, not a copy, goes into the wrapper, whose constructor locks it.
            return new ReadOnlyVector3ListData(this);
        }

        public ReadOnlyVector3ListData ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyVector3ListData;
        }

        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // Base state is written to the stream before the vectors; the order is part of the
            // resulting hash.
            ValueController.Hash(Value, hashStream);
        }

        public static Vector3ListData Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<Vector3ListData, Vector3ListData> controller = new DataControllerObject<Vector3ListData, Vector3ListData>();
            XDocument document = XDocument.Load(filePath);
            // Sets the root's type attribute to its element name, replacing any existing one, so
            // the controller reads the name MetaSerialize writes.
            document.Root.SetAttributeValue("type", document.Root.Name);
            return controller.MetaDeserialize(document.Root);
        }
        #endregion
    }
}
