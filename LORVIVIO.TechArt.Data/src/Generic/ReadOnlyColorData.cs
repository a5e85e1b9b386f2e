/*
 * Wraps a System.Drawing.Color as an editable data object and as a locked read-only view of it.
 * ColorData's setter refuses writes while locked and stores and announces only real changes. A
 * static controller with default Color.Empty supplies resets, deep copies, XML, locking and
 * hashing. ReadOnlyColorData locks the ColorData handed to it and reads the color through
 * IColorData, and ToEditable gives back a separate deep copy. ToString renders the red, green and
 * blue channels as a hex string.
 */
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{
#region Read Only Class

    public class ReadOnlyColorData : ReadOnlyData, IColorData
    {

        #region Constructor

        public ReadOnlyColorData(ColorData colorData)
            : base(colorData)
        {
            // Locks the caller's ColorData itself, so the original can no longer be set once
            // wrapped.
            colorData.Lock();
            this.ColorData = colorData;
        }

        #endregion // Constructor

        private ColorData ColorData { get; }

        #region Value Getter

        public System.Drawing.Color Value
        {
            get
            {
                // Reads through the explicit IColorData getter, which returns the field with no
                // lock check.
                return ((IColorData)ColorData).Value;
            }
        }

        #endregion // Value Getter

        #region ToEditable Method

        public ColorData ToEditable()
        {
            // A new ColorData filled by DeepCopy, independent of the locked one held here.
            return this.ColorData.DeepCopy();
        }

        #endregion // ToEditable Method
    }

#endregion // Read Only Class

#region Class

    public class ColorData : Data, IColorData, IDeepCopyable<ColorData>, IShallowCopyable<ColorData>
    {

        #region Value Property

        private System.Drawing.Color _value;
        public System.Drawing.Color Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Checked before equality, so assigning the same color to a locked object still
                // throws.
                if (IsLocked)
                {
                    throw new LORVIVIO.TechArt.Exceptions.ObjectLockedException();
                }

                // Color's != also compares whether a color is a named one, so Color.Red and
                // Color.FromArgb(255, 0, 0) count as different and the second one is stored and
                // announced.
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
        System.Drawing.Color IColorData.Value
        {
            get
            {
                return _value;
            }
        }

        #endregion // Value Property

        #region Static Data

        /// <summary>
        /// Default is Color.Empty; InDefaultState and MetaSerialize's choice to leave Value out
        /// both test against it.
        /// </summary>
        private static readonly DataControllerColor ValueController = new DataControllerColor(defaultValue: System.Drawing.Color.Empty);

        #endregion // Static Data

        #region DataController Methods

        public override void Reset()
        {
            base.Reset();
            ValueReset();
        }

        public void ValueReset()
        {
            // Goes through the setter, so resetting a locked instance throws.
            Value = ValueController.GetDefaultValue();
        }

        #endregion // DataController Methods

        #region Copying Methods

        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            // When other is not a ColorData, only the base part is copied and Value stays as it
            // was.
            ColorData otherData = other as ColorData;
            if (otherData != null)
            {
                this.Value = otherData.Value;
            }
        }
        public void ShallowCopyFrom(ColorData other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            ColorData clone = new ColorData();
            clone.ShallowCopyFrom(this);
            return clone;
        }
        public ColorData ShallowCopy()
        {
            return ShallowCopyInternal() as ColorData;
        }

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            ColorData otherData = other as ColorData;
            if (otherData != null)
            {
                this.Value = ValueController.DeepCopy(otherData.Value);
            }
        }
        public void DeepCopyFrom(ColorData other)
        {
            DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            ColorData clone = new ColorData();
            clone.DeepCopyFrom(this);
            return clone;
        }
        public ColorData DeepCopy()
        {
            return DeepCopyInternal() as ColorData;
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
            // A missing Value child leaves the color as it is, which for a freshly reset object is
            // Color.Empty.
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
            element.Name = "LORVIVIO__TechArt__Data__Generic__ColorData";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Data__Generic__ColorData");
            // The color is written only when it is not the default or defaults were asked for,
            // with indentation + 1 for the nested element.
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
            return new ReadOnlyColorData(this);
        }
        public ReadOnlyColorData ToReadOnly()
        {
            return ToReadOnlyInternal() as ReadOnlyColorData;
        }

        #endregion // ReadOnly Creation Methods

        #region Hash Methods

        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // Base state is hashed before the color; changing that order changes the hash of the
            // same data.
            ValueController.Hash(Value, hashStream);
        }

        #endregion // Hash Methods

        #region Static Create Methods

        public static ColorData Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<ColorData, ColorData> controller =
                new DataControllerObject<ColorData, ColorData>();

            System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Load(filePath);
            // Copies the root's element name into its type attribute, overwriting any existing
            // one, before the generic controller reads the root.
            document.Root.SetAttributeValue("type", document.Root.Name);
            return controller.MetaDeserialize(document.Root);
        }

        #endregion // Static Create Methods

        #region Constructors

        public ColorData()
        {
            this.Reset();
        }

        public ColorData(ColorData other)
            : this()
        {
            this.DeepCopyFromInternal(other);
        }

        #endregion // Constructors

        #region ToString Method

        public override string ToString()
        {
            // Only R, G and B are written, each as two upper-case hex digits, and alpha is
            // dropped: FromArgb(128, 255, 0, 16) gives "#FF0010", and Color.Empty gives "#000000".
            return "#" + Value.R.ToString("X2") + Value.G.ToString("X2") + Value.B.ToString("X2");
        }

        #endregion // ToString Method
    }

#endregion // Class

} // LORVIVIO.TechArt.Data.Generic namespace
