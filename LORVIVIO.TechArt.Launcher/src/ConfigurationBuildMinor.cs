using System;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Launcher
{
    #region Editable Class
    /// <summary>
    /// Editable class for ConfigurationBuildMinor.
    /// </summary>
    public class ConfigurationBuildMinor :
        DataObject,
        IConfigurationBuildMinor,
        IHashable128Bit,
        IDeepCopyable<ConfigurationBuildMinor>,
        IShallowCopyable<ConfigurationBuildMinor>
    {
        #region Constructors
        /// <summary>
        /// Initialise an instance of the class.
        /// </summary>
        public ConfigurationBuildMinor()
        {
            // Reset sets both strings to the controller defaults through the setters. The event
            // only fires if RaisingPropertyChangedEvent is already set.
            Reset();
        }

        /// <summary>
        /// Initialise an instance of the class given another instance.
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        public ConfigurationBuildMinor(ConfigurationBuildMinor other)
            : this()
        {
            // Deep copy replaces the values that Reset set up. If other is null, the new object
            // keeps its defaults.
            DeepCopyFromInternal(other);
        }
        #endregion // Constructors

        #region Member Data
        /// <summary>
        /// One static controller is shared by all instances. Its constructor argument is the
        /// default that Reset and the default-state checks use.
        /// </summary>
        private static readonly DataControllerString IdController = new DataControllerString(null);
        private String _id;
        private static readonly DataControllerString FriendlyNameController = new DataControllerString(null);
        private String _friendlyName;
        #endregion // Member Data

        #region Property Accessors
        public String Id
        {
            get
            {
                return (_id);
            }
            set
            {
                // Throws even when the new value equals the current one, because the lock check
                // comes first.
                if (this.IsLocked)
                    throw (new ObjectLockedException());

                // String comparison here is by value, so setting an equal string raises no
                // PropertyChanged event.
                if (_id != value)
                {
                    _id = value;
                    if (this.RaisingPropertyChangedEvent)
                        RaisePropertyChanged("Id");
                }
            }
        }

        String IConfigurationBuildMinor.Id
        {
            get
            {
                return _id;
            }
        }

        public String FriendlyName
        {
            get
            {
                return (_friendlyName);
            }
            set
            {
                // As with Id, any assignment to a locked instance throws.
                if (this.IsLocked)
                    throw (new ObjectLockedException());

                if (_friendlyName != value)
                {
                    _friendlyName = value;
                    if (this.RaisingPropertyChangedEvent)
                        RaisePropertyChanged("FriendlyName");
                }
            }
        }

        String IConfigurationBuildMinor.FriendlyName
        {
            get
            {
                return _friendlyName;
            }
        }
        #endregion // Property Accessors

        #region Control Methods
        /// <summary>
        /// Reset the objects property values to the defaults.
        /// </summary>
        public virtual void Reset()
        {
            IdReset();
            FriendlyNameReset();
        }

        /// <summary>
        /// Reset the 'Id' to the default value.
        /// </summary>
        public void IdReset()
        {
            Id = IdController.GetDefaultValue();
        }

        /// <summary>
        /// Reset the 'FriendlyName' to the default value.
        /// </summary>
        public void FriendlyNameReset()
        {
            FriendlyName = FriendlyNameController.GetDefaultValue();
        }
        #endregion // Control Methods

        #region Shallow Copy
        /// <summary>
        /// Create a new object that is a shallow-copy from another instance (internal implementation).
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            ConfigurationBuildMinor otherConfigurationBuildMinor = (other as ConfigurationBuildMinor);
            if (otherConfigurationBuildMinor != null)
            {
                // Strings are immutable, so this shallow copy behaves the same as the deep copy.
                this.Id = otherConfigurationBuildMinor.Id;
                this.FriendlyName = otherConfigurationBuildMinor.FriendlyName;
            }
        }

        /// <summary>
        /// Create a new object that is a shallow-copy from another instance.
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        public void ShallowCopyFrom(ConfigurationBuildMinor other)
        {
            ShallowCopyFromInternal(other);
        }

        /// <summary>
        /// Create a new object that is a shallow-copy this instance (internal implementation).
        /// </summary>
        protected override DataObject ShallowCopyInternal()
        {
            ConfigurationBuildMinor shallowCopy = new ConfigurationBuildMinor();
            shallowCopy.ShallowCopyFrom(this);
            return (shallowCopy);
        }

        /// <summary>
        /// Create a new object that is a shallow-copy this instance.
        /// </summary>
        public new ConfigurationBuildMinor ShallowCopy()
        {
            return (this.ShallowCopyInternal() as ConfigurationBuildMinor);
        }
        #endregion // Shallow Copy

        #region Deep Copy
        /// <summary>
        /// Create a new object that is a deep-copy another instance (internal implementation).
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            // The base state is copied before the fields. A null or mismatched other leaves this
            // instance unchanged.
            base.DeepCopyFromInternal(other);
            ConfigurationBuildMinor otherConfigurationBuildMinor = (other as ConfigurationBuildMinor);
            if (otherConfigurationBuildMinor != null)
            {
                this.Id = IdController.DeepCopy(otherConfigurationBuildMinor.Id);
                this.FriendlyName = FriendlyNameController.DeepCopy(otherConfigurationBuildMinor.FriendlyName);
            }
        }

        /// <summary>
        /// Create a new object that is a deep-copy from another instance.
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        public void DeepCopyFrom(ConfigurationBuildMinor other)
        {
            DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Create a new object that is a deep-copy this instance (internal implementation).
        /// </summary>
        protected override DataObject DeepCopyInternal()
        {
            ConfigurationBuildMinor deepCopy = new ConfigurationBuildMinor();
            deepCopy.DeepCopyFrom(this);
            return (deepCopy);
        }

        /// <summary>
        /// Create a new object that is a deep-copy this instance.
        /// </summary>
        public new ConfigurationBuildMinor DeepCopy()
        {
            return (this.DeepCopyInternal() as ConfigurationBuildMinor);
        }
        #endregion // Deep Copy

        #region Default State
        /// <summary>
        /// Determine whether all properties are in default state.
        /// </summary>
        public override Boolean InDefaultState()
        {
            // True only when the base state and both strings equal their controller defaults.
            return (base.InDefaultState() &&
                    IdInDefaultState() &&
                    FriendlyNameInDefaultState());
        }
        
        /// <summary>
        /// Determine whether the 'Id' property holds its default value.
        /// </summary>
        public Boolean IdInDefaultState()
        {
            return (IdController.InDefaultState(this.Id));
        }

        /// <summary>
        /// Determine whether the 'FriendlyName' property holds its default value.
        /// </summary>
        public Boolean FriendlyNameInDefaultState()
        {
            return (FriendlyNameController.InDefaultState(this.FriendlyName));
        }
        #endregion // Default State

        #region Serialisation
        /// <summary>
        /// Deserialise meta-data to retrieve actual data.
        /// </summary>
        /// <param name="unparsed">Unparsed meta-data (XML).</param>
        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);
            // If the element is missing, the property keeps its current value, normally the
            // default from construction.
            XElement id = unparsed.Element("Id");
            if (id != null)
                this.Id = IdController.MetaDeserialize(id);
            XElement friendlyName = unparsed.Element("FriendlyName");
            if (friendlyName != null)
                this.FriendlyName = FriendlyNameController.MetaDeserialize(friendlyName);
        }

        /// <summary>
        /// Serialise this instance into meta-data form (XML).
        /// </summary>
        /// <param name="serializeDefaultValues">Whether to serialize values that contains the
        /// default value as defined in its associated controller.</param>
        /// <returns>Meta-data form (XML).</returns>
        public override XElement MetaSerialize(Boolean serializeDefaultValues = false, UInt32 indentation = 0)
        {
            XElement root = base.MetaSerialize(serializeDefaultValues, indentation);
            // The qualified root name must stay in step with Create, which treats the root name as
            // the type.
            root.Name = "LORVIVIO__TechArt__Launcher__ConfigurationBuildMinor";
            root.SetAttributeValue("type", "LORVIVIO__TechArt__Launcher__ConfigurationBuildMinor");
            // Default-valued properties are written only when serializeDefaultValues is true.
            if (!IdInDefaultState() || serializeDefaultValues)
            {
                XElement id = IdController.MetaSerialize(this.Id, serializeDefaultValues, (indentation + 1));
                // The null check guards only the rename. The Add is unconditional, and a null
                // argument is ignored.
                if (null != id) id.Name = "Id"; root.Add(id);
            }
            if (!FriendlyNameInDefaultState() || serializeDefaultValues)
            {
                XElement friendlyName = FriendlyNameController.MetaSerialize(this.FriendlyName, serializeDefaultValues, (indentation + 1));
                if (null != friendlyName) friendlyName.Name = "FriendlyName"; root.Add(friendlyName);
            }
            return (root);
        }
        #endregion // Serialisation

        #region Lock
        /// <summary>
        /// Lock the instance so no properties can be modified.
        /// </summary>
        public override void Lock()
        {
            // Both controllers are called after the base lock. Strings are immutable, so there is
            // nothing further to freeze in them.
            base.Lock();
            IdController.Lock(this.Id);
            FriendlyNameController.Lock(this.FriendlyName);
        }
        #endregion // Lock

        #region Read-Only
        /// <summary>
        /// Create a read-only instance of this object based on its state (internal implementation).
        /// </summary>
        /// <returns>Read-only instance.</returns>
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // The constructor locks this instance, so after ToReadOnly this object can no longer
            // be edited.
            return (new ReadOnlyConfigurationBuildMinor(this));
        }

        /// <summary>
        /// Create a read-only instance of this object based on its state.
        /// </summary>
        /// <returns>Read-only instance.</returns>
        public new ReadOnlyConfigurationBuildMinor ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlyConfigurationBuildMinor);
        }
        #endregion // Read-Only

        #region Hash
        /// <summary>
        /// Compute this objects hash code for a deep-hash of its data. (internal implementation).
        /// </summary>
        /// <param name="hashStream">HashStream to compute hash from.</param>
        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // Id is hashed before FriendlyName. Swapping the order gives different hashes for
            // identical data.
            IdController.Hash(this.Id, hashStream);
            FriendlyNameController.Hash(this.FriendlyName, hashStream);
        }
        #endregion // Hash

        #region Static Controller Methods
        /// <summary>
        /// Create an instance of this object from serialised data (within a file).
        /// </summary>
        /// <param name="filePath">Filepath to create from.</param>
        /// <param name="fileFormat">Format of serialised data.</param>
        /// <returns>Instance.</returns>
        public new static ConfigurationBuildMinor Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<ConfigurationBuildMinor, ConfigurationBuildMinor> dataController = 
                new DataControllerObject<ConfigurationBuildMinor, ConfigurationBuildMinor>();
            XDocument doc = XDocument.Load(filePath);
            // The root name is copied into the type attribute so the controller can resolve the
            // type. The fileFormat argument is not used.
            doc.Root.SetAttributeValue("type", doc.Root.Name);
            return (dataController.MetaDeserialize(doc.Root));
        }
        #endregion // Static Controller Methods
    } // ConfigurationBuildMinor
    #endregion // Editable Class
} // LORVIVIO.TechArt.Launcher namespace
