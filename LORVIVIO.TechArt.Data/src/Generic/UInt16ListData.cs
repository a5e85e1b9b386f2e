/*
 * Holds an editable list of 16-bit unsigned integers as a list data object, and one static
 * controller handles its default, copies, read-only view, locking, hashing and XML. Every
 * replacement of the list goes through the Value setter, which throws when locked, rebuilds the
 * read-only proxy and raises a change event. The parameterless and copy constructors start from
 * Reset, while the count constructor builds a list directly. A default Value is left out on
 * serialization and kept on deserialization when absent, and ToReadOnly locks this instance inside
 * a ReadOnlyUInt16ListData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Miscellaneous.Attributes;
using LORVIVIO.TechArt.Miscellaneous.Constants;

namespace LORVIVIO.TechArt.Data.Generic
{
    [Author("Alex Carter")]
    [DataName("UInt16 List", "A list of 16 bit unsigned integers.")]
    [DataIconProvider(typeof(DataIconTextureAttribute), IconConstants.DataIconFolder, "UInt16List.png")]
    public class UInt16ListData :
        ListData,
        IUInt16ListData, IDeepCopyable<UInt16ListData>
    {
        #region Fields
        /// <summary>
        /// Static and shared by all instances; the element controller it wraps is a
        /// DataControllerUInt16 built with (ushort)0.
        /// </summary>
        private static readonly DataControllerList<ushort, ushort> ValueController = new DataControllerList<ushort, ushort>(new DataControllerUInt16((ushort)0));

        private LockableList<ushort> _value;
        /// <summary>
        /// Read-only view handed out by IUInt16ListData.Value, rebuilt by the setter whenever the
        /// list is replaced.
        /// </summary>
        private IReadOnlyList<ushort> _valueReadOnlyProxy;
        #endregion

        #region Constructors
        public UInt16ListData()
        {
            Reset();
        }

        public UInt16ListData(UInt16ListData other)
            : this()
        {
            // The chained this() has already run Reset, so the deep copy then swaps the default
            // list for a new one built from other.
            DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so Reset is not called; new
        /// ushort[count] throws OverflowException for a negative count.
        /// </summary>
        public UInt16ListData(int count, ushort value = 0)
        {
            Value = new LockableList<ushort>(new ushort[count]);
            // new ushort[count] already holds count zeros, so with value 0 the Populate call is
            // skipped; for example, count 3 and value 0 give 0, 0, 0.
            if (value != 0)
            {
                Value.Populate(value);
            }
        }
        #endregion

        #region Properties
        public LockableList<ushort> Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (IsLocked == true)
                {
                    // Any attempt to swap the list on a locked object throws ObjectLockedException
                    // and changes nothing.
                    throw new ObjectLockedException();
                }
                // Reassigning a list that != does not see as different leaves the proxy alone and
                // raises no event.
                if (_value != value)
                {
                    _value = value;
                    // Must follow the field assignment, because AsReadOnly is given the Value
                    // getter; in the other order the proxy would wrap the previous list.
                    _valueReadOnlyProxy = ValueController.AsReadOnly(Value);
                    if (RaisingPropertyChangedEvent == true)
                    {
                        RaisePropertyChanged("Value");
                    }
                }
            }
        }
        /// <summary>
        /// The interface sees only the read-only proxy, while the class property exposes the
        /// editable LockableList.
        /// </summary>
        IReadOnlyList<ushort> IUInt16ListData.Value => _valueReadOnlyProxy;

        /// <summary>
        /// Count of the editable list currently held in Value.
        /// </summary>
        public override int Count => Value.Count;
        #endregion
        
        #region Methods
        public override void Reset()
        {
            base.Reset();
            // Base first, then Value goes back to the controller's default through the setter,
            // which throws on a locked object.
            ValueReset();
        }

        public void ValueReset()
        {
            Value = ValueController.GetDefaultValue();
        }

        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);

            // A null or foreign DataObject gives null from the as cast, leaving Value unchanged
            // after the base copy.
            UInt16ListData otherTyped = other as UInt16ListData;
            if (otherTyped != null)
            {
                // The list is shared, not copied: both objects then point at one LockableList, and
                // element edits through either show in both.
                Value = otherTyped.Value;
            }
        }

        public void ShallowCopyFrom(UInt16ListData other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            // The new object's constructor runs Reset before ShallowCopyFrom hands it this list.
            UInt16ListData other = new UInt16ListData();
            other.ShallowCopyFrom(this);
            return other;
        }

        public UInt16ListData ShallowCopy()
        {
            return ShallowCopyInternal() as UInt16ListData;
        }

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);

            UInt16ListData otherTyped = other as UInt16ListData;
            if (otherTyped != null)
            {
                // The controller's DeepCopy gives this object its own list, so later element edits
                // on either side stay separate.
                Value = ValueController.DeepCopy(otherTyped.Value);
            }
        }

        public void DeepCopyFrom(UInt16ListData other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            UInt16ListData other = new UInt16ListData();
            other.DeepCopyFrom(this);
            return other;
        }

        public UInt16ListData DeepCopy()
        {
            return DeepCopyInternal() as UInt16ListData;
        }

        public override bool InDefaultState()
        {
            // Short-circuits, so the list is compared with the default only when the base part is
            // already default.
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
            // A missing Value child keeps the current list, matching MetaSerialize, which leaves
            // out a default list.
            if (valueElement != null)
            {
                Value = ValueController.MetaDeserialize(valueElement);
            }
        }

        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
            // Element name and type attribute both get the underscored class name, which Create
            // later copies back into the type attribute.
            element.Name = "LORVIVIO__TechArt__Data__Generic__UInt16ListData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__UInt16ListData");

            // Writes the list only if it is not the default or serializeDefaultValues asks for it,
            // indented one level deeper.
            if (ValueInDefaultState() == false || serializeDefaultValues == true)
            {
                XElement serializedValue = ValueController.MetaSerialize(Value, serializeDefaultValues, indentation + 1);
                if (serializedValue != null)
                {
                    // Renamed so MetaDeserialize can find it with Element("Value"); a null child
                    // from the controller is skipped.
                    serializedValue.Name = "Value";
                    element.Add(serializedValue);
                }
            }

            return element;
        }

        public override void Lock()
        {
            base.Lock();
            // After the base lock, the list itself is passed to the controller's Lock, so the lock
            // covers the collection as well as the setter.
            ValueController.Lock(Value);
        }

        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Wraps this instance itself; the wrapper constructor locks it, so this object is
            // affected too.
            return new ReadOnlyUInt16ListData(this);
        }

        public ReadOnlyUInt16ListData ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyUInt16ListData;
        }

        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // The base state is hashed before the list; changing the order would change the
            // resulting hash.
            ValueController.Hash(Value, hashStream);
        }

        public static UInt16ListData Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<UInt16ListData, UInt16ListData> controller = new DataControllerObject<UInt16ListData, UInt16ListData>();
            XDocument document = XDocument.Load(filePath);
            // Gives the root a type attribute equal to its element name, overwriting any present,
            // so the controller reads the name MetaSerialize writes.
            document.Root.SetAttributeValue("type", document.Root.Name);
            return controller.MetaDeserialize(document.Root);
        }

        public override string ToString()
        {
            // Joins the elements with comma and space, so 1, 20, 300 gives "1, 20, 300" and an
            // empty list gives an empty string.
            return string.Join(", ", Value.Select(u => u.ToString()));
        }
        #endregion
    }
}
