using System;
using System.Xml.Linq;
using LORVIVIO.TechArt;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;
using System.Linq;

namespace LORVIVIO.TechArt.Launcher.Autodesk
{
    public class AutodeskConfigurationBuildMajor :
        ConfigurationBuildMajor,
        IAutodeskConfigurationBuildMajor,
        IDeepCopyable<AutodeskConfigurationBuildMajor>,
        IShallowCopyable<AutodeskConfigurationBuildMajor>
    {
        #region Variables
        /// <summary>
        /// Shared static controller with a null default, so a product key left unset counts as
        /// default and is not serialised.
        /// </summary>
        private static readonly DataControllerString AdlmProductKeyController = new DataControllerString(null);
        #endregion

        #region IAutodeskConfigurationBuildMajor Properties

        /// <summary>
        /// Gets or sets the value for the <see cref="AdlmProductKey" /> property.
        /// </summary>
        public String AdlmProductKey
        {
            get { return this._adlmProductKey; }
            set
            {
                // Once locked, every path that assigns the key throws: Reset, the copies and
                // deserialisation.
                if (this.IsLocked)
                {
                    throw (new ObjectLockedException());
                }

                // Assigning an equal string raises no PropertyChanged event.
                if (this._adlmProductKey != value)
                {
                    this._adlmProductKey = value;
                    if (this.RaisingPropertyChangedEvent)
                    {
                        RaisePropertyChanged("AdlmProductKey");
                    }
                }
            }
        }
        String IAutodeskConfigurationBuildMajor.AdlmProductKey
        {
            get { return (this._adlmProductKey); }
        }
        private string _adlmProductKey;
        #endregion // IAutodeskConfigurationBuildMajor Properties

        #region IAutodeskConfigurationBuildMajor - Reset Methods

        public override void Reset()
        {
            base.Reset();
            AdlmProductKeyReset();
        }

        /// <summary>
        /// Resets the <see cref="AdlmProductKey" /> property to it's controllers default value.
        /// </summary>
        public void AdlmProductKeyReset()
        {
            this.AdlmProductKey = AdlmProductKeyController.GetDefaultValue();
        }
        #endregion // IAutodeskConfigurationBuildMajor - Reset Methods

        #region IAutodeskConfigurationBuildMajor - Shallow/Deep Copy Methods

        /// <summary>
        /// Implements Shallow Copy method that is used to perform all shallow copies of this object
        /// </summary>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            // When other is not an AutodeskConfigurationBuildMajor, only the base state is copied
            // and the key is left unchanged.
            base.ShallowCopyFromInternal(other);
            AutodeskConfigurationBuildMajor other_ = (other as AutodeskConfigurationBuildMajor);
            if (other_ != null)
            {
                this.AdlmProductKey = other_.AdlmProductKey;
            }
        }

        /// <summary>
        /// Copies the passed in object's State to this's
        /// </summary>
        public void ShallowCopyFrom(AutodeskConfigurationBuildMajor other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            AutodeskConfigurationBuildMajor autodeskConfigurationBuildMajor = new AutodeskConfigurationBuildMajor();
            autodeskConfigurationBuildMajor.ShallowCopyFrom(this);
            return autodeskConfigurationBuildMajor;
        }

        /// <summary>
        /// Obtains a copy of this object with all sub-objects replaced by shallow copies
        /// </summary>
        public new AutodeskConfigurationBuildMajor ShallowCopy()
        {
            return (this.ShallowCopyInternal() as AutodeskConfigurationBuildMajor);
        }

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            AutodeskConfigurationBuildMajor other_ = (other as AutodeskConfigurationBuildMajor);
            if (other_ != null)
            {
                // The key is copied through the controller rather than assigned directly, which is
                // what separates this from the shallow copy.
                this.AdlmProductKey = AdlmProductKeyController.DeepCopy(other_.AdlmProductKey);
            }
        }

        public void DeepCopyFrom(AutodeskConfigurationBuildMajor other)
        {
            this.DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            AutodeskConfigurationBuildMajor autodeskConfigurationBuildMajor = new AutodeskConfigurationBuildMajor();
            autodeskConfigurationBuildMajor.DeepCopyFrom(this);
            return autodeskConfigurationBuildMajor;
        }

        /// <summary>
        /// Obtains a copy of this object with all sub-objects replaced by deep copies
        /// </summary>
        public new AutodeskConfigurationBuildMajor DeepCopy()
        {
            return (this.DeepCopyInternal() as AutodeskConfigurationBuildMajor);
        }
        #endregion // IAutodeskConfigurationBuildMajor - Shallow/Deep Copy Methods

        #region IAutodeskConfigurationBuildMajor - Default State Methods

        /// <summary>
        /// Determines whether all properties on this object are currently set to their default values
        /// </summary>
        public override Boolean InDefaultState()
        {
            return (base.InDefaultState() &&
                this.AdlmProductKeyInDefaultState());
        }

        /// <summary>
        /// Determines whether the <see cref="AdlmProductKey" /> property is currently set to its controllers default value.
        /// </summary>
        public Boolean AdlmProductKeyInDefaultState()
        {
            return (AdlmProductKeyController.InDefaultState(this.AdlmProductKey));
        }
        #endregion // IAutodeskConfigurationBuildMajor - Default State Methods

        #region IAutodeskConfigurationBuildMajor - Meta-Data Serialisation Methods

        /// <summary>
        /// Sets the state of the object to that defined in the provided xml fragment
        /// </summary>
        public override void MetaDeserialize(XElement unparsed)
        {
            // A missing AdlmProductKey element leaves the current key in place rather than
            // clearing it.
            base.MetaDeserialize(unparsed);

            XElement unparsedAdlmProductKey = unparsed.Element("AdlmProductKey");
            if (unparsedAdlmProductKey != null)
            {
                this.AdlmProductKey = AdlmProductKeyController.MetaDeserialize(unparsedAdlmProductKey);
            }
        }

        /// <summary>
        /// Serialises the state of the object to a xml fragment
        /// </summary>
        public override XElement MetaSerialize(Boolean serializeDefaultValues=false, UInt32 indentation=0)
        {
            XElement serialized = base.MetaSerialize(serializeDefaultValues, indentation);
            // Create relies on this root name as the type token. Renaming it stops saved files
            // from loading back.
            serialized.Name = "LORVIVIO__TechArt__Launcher__Autodesk__AutodeskConfigurationBuildMajor";
            serialized.SetAttributeValue("type", "LORVIVIO__TechArt__Launcher__Autodesk__AutodeskConfigurationBuildMajor");
            // A null key is written only when serializeDefaultValues is true, and only if the
            // controller returns an element.
            if (!this.AdlmProductKeyInDefaultState() || serializeDefaultValues)
            {
                XElement serializedAdlmProductKey = AdlmProductKeyController.MetaSerialize(this.AdlmProductKey, serializeDefaultValues, (indentation + 1));
                if (serializedAdlmProductKey != null)
                {
                    serializedAdlmProductKey.Name = "AdlmProductKey";
                    serialized.Add(serializedAdlmProductKey);
                }
            }
            return (serialized);
        }
        #endregion // IAutodeskConfigurationBuildMajor - Meta-Data Serialisation Methods

        #region IAutodeskConfigurationBuildMajor - Lock Methods

        public override void Lock()
        {
            base.Lock();
            // The object is locked first, then the key is locked through its controller.
            AdlmProductKeyController.Lock(this.AdlmProductKey);
        }
        #endregion // IAutodeskConfigurationBuildMajor - Lock Methods

        #region DataObject overrides

        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Constructing the view locks this instance.
            return new ReadOnlyAutodeskConfigurationBuildMajor(this);
        }

        /// <summary>
        /// Provides a type-checked read-only version of the ToReadOnly method to the caller so it doesn't have to perform the null checking herself
        /// </summary>
        public new ReadOnlyAutodeskConfigurationBuildMajor ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlyAutodeskConfigurationBuildMajor);
        }
        #endregion // DataObject overrides

        #region IHashable128Bit Implementation Methods

        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // The key is hashed after the base state. Reordering changes the hashes already
            // produced.
            AdlmProductKeyController.Hash(this.AdlmProductKey, hashStream);
        }
        #endregion // IHashable128Bit Implementation Methods

        #region Static Create methods
        /// <summary>
        /// Create a AutodeskConfigurationBuildMajor object from a config file.
        /// </summary>
        /// <param name="filePath">File Path</param>
        public static AutodeskConfigurationBuildMajor Create(String filePath, FileFormat fileFormat)
        {
            // fileFormat is not read. The file is always parsed as XML, and the root element name
            // is used as the type.
            DataControllerObject<AutodeskConfigurationBuildMajor, AutodeskConfigurationBuildMajor> dataController = new DataControllerObject<AutodeskConfigurationBuildMajor, AutodeskConfigurationBuildMajor>();
            XDocument xmlDocument = XDocument.Load(filePath);
            xmlDocument.Root.SetAttributeValue("type", xmlDocument.Root.Name);
            return (dataController.MetaDeserialize(xmlDocument.Root) as AutodeskConfigurationBuildMajor);
        }
        #endregion // Static Create methods

        #region Constructors
        public AutodeskConfigurationBuildMajor()
            : base()
        {
            // Every new instance starts with a null product key.
            Reset();
        }
        public AutodeskConfigurationBuildMajor(AutodeskConfigurationBuildMajor other)
            : this()
        {
            this.DeepCopyFromInternal(other);
        }
        #endregion
    }

} // LORVIVIO.TechArt.Launcher.Autodesk namespace
