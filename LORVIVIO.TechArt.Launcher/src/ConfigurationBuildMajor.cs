using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Launcher
{
    #region Editable Class
    /// <summary>
    /// Editable class for ConfigurationBuildMajor.
    /// </summary>
    public class ConfigurationBuildMajor :
        DataObject,
        IConfigurationBuildMajor,
        IHashable128Bit,
        IDeepCopyable<ConfigurationBuildMajor>,
        IShallowCopyable<ConfigurationBuildMajor>
    {
        #region Constructors
        /// <summary>
        /// Initialise an instance of the class.
        /// </summary>
        public ConfigurationBuildMajor()
        {
            // Reset runs the property setters, so the lists and their read-only proxies are built
            // here. Without it both interface list getters would return null.
            Reset();
        }

        /// <summary>
        /// Initialise an instance of the class given another instance.
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        public ConfigurationBuildMajor(ConfigurationBuildMajor other)
            : this()
        {
            // Runs after the default constructor, so Reset has already created default lists. Deep
            // copying then replaces them through the setters, which also rebuilds the proxies.
            DeepCopyFromInternal(other);
        }
        #endregion // Constructors

        #region Member Data
        /// <summary>
        /// The controller is static and shared by every instance. It supplies the default, null
        /// here judging by the constructor argument, and the copy, hash and serialise rules for Id.
        /// </summary>
        private static readonly DataControllerString IdController = new DataControllerString(null);
        private String _id;
        /// <summary>
        /// The element controller handles each item, so list copy, lock, hash and serialise all
        /// recurse into every minor build.
        /// </summary>
        private static readonly DataControllerList<ConfigurationBuildMinor, IConfigurationBuildMinor> BuildMinorListController = new DataControllerList<ConfigurationBuildMinor, IConfigurationBuildMinor>(new DataControllerObject<ConfigurationBuildMinor, IConfigurationBuildMinor>());
        private LockableList<ConfigurationBuildMinor> _buildMinorList;
        /// <summary>
        /// This cached proxy is only refreshed in the BuildMinorList setter. Replacing the list any
        /// other way would leave the proxy pointing at the old one.
        /// </summary>
        private IReadOnlyList<IConfigurationBuildMinor> _buildMinorListReadOnlyProxy;
        private static readonly DataControllerList<ConfigurationInstalledProductRequirement, IConfigurationInstalledProductRequirement> InstalledProductRequirementListController = new DataControllerList<ConfigurationInstalledProductRequirement, IConfigurationInstalledProductRequirement>(new DataControllerObject<ConfigurationInstalledProductRequirement, IConfigurationInstalledProductRequirement>());
        private LockableList<ConfigurationInstalledProductRequirement> _installedProductRequirementList;
        private IReadOnlyList<IConfigurationInstalledProductRequirement> _installedProductRequirementListReadOnlyProxy;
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
                // The lock check comes before the equality test, so assigning the same value to a
                // locked object still throws.
                if (this.IsLocked)
                    throw (new ObjectLockedException());

                // Equal strings raise no change event, so repeated assignment of the same Id is
                // silent.
                if (_id != value)
                {
                    _id = value;
                    if (this.RaisingPropertyChangedEvent)
                        RaisePropertyChanged("Id");
                }
            }
        }

        String IConfigurationBuildMajor.Id
        {
            get
            {
                return _id;
            }
        }

        public LockableList<ConfigurationBuildMinor> BuildMinorList
        {
            get
            {
                return _buildMinorList;
            }
            set
            {
                if (this.IsLocked)
                    throw (new ObjectLockedException());

                // A reference comparison is used here, so assigning the same list instance again
                // keeps the existing proxy and raises no event. A different list with equal
                // contents still counts as a change.
                if (!Object.ReferenceEquals(_buildMinorList, value))
                {
                    _buildMinorList = value;
                    if (this.RaisingPropertyChangedEvent)
                        RaisePropertyChanged("BuildMinorList");
                    // The proxy is rebuilt after the event fires. A PropertyChanged handler that
                    // reads the interface list during the event still sees the old proxy.
                    _buildMinorListReadOnlyProxy = ((IReadOnlyList<IConfigurationBuildMinor>)BuildMinorListController.AsReadOnly(this.BuildMinorList));
                }
            }
        }

        IReadOnlyList<IConfigurationBuildMinor> IConfigurationBuildMajor.BuildMinorList
        {
            get
            {
                return _buildMinorListReadOnlyProxy;
            }
        }

        public LockableList<ConfigurationInstalledProductRequirement> InstalledProductRequirementList
        {
            get
            {
                return _installedProductRequirementList;
            }
            set
            {
                if (this.IsLocked)
                    throw (new ObjectLockedException());

                // As with BuildMinorList, only a new list reference triggers the event and the
                // proxy rebuild.
                if (!Object.ReferenceEquals(_installedProductRequirementList, value))
                {
                    _installedProductRequirementList = value;
                    if (this.RaisingPropertyChangedEvent)
                        RaisePropertyChanged("InstalledProductRequirementList");
                    // This keeps the interface-facing proxy in step with the newly assigned
                    // requirement list.
                    _installedProductRequirementListReadOnlyProxy = ((IReadOnlyList<IConfigurationInstalledProductRequirement>)InstalledProductRequirementListController.AsReadOnly(this.InstalledProductRequirementList));
                }
            }
        }

        IReadOnlyList<IConfigurationInstalledProductRequirement> IConfigurationBuildMajor.InstalledProductRequirementList
        {
            get
            {
                return _installedProductRequirementListReadOnlyProxy;
            }
        }
        #endregion // Property Accessors

        #region Control Methods
        /// <summary>
        /// Reset the objects property values to the defaults.
        /// </summary>
        public virtual void Reset()
        {
            // All three setters throw on a locked instance, so Reset cannot be used after Lock.
            IdReset();
            BuildMinorListReset();
            InstalledProductRequirementListReset();
        }

        /// <summary>
        /// Reset the 'Id' to the default value.
        /// </summary>
        public void IdReset()
        {
            Id = IdController.GetDefaultValue();
        }

        /// <summary>
        /// Reset the 'BuildMinorList' to the default value.
        /// </summary>
        public void BuildMinorListReset()
        {
            // Going through the setter, rather than the field, is what creates the matching
            // read-only proxy.
            BuildMinorList = BuildMinorListController.GetDefaultValue();
        }

        /// <summary>
        /// Reset the 'InstalledProductRequirementList' to the default value.
        /// </summary>
        public void InstalledProductRequirementListReset()
        {
            InstalledProductRequirementList = InstalledProductRequirementListController.GetDefaultValue();
        }
        #endregion // Control Methods

        #region Shallow Copy
        /// <summary>
        /// Create a new object that is a shallow-copy from another instance (internal implementation).
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            // Base state is copied first, then the fields. Nothing is copied if other is null or a
            // different type, because the cast gives null.
            base.ShallowCopyFromInternal(other);
            ConfigurationBuildMajor otherConfigurationBuildMajor = (other as ConfigurationBuildMajor);
            if (otherConfigurationBuildMajor != null)
            {
                this.Id = otherConfigurationBuildMajor.Id;
                // The shallow copy shares the same list instances. Adding to either object's list
                // changes both, and locking one locks the list for both.
                this.BuildMinorList = otherConfigurationBuildMajor.BuildMinorList;
                this.InstalledProductRequirementList = otherConfigurationBuildMajor.InstalledProductRequirementList;
            }
        }

        /// <summary>
        /// Create a new object that is a shallow-copy from another instance.
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        public void ShallowCopyFrom(ConfigurationBuildMajor other)
        {
            ShallowCopyFromInternal(other);
        }

        /// <summary>
        /// Create a new object that is a shallow-copy this instance (internal implementation).
        /// </summary>
        protected override DataObject ShallowCopyInternal()
        {
            ConfigurationBuildMajor shallowCopy = new ConfigurationBuildMajor();
            shallowCopy.ShallowCopyFrom(this);
            return (shallowCopy);
        }

        /// <summary>
        /// Create a new object that is a shallow-copy this instance.
        /// </summary>
        public new ConfigurationBuildMajor ShallowCopy()
        {
            return (this.ShallowCopyInternal() as ConfigurationBuildMajor);
        }
        #endregion // Shallow Copy

        #region Deep Copy
        /// <summary>
        /// Create a new object that is a deep-copy another instance (internal implementation).
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            // The base copy runs first. A null or foreign-typed other leaves this instance's
            // current values unchanged.
            base.DeepCopyFromInternal(other);
            ConfigurationBuildMajor otherConfigurationBuildMajor = (other as ConfigurationBuildMajor);
            if (otherConfigurationBuildMajor != null)
            {
                this.Id = IdController.DeepCopy(otherConfigurationBuildMajor.Id);
                // The controller deep copies the list and each ConfigurationBuildMinor, so the
                // copy owns separate, unlocked items.
                this.BuildMinorList = BuildMinorListController.DeepCopy(otherConfigurationBuildMajor.BuildMinorList);
                this.InstalledProductRequirementList = InstalledProductRequirementListController.DeepCopy(otherConfigurationBuildMajor.InstalledProductRequirementList);
            }
        }

        /// <summary>
        /// Create a new object that is a deep-copy from another instance.
        /// </summary>
        /// <param name="other">Instance to copy from.</param>
        public void DeepCopyFrom(ConfigurationBuildMajor other)
        {
            DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Create a new object that is a deep-copy this instance (internal implementation).
        /// </summary>
        protected override DataObject DeepCopyInternal()
        {
            ConfigurationBuildMajor deepCopy = new ConfigurationBuildMajor();
            deepCopy.DeepCopyFrom(this);
            return (deepCopy);
        }

        /// <summary>
        /// Create a new object that is a deep-copy this instance.
        /// </summary>
        public new ConfigurationBuildMajor DeepCopy()
        {
            return (this.DeepCopyInternal() as ConfigurationBuildMajor);
        }
        #endregion // Deep Copy

        #region Default State
        /// <summary>
        /// Determine whether all properties are in default state.
        /// </summary>
        public override Boolean InDefaultState()
        {
            // Short-circuits in this order, so the per-property checks are only reached if the
            // base state is default.
            return (base.InDefaultState() &&
                    IdInDefaultState() &&
                    BuildMinorListInDefaultState() &&
                    InstalledProductRequirementListInDefaultState());
        }
        
        /// <summary>
        /// Determine whether the 'Id' property holds its default value.
        /// </summary>
        public Boolean IdInDefaultState()
        {
            return (IdController.InDefaultState(this.Id));
        }

        /// <summary>
        /// Determine whether the 'BuildMinorList' property holds its default value.
        /// </summary>
        public Boolean BuildMinorListInDefaultState()
        {
            return (BuildMinorListController.InDefaultState(this.BuildMinorList));
        }

        /// <summary>
        /// Determine whether the 'InstalledProductRequirementList' property holds its default value.
        /// </summary>
        public Boolean InstalledProductRequirementListInDefaultState()
        {
            return (InstalledProductRequirementListController.InDefaultState(this.InstalledProductRequirementList));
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
            // Missing child elements are skipped, so absent fields keep whatever value they had
            // before, normally the defaults from Reset. This matches MetaSerialize, which omits
            // default values.
            XElement id = unparsed.Element("Id");
            if (id != null)
                this.Id = IdController.MetaDeserialize(id);
            XElement buildMinorList = unparsed.Element("BuildMinorList");
            if (buildMinorList != null)
                this.BuildMinorList = BuildMinorListController.MetaDeserialize(buildMinorList);
            XElement installedProductRequirementList = unparsed.Element("InstalledProductRequirementList");
            if (installedProductRequirementList != null)
                this.InstalledProductRequirementList = InstalledProductRequirementListController.MetaDeserialize(installedProductRequirementList);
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
            // The element name and type attribute are both set to the namespace-qualified type
            // name, with "__" in place of ".". Create relies on this name to recover the type.
            root.Name = "LORVIVIO__TechArt__Launcher__ConfigurationBuildMajor";
            root.SetAttributeValue("type", "LORVIVIO__TechArt__Launcher__ConfigurationBuildMajor");
            // Properties at their default value are left out unless serializeDefaultValues is
            // true, which keeps the XML minimal. Deserialising still restores them because absent
            // elements leave the Reset defaults in place.
            if (!IdInDefaultState() || serializeDefaultValues)
            {
                XElement id = IdController.MetaSerialize(this.Id, serializeDefaultValues, (indentation + 1));
                // Only the Name assignment is guarded by the null check. root.Add runs either way,
                // and adding null to an XElement is ignored.
                if (null != id) id.Name = "Id"; root.Add(id);
            }
            if (!BuildMinorListInDefaultState() || serializeDefaultValues)
            {
                XElement buildMinorList = BuildMinorListController.MetaSerialize(this.BuildMinorList, serializeDefaultValues, (indentation + 1));
                if (null != buildMinorList) buildMinorList.Name = "BuildMinorList"; root.Add(buildMinorList);
            }
            if (!InstalledProductRequirementListInDefaultState() || serializeDefaultValues)
            {
                XElement installedProductRequirementList = InstalledProductRequirementListController.MetaSerialize(this.InstalledProductRequirementList, serializeDefaultValues, (indentation + 1));
                if (null != installedProductRequirementList) installedProductRequirementList.Name = "InstalledProductRequirementList"; root.Add(installedProductRequirementList);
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
            // Base state is locked first, then each property through its controller, so the lists
            // and every child in them become immutable too.
            base.Lock();
            IdController.Lock(this.Id);
            BuildMinorListController.Lock(this.BuildMinorList);
            InstalledProductRequirementListController.Lock(this.InstalledProductRequirementList);
        }
        #endregion // Lock

        #region Read-Only
        /// <summary>
        /// Create a read-only instance of this object based on its state (internal implementation).
        /// </summary>
        /// <returns>Read-only instance.</returns>
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // This locks this instance as a side effect, because the read-only constructor calls
            // Lock on it.
            return (new ReadOnlyConfigurationBuildMajor(this));
        }

        /// <summary>
        /// Create a read-only instance of this object based on its state.
        /// </summary>
        /// <returns>Read-only instance.</returns>
        public new ReadOnlyConfigurationBuildMajor ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlyConfigurationBuildMajor);
        }
        #endregion // Read-Only

        #region Hash
        /// <summary>
        /// Compute this objects hash code for a deep-hash of its data. (internal implementation).
        /// </summary>
        /// <param name="hashStream">HashStream to compute hash from.</param>
        public override void Hash(HashStream hashStream)
        {
            // The hash covers all three properties in a fixed order. Reordering these calls
            // changes the hash of the same data.
            base.Hash(hashStream);
            IdController.Hash(this.Id, hashStream);
            // List hashing goes through the controller, so item order and each item's contents all
            // affect the result.
            BuildMinorListController.Hash(this.BuildMinorList, hashStream);
            InstalledProductRequirementListController.Hash(this.InstalledProductRequirementList, hashStream);
        }
        #endregion // Hash

        #region Static Controller Methods
        /// <summary>
        /// Create an instance of this object from serialised data (within a file).
        /// </summary>
        /// <param name="filePath">Filepath to create from.</param>
        /// <param name="fileFormat">Format of serialised data.</param>
        /// <returns>Instance.</returns>
        public new static ConfigurationBuildMajor Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<ConfigurationBuildMajor, ConfigurationBuildMajor> dataController = 
                new DataControllerObject<ConfigurationBuildMajor, ConfigurationBuildMajor>();
            // fileFormat is never read. The file is always parsed as XML.
            XDocument doc = XDocument.Load(filePath);
            // The type attribute is overwritten with the root element name, because the controller
            // appears to pick the type from that attribute. This also lets a file without the
            // attribute load.
            doc.Root.SetAttributeValue("type", doc.Root.Name);
            return (dataController.MetaDeserialize(doc.Root));
        }
        #endregion // Static Controller Methods
    } // ConfigurationBuildMajor
    #endregion // Editable Class
} // LORVIVIO.TechArt.Launcher namespace
