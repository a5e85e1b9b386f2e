/*
 * Keeps a System.DateTime as an editable data object with a locked read-only counterpart.
 * DateTimeData's setter throws while locked and stores and announces only values that compare
 * unequal. A static controller defaulting to DateTime.MinValue handles resets, deep copies, XML,
 * locking and hashing. ReadOnlyDateTimeData locks the DateTimeData it wraps and reads through
 * IDateTimeData, and ToEditable returns a separate deep copy. ToString shows the value in local
 * time and the current culture.
 */
using System;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
#region Read Only Class

    public class ReadOnlyDateTimeData : ReadOnlyData, IDateTimeData
    {

        #region Constructor

        public ReadOnlyDateTimeData(DateTimeData dateTimeData)
            : base(dateTimeData)
        {
            // Locks the caller's own DateTimeData, so the original can no longer be set after
            // wrapping.
            dateTimeData.Lock();
            this.DateTimeData = dateTimeData;
        }

        #endregion // Constructor

        private DateTimeData DateTimeData { get; }

        #region Value Getter

        public System.DateTime Value
        {
            get
            {
                // Uses the explicit IDateTimeData getter, which returns the field with no lock
                // check.
                return ((IDateTimeData)DateTimeData).Value;
            }
        }

        #endregion // Value Getter

        #region ToEditable Method

        public DateTimeData ToEditable()
        {
            // Returns a new DateTimeData made by DeepCopy; editing it leaves the locked instance
            // untouched.
            return this.DateTimeData.DeepCopy();
        }

        #endregion // ToEditable Method
    }

#endregion // Read Only Class

#region Class

    public class DateTimeData : Data, IDateTimeData, IDeepCopyable<DateTimeData>, IShallowCopyable<DateTimeData>
    {

        #region Value Property

        private System.DateTime _value;
        public System.DateTime Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Tested before equality, so even assigning the unchanged value to a locked object
                // throws.
                if (IsLocked)
                {
                    throw new LORVIVIO.TechArt.Exceptions.ObjectLockedException();
                }

                // DateTime's != compares ticks only, so a value that differs just in Kind, such as
                // Utc against Local with the same ticks, counts as unchanged and is neither stored
                // nor announced.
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
        System.DateTime IDateTimeData.Value
        {
            get
            {
                return _value;
            }
        }

        #endregion // Value Property

        #region Static Data

        /// <summary>
        /// DateTime.MinValue is also what an unset DateTime holds; values equal to it count as
        /// default and are left out of XML unless defaults are requested.
        /// </summary>
        private static readonly DataControllerDateTime ValueController = new DataControllerDateTime(defaultValue: System.DateTime.MinValue);

        #endregion // Static Data

        #region DataController Methods

        public override void Reset()
        {
            base.Reset();
            ValueReset();
        }

        public void ValueReset()
        {
            // Goes through the setter, so Reset on a locked instance throws.
            Value = ValueController.GetDefaultValue();
        }

        #endregion // DataController Methods

        #region Copying Methods

        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            // When other is not a DateTimeData, only the base part is copied and Value keeps its
            // content.
            DateTimeData otherData = other as DateTimeData;
            if (otherData != null)
            {
                this.Value = otherData.Value;
            }
        }
        public void ShallowCopyFrom(DateTimeData other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            DateTimeData clone = new DateTimeData();
            clone.ShallowCopyFrom(this);
            return clone;
        }
        public DateTimeData ShallowCopy()
        {
            return ShallowCopyInternal() as DateTimeData;
        }

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            DateTimeData otherData = other as DateTimeData;
            if (otherData != null)
            {
                this.Value = ValueController.DeepCopy(otherData.Value);
            }
        }
        public void DeepCopyFrom(DateTimeData other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            DateTimeData clone = new DateTimeData();
            clone.DeepCopyFrom(this);
            return clone;
        }
        public DateTimeData DeepCopy()
        {
            return DeepCopyInternal() as DateTimeData;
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
            // A missing Value child leaves the value as it is, which for a freshly reset object is
            // DateTime.MinValue.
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
            element.Name = "LORVIVIO__TechArt__Data__Generic__DateTimeData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__DateTimeData");
            // Written only when not the default or when defaults were requested, with indentation
            // + 1 for the nested element.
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
            // Constructing the wrapper locks this instance.
            return new ReadOnlyDateTimeData(this);
        }
        public ReadOnlyDateTimeData ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyDateTimeData;
        }

        #endregion // ReadOnly Creation Methods

        #region Hash Methods

        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // Base state is hashed before the value; keeping that order keeps the hash of the same
            // data unchanged.
            ValueController.Hash(Value, hashStream);
        }

        #endregion // Hash Methods

        #region Static Create Methods

        public static DateTimeData Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<DateTimeData, DateTimeData> controller =
                new DataControllerObject<DateTimeData, DateTimeData>();

            System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Load(filePath);
            // Copies the root's element name into its type attribute, overwriting any existing
            // one, before handing the root to the generic controller.
            document.Root.SetAttributeValue("type", document.Root.Name);
            return controller.MetaDeserialize(document.Root);
        }

        #endregion // Static Create Methods

        #region Constructors

        public DateTimeData()
        {
            this.Reset();
        }

        public DateTimeData(DateTimeData other)
            : this()
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Chains to this(), so Reset runs first and value is then stored through the setter.
        /// </summary>
        public DateTimeData(DateTime value)
            : this()
        {
            this.Value = value;
        }

        #endregion // Constructors

        #region ToString Method

        public override string ToString()
        {
            // ToLocalTime converts Utc and Unspecified values as if they were UTC and leaves Local
            // ones unchanged; the result is then formatted in the current culture, so the same
            // Value prints differently under other time zones or cultures.
            return Value.ToLocalTime().ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        #endregion // ToString Method
    }

#endregion // Class

} // LORVIVIO.TechArt.Data.Generic namespace
