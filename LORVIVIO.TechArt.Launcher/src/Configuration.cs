using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Collections;

namespace LORVIVIO.TechArt.Launcher
{
    /// <summary>
    /// Launcher settings as read from and written to XML. Setters throw once the object is locked,
    /// and each list setter rebuilds the read-only proxy that the IConfiguration view returns.
    /// </summary>
    public class Configuration : DataObject,
        IConfiguration,
        IHashable128Bit, 
        IDeepCopyable<Configuration>, 
        IShallowCopyable<Configuration>
    {
        /// <summary>
        /// A new list is built on every get: top-level profiles first, then each one's descendants
        /// in turn. Changing the result does not change the configuration.
        /// </summary>
        public IReadOnlyCollection<ConfigurationProfile> AllProfiles
        {
            get
            {
                List<ConfigurationProfile> result = new List<ConfigurationProfile>(ProfileList);

                foreach (ConfigurationProfile parentProfile in this.ProfileList)
                    result.AddRange(parentProfile.GetDescendentProfiles());

                return result;
            }
        }

        public IReadOnlyCollection<ConfigurationProfile> SelectableProfiles
        {
            // Filtering is done over AllProfiles, so nested profiles can be chosen as well as
            // top-level ones.
            get { return this.AllProfiles.Where(profile => profile.Selectable).ToList(); }
        }

        /// <summary>
        /// These three active-selection properties are not serialized, hashed, copied or locked.
        /// They must be set again after each load or copy.
        /// </summary>
        public ConfigurationBuildMajor ActiveBuildMajor { get; set; }

        public ConfigurationBuildMinor ActiveBuildMinor { get; set; }

        public ConfigurationProfile ActiveProfile { get; set; }

        public static Configuration LoadAndProcess(String filePath)
        {
            Configuration configuration = Configuration.Create(filePath, LORVIVIO.TechArt.Data.FileFormat.Metadata);
            // ParentProfile is not read from XML, so it has to be rebuilt after deserialization or
            // subprofiles have no parent. A configuration built any other way skips this step.
            configuration.ProfileList.ForEach(LinkChildProfiles);
            return configuration;
        }

        /// <summary>
        /// Static helper method to assign the parent profile reference to all subprofiles.
        /// </summary>
        protected static void LinkChildProfiles(ConfigurationProfile profile)
        {
            // Recursion depth follows the nesting depth, and a profile reached twice is
            // re-parented to the last parent visited.
            foreach (ConfigurationProfile subProfile in profile.SubProfileList)
            {
                subProfile.ParentProfile = profile;
                LinkChildProfiles(subProfile);
            }
        }
        #region DataObject Auto-Generated Properties
        private static readonly DataControllerString DbServerNameController = new DataControllerString(null);
        private string _dbServerName;

        public string DbServerName
        {
            get { return _dbServerName; }
            set
            {
                // Locked objects reject every write, even one that would leave the value
                // unchanged.
                if (IsLocked)
                    throw new ObjectLockedException();

                // Equal values are ignored, so no change event fires and change tracking stays
                // quiet.
                if (_dbServerName != value)
                {
                    _dbServerName = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("DbServerName");
                }
            }
        }
        string IConfiguration.DbServerName
        {
            get { return this._dbServerName; }
        }

        private static readonly DataControllerString DbUserNameController = new DataControllerString(null);
        private string _dbUserName;

        public string DbUserName
        {
            get { return _dbUserName; }
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();

                if (_dbUserName != value)
                {
                    _dbUserName = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("DbUserName");
                }
            }
        }
        string IConfiguration.DbUserName
        {
            get { return this._dbUserName;}
        }

        private static readonly DataControllerString DbPasswordController = new DataControllerString(null);
        private string _dbPassword;

        public string DbPassword
        {
            get { return _dbPassword; }
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();

                if (_dbPassword != value)
                {
                    _dbPassword = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("DbPassword");
                }
            }
        }
        string IConfiguration.DbPassword
        {
            get { return this._dbPassword; }
        }

        private static readonly DataControllerString ActiveProfileIdController = new DataControllerString(null);
        private string _activeProfileId;

        /// <summary>
        /// Id of active profile
        /// </summary>
        public string ActiveProfileId
        {
            get { return _activeProfileId; }
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();

                if (_activeProfileId != value)
                {
                    _activeProfileId = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("ActiveProfileId");
                }
            }
        }
        string IConfiguration.ActiveProfileId
        {
            get { return this._activeProfileId; }
        }

        private static readonly DataControllerObject<ConfigurationBuild, IConfigurationBuild> BuildController = new DataControllerObject<ConfigurationBuild, IConfigurationBuild>();
        /// <summary>
        /// Build holds an object reference. A shallow copy therefore shares the same
        /// ConfigurationBuild instance with its source.
        /// </summary>
        private ConfigurationBuild _build;

        public ConfigurationBuild Build
        {
            get { return _build; }
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();

                // This is reference equality on the object, so an equal but distinct instance
                // still counts as a change.
                if (!(_build == value))
                {
                    _build = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("Build");
                }
            }
        }
        IConfigurationBuild IConfiguration.Build
        {
            get { return this._build; }
        }

        private static readonly DataControllerList<String, String> CrashReportMailRecipentListController = new DataControllerList<String, String>(new DataControllerString(null));
        private LockableList<String> _crashReportMailRecipentList;
        private IReadOnlyList<String> _crashReportMailRecipentListReadOnlyProxy;

        public LockableList<String> CrashReportMailRecipentList
        {
            get { return _crashReportMailRecipentList; }
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();

                if (!(_crashReportMailRecipentList == value))
                {
                    _crashReportMailRecipentList = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("CrashReportMailRecipentList");
                    // The proxy is rebuilt only when the list reference changes. Changing items
                    // within the same list leaves the proxy pointing at that same list.
                    _crashReportMailRecipentListReadOnlyProxy = CrashReportMailRecipentListController.AsReadOnly(CrashReportMailRecipentList);
                }
            }
        }
        IReadOnlyList<String> IConfiguration.CrashReportMailRecipentList
        {
            get { return this._crashReportMailRecipentListReadOnlyProxy; }
        }

        private static readonly DataControllerList<ConfigurationBuildMajor, IConfigurationBuildMajor> BuildMajorListController = new DataControllerList<ConfigurationBuildMajor, IConfigurationBuildMajor>(new DataControllerObject<ConfigurationBuildMajor, IConfigurationBuildMajor>());
        private LockableList<ConfigurationBuildMajor> _buildMajorList;
        private IReadOnlyList<IConfigurationBuildMajor> _buildMajorListReadOnlyProxy;

        public LockableList<ConfigurationBuildMajor> BuildMajorList
        {
            get { return _buildMajorList; }
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();

                if (!(_buildMajorList == value))
                {
                    _buildMajorList = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("BuildMajorList");
                    _buildMajorListReadOnlyProxy = BuildMajorListController.AsReadOnly(BuildMajorList);
                }
            }
        }
        IReadOnlyList<IConfigurationBuildMajor> IConfiguration.BuildMajorList
        {
            get { return this._buildMajorListReadOnlyProxy; }
        }

        private static readonly DataControllerList<ConfigurationProfile, IConfigurationProfile> ProfileListController = new DataControllerList<ConfigurationProfile, IConfigurationProfile>(new DataControllerObject<ConfigurationProfile, IConfigurationProfile>());
        private LockableList<ConfigurationProfile> _profileList;
        private IReadOnlyList<IConfigurationProfile> _profileListReadOnlyProxy;

        public LockableList<ConfigurationProfile> ProfileList
        {
            get { return _profileList; }
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();

                if (!(_profileList == value))
                {
                    _profileList = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("ProfileList");
                    _profileListReadOnlyProxy = ProfileListController.AsReadOnly(ProfileList);
                }
            }
        }
        IReadOnlyList<IConfigurationProfile> IConfiguration.ProfileList
        {
            get { return this._profileListReadOnlyProxy; }
        }
        #endregion

        #region Data Object Control Methods
        /// <summary>
        /// Resets the object to the default state by resetting each property back to their
        /// default values.
        /// </summary>
        public virtual void Reset()
        {
            DbServerNameReset();
            DbUserNameReset();
            DbPasswordReset();
            ActiveProfileIdReset();
            BuildReset();
            CrashReportMailRecipentListReset();
            BuildMajorListReset();
            // Resets run through the public setters, so calling Reset on a locked object throws.
            ProfileListReset();
        }

        /// <summary>
        /// Resets the property for the member DbServerName back to the default value.
        /// </summary>
        public void DbServerNameReset()
        {
            DbServerName = DbServerNameController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the property for the member DbUserName back to the default value.
        /// </summary>
        public void DbUserNameReset()
        {
            DbUserName = DbUserNameController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the property for the member DbPassword back to the default value.
        /// </summary>
        public void DbPasswordReset()
        {
            DbPassword = DbPasswordController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the property for the member ActiveProfileId back to the default value.
        /// </summary>
        public void ActiveProfileIdReset()
        {
            ActiveProfileId = ActiveProfileIdController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the property for the member Build back to the default value.
        /// </summary>
        public void BuildReset()
        {
            Build = BuildController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the property for the member CrashReportMailRecipentList back to the default value.
        /// </summary>
        public void CrashReportMailRecipentListReset()
        {
            CrashReportMailRecipentList = CrashReportMailRecipentListController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the property for the member BuildMajorList back to the default value.
        /// </summary>
        public void BuildMajorListReset()
        {
            BuildMajorList = BuildMajorListController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the property for the member ProfileList back to the default value.
        /// </summary>
        public void ProfileListReset()
        {
            ProfileList = ProfileListController.GetDefaultValue();
        }

        /// <summary>
        /// Protected copy constructor for use by derived classes only that copies all
        /// shallow properties from the other 'Configuration' instance. This includes properties that are defined
        /// by the base object.
        /// </summary>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);

            // Check that we are of the same type before copying properties.
            Configuration otherObject = other as Configuration;
            if (otherObject != null)
            {
                DbServerName = otherObject.DbServerName;
                DbUserName = otherObject.DbUserName;
                DbPassword = otherObject.DbPassword;
                ActiveProfileId = otherObject.ActiveProfileId;
                Build = otherObject.Build;
                // The shallow copy shares list instances, so changes to the copy's lists appear in
                // the source's lists too.
                CrashReportMailRecipentList = otherObject.CrashReportMailRecipentList;
                BuildMajorList = otherObject.BuildMajorList;
                ProfileList = otherObject.ProfileList;
            }
        }

        /// <summary>
        /// Clones the data from the specified instance into this instance using its shallow properties only.
        /// </summary>
        public void ShallowCopyFrom(Configuration other)
        {
            this.ShallowCopyFromInternal(other);
        }

        /// <summary>
        /// Clones this object using a shallow copy operation.
        /// </summary>
        protected override DataObject ShallowCopyInternal()
        {
            // The new object's constructor first runs Reset before the copy overwrites its fields.
            Configuration copy = new Configuration();
            copy.ShallowCopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Clones this object using a shallow copy operation
        /// </summary>
        public Configuration ShallowCopy()
        {
            return this.ShallowCopyInternal() as Configuration;
        }

        /// <summary>
        /// Protected copy constructor for use by derived classes only that copies all
        /// deep properties from the other 'Configuration' instance. This includes properties that are defined
        /// by the base object.
        /// </summary>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);

            // Check that we are of the same type before copying properties.
            Configuration otherObject = other as Configuration;
            if (otherObject != null)
            {
                // Each value passes through its controller, so lists and nested objects are cloned
                // rather than shared.
                DbServerName = DbServerNameController.DeepCopy(otherObject.DbServerName);
                DbUserName = DbUserNameController.DeepCopy(otherObject.DbUserName);
                DbPassword = DbPasswordController.DeepCopy(otherObject.DbPassword);
                ActiveProfileId = ActiveProfileIdController.DeepCopy(otherObject.ActiveProfileId);
                Build = BuildController.DeepCopy(otherObject.Build);
                CrashReportMailRecipentList = CrashReportMailRecipentListController.DeepCopy(otherObject.CrashReportMailRecipentList);
                BuildMajorList = BuildMajorListController.DeepCopy(otherObject.BuildMajorList);
                ProfileList = ProfileListController.DeepCopy(otherObject.ProfileList);
            }
        }

        /// <summary>
        /// Clones the data from the specified instance into this instance using its deep properties.
        /// </summary>
        public void DeepCopyFrom(Configuration other)
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Clones this object using a deep copy operation.
        /// </summary>
        protected override DataObject DeepCopyInternal()
        {
            Configuration copy = new Configuration();
            copy.DeepCopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Clones this object using a deep copy operation
        /// </summary>
        public Configuration DeepCopy()
        {
            return this.DeepCopyInternal() as Configuration;
        }

        /// <summary>
        /// Returns a boolean indicating if all of this objects properties are in their default states.
        /// </summary>
        public override bool InDefaultState()
        {
            return (base.InDefaultState() &&
                DbServerNameInDefaultState() &&
                DbUserNameInDefaultState() &&
                DbPasswordInDefaultState() &&
                ActiveProfileIdInDefaultState() &&
                BuildInDefaultState() &&
                CrashReportMailRecipentListInDefaultState() &&
                BuildMajorListInDefaultState() &&
                ProfileListInDefaultState());
        }

        /// <summary>
        /// Returns a boolean indicating if the member DbServerName is in the default state.
        /// </summary>
        public bool DbServerNameInDefaultState()
        {
            return DbServerNameController.InDefaultState(this.DbServerName);
        }

        /// <summary>
        /// Returns a boolean indicating if the member DbUserName is in the default state.
        /// </summary>
        public bool DbUserNameInDefaultState()
        {
            return DbUserNameController.InDefaultState(this.DbUserName);
        }

        /// <summary>
        /// Returns a boolean indicating if the member DbPassword is in the default state.
        /// </summary>
        public bool DbPasswordInDefaultState()
        {
            return DbPasswordController.InDefaultState(this.DbPassword);
        }

        /// <summary>
        /// Returns a boolean indicating if the member ActiveProfileId is in the default state.
        /// </summary>
        public bool ActiveProfileIdInDefaultState()
        {
            return ActiveProfileIdController.InDefaultState(this.ActiveProfileId);
        }

        /// <summary>
        /// Returns a boolean indicating if the member Build is in the default state.
        /// </summary>
        public bool BuildInDefaultState()
        {
            return BuildController.InDefaultState(this.Build);
        }

        /// <summary>
        /// Returns a boolean indicating if the member CrashReportMailRecipentList is in the default state.
        /// </summary>
        public bool CrashReportMailRecipentListInDefaultState()
        {
            return CrashReportMailRecipentListController.InDefaultState(this.CrashReportMailRecipentList);
        }

        /// <summary>
        /// Returns a boolean indicating if the member BuildMajorList is in the default state.
        /// </summary>
        public bool BuildMajorListInDefaultState()
        {
            return BuildMajorListController.InDefaultState(this.BuildMajorList);
        }

        /// <summary>
        /// Returns a boolean indicating if the member ProfileList is in the default state.
        /// </summary>
        public bool ProfileListInDefaultState()
        {
            return ProfileListController.InDefaultState(this.ProfileList);
        }
        #endregion

        #region DataObject Serialisation (Unparse/Parse)
        /// <summary>
        /// Initialises the object by de-serialising the specified XElement.
        /// </summary>
        /// <param name="unparsed">XElement containing the serialised data for this instance.</param>
        public override void MetaDeserialize(System.Xml.Linq.XElement unparsed)
        {
            // Elements missing from the XML leave the values that Reset set in the constructor.
            // Unknown elements are ignored.
            base.MetaDeserialize(unparsed);

            System.Xml.Linq.XElement dbServerNameElem = unparsed.Element("DbServerName");
            if (dbServerNameElem != null)
            {
                this.DbServerName = DbServerNameController.MetaDeserialize(dbServerNameElem);
            }

            System.Xml.Linq.XElement dbUserNameElem = unparsed.Element("DbUserName");
            if (dbUserNameElem != null)
            {
                this.DbUserName = DbUserNameController.MetaDeserialize(dbUserNameElem);
            }

            System.Xml.Linq.XElement dbPasswordElem = unparsed.Element("DbPassword");
            if (dbPasswordElem != null)
            {
                this.DbPassword = DbPasswordController.MetaDeserialize(dbPasswordElem);
            }

            System.Xml.Linq.XElement activeProfileIdElem = unparsed.Element("ActiveProfileId");
            if (activeProfileIdElem != null)
            {
                this.ActiveProfileId = ActiveProfileIdController.MetaDeserialize(activeProfileIdElem);
            }

            System.Xml.Linq.XElement buildElem = unparsed.Element("Build");
            if (buildElem != null)
            {
                this.Build = BuildController.MetaDeserialize(buildElem);
            }

            System.Xml.Linq.XElement crashReportMailRecipentListElem = unparsed.Element("CrashReportMailRecipentList");
            if (crashReportMailRecipentListElem != null)
            {
                this.CrashReportMailRecipentList = CrashReportMailRecipentListController.MetaDeserialize(crashReportMailRecipentListElem);
            }

            System.Xml.Linq.XElement buildMajorListElem = unparsed.Element("BuildMajorList");
            if (buildMajorListElem != null)
            {
                this.BuildMajorList = BuildMajorListController.MetaDeserialize(buildMajorListElem);
            }

            System.Xml.Linq.XElement profileListElem = unparsed.Element("ProfileList");
            if (profileListElem != null)
            {
                this.ProfileList = ProfileListController.MetaDeserialize(profileListElem);
            }

        }

        /// <summary>
        /// Creates and returns an XElement containing the serialised data for this instance.
        /// </summary>
        public override System.Xml.Linq.XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            System.Xml.Linq.XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
            // The root name and type attribute must match the form that Create writes back before
            // it deserializes.
            element.Name = "LORVIVIO__TechArt__Launcher__Configuration";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Launcher__Configuration");

            // Properties still at their default values are left out unless serializeDefaultValues
            // is set. On load, a missing element falls back to that same default.
            if (!this.DbServerNameInDefaultState() || serializeDefaultValues)
            {
                System.Xml.Linq.XElement dbServerNameElem = DbServerNameController.MetaSerialize(this.DbServerName, serializeDefaultValues, indentation+1);
                // The controller can return null, and then the element is omitted.
                if (dbServerNameElem != null)
                {
                    dbServerNameElem.Name = "DbServerName";
                    element.Add(dbServerNameElem);
                }
            }

            if (!this.DbUserNameInDefaultState() || serializeDefaultValues)
            {
                System.Xml.Linq.XElement dbUserNameElem = DbUserNameController.MetaSerialize(this.DbUserName, serializeDefaultValues, indentation+1);
                if (dbUserNameElem != null)
                {
                    dbUserNameElem.Name = "DbUserName";
                    element.Add(dbUserNameElem);
                }
            }

            if (!this.DbPasswordInDefaultState() || serializeDefaultValues)
            {
                System.Xml.Linq.XElement dbPasswordElem = DbPasswordController.MetaSerialize(this.DbPassword, serializeDefaultValues, indentation+1);
                if (dbPasswordElem != null)
                {
                    dbPasswordElem.Name = "DbPassword";
                    element.Add(dbPasswordElem);
                }
            }

            if (!this.ActiveProfileIdInDefaultState() || serializeDefaultValues)
            {
                System.Xml.Linq.XElement activeProfileIdElem = ActiveProfileIdController.MetaSerialize(this.ActiveProfileId, serializeDefaultValues, indentation+1);
                if (activeProfileIdElem != null)
                {
                    activeProfileIdElem.Name = "ActiveProfileId";
                    element.Add(activeProfileIdElem);
                }
            }

            if (!this.BuildInDefaultState() || serializeDefaultValues)
            {
                System.Xml.Linq.XElement buildElem = BuildController.MetaSerialize(this.Build, serializeDefaultValues, indentation+1);
                if (buildElem != null)
                {
                    buildElem.Name = "Build";
                    element.Add(buildElem);
                }
            }

            if (!this.CrashReportMailRecipentListInDefaultState() || serializeDefaultValues)
            {
                System.Xml.Linq.XElement crashReportMailRecipentListElem = CrashReportMailRecipentListController.MetaSerialize(this.CrashReportMailRecipentList, serializeDefaultValues, indentation+1);
                if (crashReportMailRecipentListElem != null)
                {
                    crashReportMailRecipentListElem.Name = "CrashReportMailRecipentList";
                    element.Add(crashReportMailRecipentListElem);
                }
            }

            if (!this.BuildMajorListInDefaultState() || serializeDefaultValues)
            {
                System.Xml.Linq.XElement buildMajorListElem = BuildMajorListController.MetaSerialize(this.BuildMajorList, serializeDefaultValues, indentation+1);
                if (buildMajorListElem != null)
                {
                    buildMajorListElem.Name = "BuildMajorList";
                    element.Add(buildMajorListElem);
                }
            }

            if (!this.ProfileListInDefaultState() || serializeDefaultValues)
            {
                System.Xml.Linq.XElement profileListElem = ProfileListController.MetaSerialize(this.ProfileList, serializeDefaultValues, indentation+1);
                if (profileListElem != null)
                {
                    profileListElem.Name = "ProfileList";
                    element.Add(profileListElem);
                }
            }

            return element;
        }
        #endregion

        /// <summary>
        /// Freezes this instance; locking all properties that have Lockable values.
        /// </summary>
        public override void Lock()
        {
            // Each value is locked through its controller so that lockable lists and nested
            // objects freeze as well, not only this object's setters.
            base.Lock();

            DbServerNameController.Lock(this.DbServerName);
            DbUserNameController.Lock(this.DbUserName);
            DbPasswordController.Lock(this.DbPassword);
            ActiveProfileIdController.Lock(this.ActiveProfileId);
            BuildController.Lock(this.Build);
            CrashReportMailRecipentListController.Lock(this.CrashReportMailRecipentList);
            BuildMajorListController.Lock(this.BuildMajorList);
            ProfileListController.Lock(this.ProfileList);
        }

        #region IReadOnlyObject Interface Methods
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            return new ReadOnlyConfiguration(this);
        }

        public ReadOnlyConfiguration ToReadOnly()
        {
            return this.ToReadOnlyInternal() as ReadOnlyConfiguration;
        }
        #endregion

        /// <summary>
        /// The order of hashing is part of the result, so reordering these calls changes every
        /// hash.
        /// </summary>
        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            
            // Apply hash to the 'DbServerName' member.
            DbServerNameController.Hash(this.DbServerName, hashStream);

            // Apply hash to the 'DbUserName' member.
            DbUserNameController.Hash(this.DbUserName, hashStream);

            // Apply hash to the 'DbPassword' member.
            DbPasswordController.Hash(this.DbPassword, hashStream);

            // Apply hash to the 'ActiveProfileId' member.
            ActiveProfileIdController.Hash(this.ActiveProfileId, hashStream);

            // Apply hash to the 'Build' member.
            BuildController.Hash(this.Build, hashStream);

            // Apply hash to the 'CrashReportMailRecipentList' member.
            CrashReportMailRecipentListController.Hash(this.CrashReportMailRecipentList, hashStream);

            // Apply hash to the 'BuildMajorList' member.
            BuildMajorListController.Hash(this.BuildMajorList, hashStream);

            // Apply hash to the 'ProfileList' member.
            ProfileListController.Hash(this.ProfileList, hashStream);

        }

        /// <summary>
        /// Constructs an object from the specified file.
        /// </summary>
        public static Configuration Create(System.String filePath,
            LORVIVIO.TechArt.Data.FileFormat fileFormat)
        {
            // The fileFormat argument is not used. The file is always read as XML.
            DataControllerObject<Configuration, Configuration> controller = new DataControllerObject<Configuration, Configuration>();
            System.Xml.Linq.XDocument document = System.Xml.Linq.XDocument.Load(filePath);
            // The type attribute is copied from the root name, so files that lack one still
            // resolve to this type.
            document.Root.SetAttributeValue("type", document.Root.Name);
            return controller.MetaDeserialize(document.Root);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Configuration()
        {
            // The constructor runs Reset so that every list and proxy exists before any caller
            // reads them.
            Reset();
        }

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        public Configuration(Configuration other)
            : this()
        {
            // The base constructor ran Reset first. The deep copy then replaces every serialized
            // property.
            this.DeepCopyFromInternal(other);
        }
    }
} // LORVIVIO.TechArt.Launcher namespace
