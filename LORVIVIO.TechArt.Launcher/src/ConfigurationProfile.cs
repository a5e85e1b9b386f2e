using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;


namespace LORVIVIO.TechArt.Launcher
{
    /// <summary>
    /// Each property delegates its default value, copying, locking, hashing and XML form to a
    /// static controller. Adding a property means extending Reset, both copy paths, InDefaultState,
    /// MetaDeserialize, MetaSerialize, Lock and Hash together; missing one silently drops that
    /// property from the affected operation.
    /// </summary>
    public class ConfigurationProfile : DataObject, IConfigurationProfile, IHashable128Bit, IDeepCopyable<ConfigurationProfile>, IShallowCopyable<ConfigurationProfile>
    {
        #region Data Controllers

        /// <summary>
        /// The static data controller object that handles the Id value.
        /// </summary>
        private static readonly DataControllerString IdController =
            new DataControllerString(null);

        /// <summary>
        /// The static data controller object that handles the ActiveBuildMajorId value.
        /// </summary>
        private static readonly DataControllerString ActiveBuildMajorIdController =
            new DataControllerString(null);

        /// <summary>
        /// The static data controller object that handles the ActiveBuildMinorId value.
        /// </summary>
        private static readonly DataControllerString ActiveBuildMinorIdController =
            new DataControllerString(null);

        /// <summary>
        /// The static data controller object that handles the ExecutableFileNameOverride value.
        /// </summary>
        private static readonly DataControllerString ExecutableFileNameOverrideController =
            new DataControllerString(null);

        /// <summary>
        /// The static data controller object that handles the Selectable value.
        /// </summary>
        private static readonly DataControllerBoolean SelectableController =
            new DataControllerBoolean(true);

        /// <summary>
        /// The static data controller object that handles the DependencySyncList value.
        /// </summary>
        private static readonly DataControllerList<string, string> DependencySyncListController =
            new DataControllerList<string, string>(new DataControllerString(null));

        /// <summary>
        /// The static data controller object that handles the InstalledProductRequirementList value.
        /// </summary>
        private static readonly DataControllerList<ConfigurationInstalledProductRequirement, IConfigurationInstalledProductRequirement> InstalledProductRequirementListController =
            new DataControllerList<ConfigurationInstalledProductRequirement, IConfigurationInstalledProductRequirement>(new DataControllerObject<ConfigurationInstalledProductRequirement, IConfigurationInstalledProductRequirement>());

        /// <summary>
        /// The static data controller object that handles the RequiredP4Depots value.
        /// </summary>
        private static readonly DataControllerList<string, string> RequiredP4DepotsController =
            new DataControllerList<string, string>(new DataControllerString(null));

        /// <summary>
        /// The static data controller object that handles the SubProfileList value.
        /// </summary>
        private static readonly DataControllerList<ConfigurationProfile, IConfigurationProfile> SubProfileListController =
            new DataControllerList<ConfigurationProfile, IConfigurationProfile>(new DataControllerObject<ConfigurationProfile, IConfigurationProfile>());

        /// <summary>
        /// The static data controller object that handles the EnvironmentVariables value.
        /// </summary>
        private static readonly DataControllerDictionary<string, string, string> EnvironmentVariablesController =
            new DataControllerDictionary<string, string, string>(new DataControllerString(null), new DataControllerString(null));

        #endregion

        #region Structure Variables
        /// <summary>
        /// Not covered by Reset, the copy methods, Hash, Lock or MetaSerialize. A copied or
        /// deserialized profile starts without one.
        /// </summary>
        private Tokenizer _tokenizer;

        /// <summary>
        /// The member variable used to store the value for the Id property.
        /// </summary>
        private string _id;

        /// <summary>
        /// The member variable used to store the value for the ActiveBuildMajorId property.
        /// </summary>
        private string _activeBuildMajorId;

        /// <summary>
        /// The member variable used to store the value for the ActiveBuildMinorId property.
        /// </summary>
        private string _activeBuildMinorId;

        /// <summary>
        /// The member variable used to store the value for the ExecutableFileNameOverride property.
        /// </summary>
        private string _executableFileNameOverride;

        /// <summary>
        /// The member variable used to store the value for the Selectable property.
        /// </summary>
        private Boolean _selectable;

        /// <summary>
        /// The member variable used to store the value for the DependencySyncList property.
        /// </summary>
        private LockableList<String> _dependencySyncList;

        /// <summary>
        /// The member variable used to store a read-only proxy for the DependencySyncList property.
        /// </summary>
        private IReadOnlyList<String> _dependencySyncListReadOnlyProxy;

        /// <summary>
        /// The member variable used to store the value for the InstalledProductRequirementList property.
        /// </summary>
        private LockableList<ConfigurationInstalledProductRequirement> _installedProductRequirementList;

        /// <summary>
        /// The member variable used to store a read-only proxy for the InstalledProductRequirementList property.
        /// </summary>
        private IReadOnlyList<IConfigurationInstalledProductRequirement> _installedProductRequirementListReadOnlyProxy;

        /// <summary>
        /// The member variable used to store the value for the RequiredP4Depots property.
        /// </summary>
        private LockableList<String> _requiredP4Depots;

        /// <summary>
        /// The member variable used to store a read-only proxy for the RequiredP4Depots property.
        /// </summary>
        private IReadOnlyList<String> _requiredP4DepotsReadOnlyProxy;

        /// <summary>
        /// The member variable used to store the value for the SubProfileList property.
        /// </summary>
        private LockableList<ConfigurationProfile> _subProfileList;

        /// <summary>
        /// The member variable used to store a read-only proxy for the SubProfileList property.
        /// </summary>
        private IReadOnlyList<IConfigurationProfile> _subProfileListReadOnlyProxy;

        /// <summary>
        /// The member variable used to store the value for the EnvironmentVariables property.
        /// </summary>
        private LockableDictionary<String, String> _environmentVariables;

        /// <summary>
        /// The member variable used to store a read-only proxy for the EnvironmentVariables property.
        /// </summary>
        private IReadOnlyDictionary<String, String> _environmentVariablesReadOnlyProxy;

        #endregion

        #region Properties
        /// <summary>
        /// Shared detokenizer used by the Resolve methods. Setting it on a profile also sets it on
        /// every ancestor, but not on sub-profiles, so it should be assigned on the deepest profile
        /// being resolved.
        /// </summary>
        public Tokenizer Tokenizer
        {
            get
            {
                return this._tokenizer;
            }
            set
            {
                // The field is written before the recursive call, so a cycle in ParentProfile
                // links would recurse without end.
                this._tokenizer = value;
                // Only the upward chain is updated. Siblings and children keep whatever tokenizer
                // they already had.
                if (this.ParentProfile != null)
                {
                    this.ParentProfile.Tokenizer = value;
                }
            }
        }

        /// <summary>
        /// Link to the enclosing profile, used by every Resolve method for inheritance. It is not
        /// serialized, copied, hashed or locked here, so after loading or copying it stays null
        /// until it is assigned separately.
        /// </summary>
        protected internal ConfigurationProfile ParentProfile
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file ID for this definition
        /// </summary>
        public String Id
        {
            get { return _id; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                // Change notification fires only on an actual value change; ordinal string
                // comparison is used.
                if (_id != value)
                {
                    _id = value;
                    if (RaisingPropertyChangedEvent) RaisePropertyChanged("Id");
                }
            }
        }

        String IConfigurationProfile.Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets or sets the active major build ID.
        /// </summary>
        public String ActiveBuildMajorId
        {
            get { return _activeBuildMajorId; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                if (_activeBuildMajorId != value)
                {
                    _activeBuildMajorId = value;
                    if (RaisingPropertyChangedEvent) RaisePropertyChanged("ActiveBuildMajorId");
                }
            }
        }

        String IConfigurationProfile.ActiveBuildMajorId
        {
            get { return _activeBuildMajorId; }
        }

        /// <summary>
        /// Gets or sets the active minor build ID.
        /// </summary>
        public String ActiveBuildMinorId
        {
            get { return _activeBuildMinorId; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                if (_activeBuildMinorId != value)
                {
                    _activeBuildMinorId = value;
                    if (RaisingPropertyChangedEvent) RaisePropertyChanged("ActiveBuildMinorId");
                }
            }
        }

        String IConfigurationProfile.ActiveBuildMinorId
        {
            get { return _activeBuildMinorId; }
        }

        /// <summary>
        /// Gets or sets the executable file name override.
        /// </summary>
        public String ExecutableFileNameOverride
        {
            get { return _executableFileNameOverride; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                if (_executableFileNameOverride != value)
                {
                    _executableFileNameOverride = value;
                    if (RaisingPropertyChangedEvent) RaisePropertyChanged("ExecutableFileNameOverride");
                }
            }
        }

        String IConfigurationProfile.ExecutableFileNameOverride
        {
            get { return _executableFileNameOverride; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this profile is selectable.
        /// </summary>
        public Boolean Selectable
        {
            get { return _selectable; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                if (_selectable != value)
                {
                    _selectable = value;
                    if (RaisingPropertyChangedEvent) RaisePropertyChanged("Selectable");
                }
            }
        }

        Boolean IConfigurationProfile.Selectable
        {
            get { return _selectable; }
        }

        /// <summary>
        /// Gets or sets the list of dependency sync target profile IDs.
        /// </summary>
        public LockableList<String> DependencySyncList
        {
            get { return _dependencySyncList; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                if (!Object.ReferenceEquals(_dependencySyncList, value))
                {
                    _dependencySyncList = value;
                    if (RaisingPropertyChangedEvent) RaisePropertyChanged("DependencySyncList");

                    // The read-only proxy is rebuilt only when the list reference changes.
                    // Mutating the existing list in place is seen through the proxy, while a swap
                    // to a new list gets a fresh proxy. Collection setters skip the change notice
                    // when the same instance is assigned.
                    _dependencySyncListReadOnlyProxy =
                        DependencySyncListController.AsReadOnly(DependencySyncList);
                }
            }
        }

        /// <summary>
        /// Returns null until DependencySyncList has been assigned; the constructor's Reset always
        /// assigns it first.
        /// </summary>
        IReadOnlyList<String> IConfigurationProfile.DependencySyncList
        {
            get { return _dependencySyncListReadOnlyProxy; }
        }

        /// <summary>
        /// Gets or sets the list of required versions of products located on the users local machine.
        /// </summary>
        public LockableList<ConfigurationInstalledProductRequirement> InstalledProductRequirementList
        {
            get { return _installedProductRequirementList; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                if (!Object.ReferenceEquals(_installedProductRequirementList, value))
                {
                    _installedProductRequirementList = value;
                    if (RaisingPropertyChangedEvent) RaisePropertyChanged("InstalledProductRequirementList");

                    _installedProductRequirementListReadOnlyProxy =
                        InstalledProductRequirementListController.AsReadOnly(InstalledProductRequirementList);
                }
            }
        }

        IReadOnlyList<IConfigurationInstalledProductRequirement> IConfigurationProfile.InstalledProductRequirementList
        {
            get { return _installedProductRequirementListReadOnlyProxy; }
        }

        /// <summary>
        /// Gets or sets the list of required Perforce depots that must exist in order for this configuration profile to work.
        /// </summary>
        public LockableList<String> RequiredP4Depots
        {
            get { return _requiredP4Depots; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                if (!Object.ReferenceEquals(_requiredP4Depots, value))
                {
                    _requiredP4Depots = value;
                    if (RaisingPropertyChangedEvent) RaisePropertyChanged("RequiredP4Depots");

                    _requiredP4DepotsReadOnlyProxy =
                        RequiredP4DepotsController.AsReadOnly(RequiredP4Depots);
                }
            }
        }

        IReadOnlyList<String> IConfigurationProfile.RequiredP4Depots
        {
            get { return _requiredP4DepotsReadOnlyProxy; }
        }

        /// <summary>
        /// Gets or sets the list of sub profiles available for the tools.
        /// </summary>
        public LockableList<ConfigurationProfile> SubProfileList
        {
            get { return _subProfileList; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                if (!Object.ReferenceEquals(_subProfileList, value))
                {
                    _subProfileList = value;
                    if (RaisingPropertyChangedEvent) RaisePropertyChanged("SubProfileList");

                    _subProfileListReadOnlyProxy =
                        SubProfileListController.AsReadOnly(SubProfileList);
                }
            }
        }

        IReadOnlyList<IConfigurationProfile> IConfigurationProfile.SubProfileList
        {
            get { return _subProfileListReadOnlyProxy; }
        }

        /// <summary>
        /// Gets or sets the list of environment variables that should be applied.
        /// </summary>
        public LockableDictionary<String, String> EnvironmentVariables
        {
            get { return _environmentVariables; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                if (!Object.ReferenceEquals(_environmentVariables, value))
                {
                    _environmentVariables = value;
                    if (RaisingPropertyChangedEvent) RaisePropertyChanged("EnvironmentVariables");

                    _environmentVariablesReadOnlyProxy =
                        EnvironmentVariablesController.AsReadOnly(EnvironmentVariables);
                }
            }
        }

        IReadOnlyDictionary<String, String> IConfigurationProfile.EnvironmentVariables
        {
            get { return _environmentVariablesReadOnlyProxy; }
        }

        #endregion

        #region Controller Methods
        /// <summary>
        ///  Resets the state of the object by invoking the Reset Methods on all properties
        /// </summary>
        public virtual void Reset()
        {
            // Goes through the public setters, so it throws ObjectLockedException on a locked
            // profile and raises a change notification for each value that differs. It also leaves
            // ParentProfile and Tokenizer as they were.
            IdReset();
            ActiveBuildMajorIdReset();
            ActiveBuildMinorIdReset();
            ExecutableFileNameOverrideReset();
            SelectableReset();
            DependencySyncListReset();
            InstalledProductRequirementListReset();
            RequiredP4DepotsReset();
            SubProfileListReset();
            EnvironmentVariablesReset();
        }

        /// <summary>
        ///  Resets the Id property to its default value.
        /// </summary>
        public void IdReset()
        {
            this.Id = IdController.GetDefaultValue();
        }

        /// <summary>
        ///  Resets the ActiveBuildMajorId property to its default value.
        /// </summary>
        public void ActiveBuildMajorIdReset()
        {
            this.ActiveBuildMajorId = ActiveBuildMajorIdController.GetDefaultValue();
        }

        /// <summary>
        ///  Resets the ActiveBuildMinorId property to its default value.
        /// </summary>
        public void ActiveBuildMinorIdReset()
        {
            this.ActiveBuildMinorId = ActiveBuildMinorIdController.GetDefaultValue();
        }

        /// <summary>
        ///  Resets the ExecutableFileNameOverride property to its default value.
        /// </summary>
        public void ExecutableFileNameOverrideReset()
        {
            this.ExecutableFileNameOverride = ExecutableFileNameOverrideController.GetDefaultValue();
        }

        /// <summary>
        ///  Resets the Selectable property to its default value.
        /// </summary>
        public void SelectableReset()
        {
            this.Selectable = SelectableController.GetDefaultValue();
        }

        /// <summary>
        ///  Resets the DependencySyncList property to its default value.
        /// </summary>
        public void DependencySyncListReset()
        {
            this.DependencySyncList = DependencySyncListController.GetDefaultValue();
        }

        /// <summary>
        ///  Resets the InstalledProductRequirementList property to its default value.
        /// </summary>
        public void InstalledProductRequirementListReset()
        {
            this.InstalledProductRequirementList = InstalledProductRequirementListController.GetDefaultValue();
        }

        /// <summary>
        ///  Resets the RequiredP4Depots property to its default value.
        /// </summary>
        public void RequiredP4DepotsReset()
        {
            this.RequiredP4Depots = RequiredP4DepotsController.GetDefaultValue();
        }

        /// <summary>
        ///  Resets the SubProfileList property to its default value.
        /// </summary>
        public void SubProfileListReset()
        {
            this.SubProfileList = SubProfileListController.GetDefaultValue();
        }

        /// <summary>
        ///  Resets the EnvironmentVariables property to its default value.
        /// </summary>
        public void EnvironmentVariablesReset()
        {
            this.EnvironmentVariables = EnvironmentVariablesController.GetDefaultValue();
        }
        #endregion

        #region Shallow Copying Methods
        /// <summary>
        /// Copies the data from the object passed in into this instance.
        /// </summary>
        /// <param name="other">The object to copy the data from.</param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            ConfigurationProfile otherObject = other as ConfigurationProfile;

            if (otherObject != null)
            {
                this.Id = otherObject.Id;
                this.ActiveBuildMajorId = otherObject.ActiveBuildMajorId;
                this.ActiveBuildMinorId = otherObject.ActiveBuildMinorId;
                this.ExecutableFileNameOverride = otherObject.ExecutableFileNameOverride;
                this.Selectable = otherObject.Selectable;
                // Shares the same list instances with the source, so later edits to either
                // profile's collections show up in both. Lock on one profile also locks the
                // other's shared collections.
                this.DependencySyncList = otherObject.DependencySyncList;
                this.InstalledProductRequirementList = otherObject.InstalledProductRequirementList;
                this.RequiredP4Depots = otherObject.RequiredP4Depots;
                // Sub-profiles are shared by reference, and their ParentProfile links still point
                // at their original parent, not at this copy.
                this.SubProfileList = otherObject.SubProfileList;
                this.EnvironmentVariables = otherObject.EnvironmentVariables;
            }
        }

        /// <summary>
        /// Copies the data from the object passed in into this instance.
        /// </summary>
        /// <param name="other">The object to copy the data from.</param>
        public void ShallowCopyFrom(ConfigurationProfile other)
        {
            this.ShallowCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a shallow copy of this object.
        /// </summary>
        /// <returns>A new instance of the object that is a shallow copy of this instance.</returns>
        protected override DataObject ShallowCopyInternal()
        {
            ConfigurationProfile retval = new ConfigurationProfile();
            retval.ShallowCopyFrom(this);
            return retval;
        }

        /// <summary>
        /// Creates a shallow copy of this object.
        /// </summary>
        /// <returns>A new instance of the object that is a shallow copy of this instance.</returns>
        public ConfigurationProfile ShallowCopy()
        {
            return this.ShallowCopyInternal() as ConfigurationProfile;
        }
        #endregion

        #region Deep Copying Methods
        /// <summary>
        /// Copies the data from the object passed in into this instance.
        /// </summary>
        /// <param name="other">The object to copy the data from.</param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            // The target must be unlocked, since every setter below throws ObjectLockedException
            // on a locked instance. If the source is not a ConfigurationProfile, only the base
            // data is copied.
            base.DeepCopyFromInternal(other);
            ConfigurationProfile otherObject = other as ConfigurationProfile;
            if (otherObject != null)
            {
                this.Id = IdController.DeepCopy(otherObject.Id);
                this.ActiveBuildMajorId = ActiveBuildMajorIdController.DeepCopy(otherObject.ActiveBuildMajorId);
                this.ActiveBuildMinorId = ActiveBuildMinorIdController.DeepCopy(otherObject.ActiveBuildMinorId);
                this.ExecutableFileNameOverride = ExecutableFileNameOverrideController.DeepCopy(otherObject.ExecutableFileNameOverride);
                this.Selectable = SelectableController.DeepCopy(otherObject.Selectable);
                this.DependencySyncList =
                    DependencySyncListController.DeepCopy(otherObject.DependencySyncList);
                this.InstalledProductRequirementList =
                    InstalledProductRequirementListController.DeepCopy(otherObject.InstalledProductRequirementList);
                this.RequiredP4Depots =
                    RequiredP4DepotsController.DeepCopy(otherObject.RequiredP4Depots);
                // Deep-copied sub-profiles get no ParentProfile link from this code, so
                // inheritance through the Resolve methods does not reach this copy until the links
                // are rebuilt.
                this.SubProfileList =
                    SubProfileListController.DeepCopy(otherObject.SubProfileList);
                this.EnvironmentVariables =
                    EnvironmentVariablesController.DeepCopy(otherObject.EnvironmentVariables);
            }
        }

        /// <summary>
        /// Copies the data from the object passed in into this instance.
        /// </summary>
        /// <param name="other">The object to copy the data from.</param>
        public void DeepCopyFrom(ConfigurationProfile other)
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a deep copy of this object.
        /// </summary>
        /// <returns>A new instance of the object that is a deep copy of this instance.</returns>
        protected override DataObject DeepCopyInternal()
        {
            ConfigurationProfile retval = new ConfigurationProfile();
            retval.DeepCopyFrom(this);
            return retval;
        }

        /// <summary>
        /// Creates a deep copy of this object.
        /// </summary>
        /// <returns>A new instance of the object that is a deep copy of this instance.</returns>
        public ConfigurationProfile DeepCopy()
        {
            return this.DeepCopyInternal() as ConfigurationProfile;
        }
        #endregion

        #region Default State Check Methods
        /// <summary>
        /// Determines whether all the properties have default values.
        /// </summary>
        /// <returns>True if the properties have its default values; otherwise, false.</returns>
        public override bool InDefaultState()
        {
            return
                base.InDefaultState() &&
                this.IdInDefaultState() &&
                this.ActiveBuildMajorIdInDefaultState() &&
                this.ActiveBuildMinorIdInDefaultState() &&
                this.ExecutableFileNameOverrideInDefaultState() &&
                this.SelectableInDefaultState() &&
                this.DependencySyncListInDefaultState() &&
                this.InstalledProductRequirementListInDefaultState() &&
                this.RequiredP4DepotsInDefaultState() &&
                this.SubProfileListInDefaultState() &&
                this.EnvironmentVariablesInDefaultState();
        }

        /// <summary>
        /// Determines whether the Id property has the default value.
        /// </summary>
        /// <returns>True if the Id property has its default value; otherwise, false.</returns>
        public bool IdInDefaultState()
        {
            return IdController.InDefaultState(this.Id);
        }

        /// <summary>
        /// Determines whether the ActiveBuildMajorId property has the default value.
        /// </summary>
        /// <returns>True if the ActiveBuildMajorId property has its default value; otherwise, false.</returns>
        public bool ActiveBuildMajorIdInDefaultState()
        {
            return ActiveBuildMajorIdController.InDefaultState(this.ActiveBuildMajorId);
        }

        /// <summary>
        /// Determines whether the ActiveBuildMinorId property has the default value.
        /// </summary>
        /// <returns>True if the ActiveBuildMinorId property has its default value; otherwise, false.</returns>
        public bool ActiveBuildMinorIdInDefaultState()
        {
            return ActiveBuildMinorIdController.InDefaultState(this.ActiveBuildMinorId);
        }

        /// <summary>
        /// Determines whether the ExecutableFileNameOverride property has the default value.
        /// </summary>
        /// <returns>True if the ExecutableFileNameOverride property has its default value; otherwise, false.</returns>
        public bool ExecutableFileNameOverrideInDefaultState()
        {
            return ExecutableFileNameOverrideController.InDefaultState(this.ExecutableFileNameOverride);
        }

        /// <summary>
        /// Determines whether the Selectable property has the default value.
        /// </summary>
        /// <returns>True if the Selectable property has its default value; otherwise, false.</returns>
        public bool SelectableInDefaultState()
        {
            return SelectableController.InDefaultState(this.Selectable);
        }

        /// <summary>
        /// Determines whether the DependencySyncList property has the default value.
        /// </summary>
        /// <returns>True if the DependencySyncList property has its default value; otherwise, false.</returns>
        public bool DependencySyncListInDefaultState()
        {
            return DependencySyncListController.InDefaultState(this.DependencySyncList);
        }

        /// <summary>
        /// Determines whether the InstalledProductRequirementList property has the default value.
        /// </summary>
        /// <returns>True if the InstalledProductRequirementList property has its default value; otherwise, false.</returns>
        public bool InstalledProductRequirementListInDefaultState()
        {
            return InstalledProductRequirementListController.InDefaultState(this.InstalledProductRequirementList);
        }

        /// <summary>
        /// Determines whether the RequiredP4Depots property has the default value.
        /// </summary>
        /// <returns>True if the RequiredP4Depots property has its default value; otherwise, false.</returns>
        public bool RequiredP4DepotsInDefaultState()
        {
            return RequiredP4DepotsController.InDefaultState(this.RequiredP4Depots);
        }

        /// <summary>
        /// Determines whether the SubProfileList property has the default value.
        /// </summary>
        /// <returns>True if the SubProfileList property has its default value; otherwise, false.</returns>
        public bool SubProfileListInDefaultState()
        {
            return SubProfileListController.InDefaultState(this.SubProfileList);
        }

        /// <summary>
        /// Determines whether the EnvironmentVariables property has the default value.
        /// </summary>
        /// <returns>True if the EnvironmentVariables property has its default value; otherwise, false.</returns>
        public bool EnvironmentVariablesInDefaultState()
        {
            return EnvironmentVariablesController.InDefaultState(this.EnvironmentVariables);
        }
        #endregion

        #region Serialization Methods
        /// <summary>
        /// Deserializes data from an existing XML fragment to populate this instance.
        /// </summary>
        /// <param name="unparsed">The unparsed data loaded from the XML file.</param>
        public override void MetaDeserialize(XElement unparsed)
        {
            // Only elements present in the XML are applied; missing elements leave the current
            // values, normally the defaults set by the constructor. Element names must match those
            // written by MetaSerialize exactly, since lookup is case-sensitive.
            base.MetaDeserialize(unparsed);

            XElement idElement = unparsed.Element("Id");
            if (idElement != null)
            {
                this.Id = IdController.MetaDeserialize(idElement);
            }

            XElement activeBuildMajorIdElement = unparsed.Element("ActiveBuildMajorId");
            if (activeBuildMajorIdElement != null)
            {
                this.ActiveBuildMajorId = ActiveBuildMajorIdController.MetaDeserialize(activeBuildMajorIdElement);
            }

            XElement activeBuildMinorIdElement = unparsed.Element("ActiveBuildMinorId");
            if (activeBuildMinorIdElement != null)
            {
                this.ActiveBuildMinorId = ActiveBuildMinorIdController.MetaDeserialize(activeBuildMinorIdElement);
            }

            XElement executableFileNameOverrideElement = unparsed.Element("ExecutableFileNameOverride");
            if (executableFileNameOverrideElement != null)
            {
                this.ExecutableFileNameOverride = ExecutableFileNameOverrideController.MetaDeserialize(executableFileNameOverrideElement);
            }

            XElement selectableElement = unparsed.Element("Selectable");
            if (selectableElement != null)
            {
                this.Selectable = SelectableController.MetaDeserialize(selectableElement);
            }

            XElement dependencySyncListElement = unparsed.Element("DependencySyncList");
            if (dependencySyncListElement != null)
            {
                this.DependencySyncList =
                    DependencySyncListController.MetaDeserialize(dependencySyncListElement);
            }

            XElement installedProductRequirementListElement = unparsed.Element("InstalledProductRequirementList");
            if (installedProductRequirementListElement != null)
            {
                this.InstalledProductRequirementList =
                    InstalledProductRequirementListController.MetaDeserialize(installedProductRequirementListElement);
            }

            XElement requiredP4DepotsElement = unparsed.Element("RequiredP4Depots");
            if (requiredP4DepotsElement != null)
            {
                this.RequiredP4Depots =
                    RequiredP4DepotsController.MetaDeserialize(requiredP4DepotsElement);
            }

            XElement subProfileListElement = unparsed.Element("SubProfileList");
            if (subProfileListElement != null)
            {
                this.SubProfileList =
                    SubProfileListController.MetaDeserialize(subProfileListElement);
            }

            XElement environmentVariablesElement = unparsed.Element("EnvironmentVariables");
            if (environmentVariablesElement != null)
            {
                this.EnvironmentVariables =
                    EnvironmentVariablesController.MetaDeserialize(environmentVariablesElement);
            }
        }

        /// <summary>
        /// Creates an xml fragment representing this object.
        /// </summary>
        /// <param name="serializeDefaultValues">Value indicating whether to force default values to be serialized</param>
        /// <param name="indentation">Value indicating the number of indentations to apply to the serialized fragment</param>
        /// <returns>A new XElement representing this object's data.</returns>
        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement retval = base.MetaSerialize(serializeDefaultValues, indentation);

            // This fixed string is written as both the element name and the "type" attribute.
            // Create relies on them matching when it reads a file back.
            retval.Name = "LORVIVIO__TechArt__Launcher__ConfigurationProfile";
            retval.SetAttributeValue("type", "LORVIVIO__TechArt__Launcher__ConfigurationProfile");

            // Properties at their default value are left out unless serializeDefaultValues is
            // true. On load, each omitted property keeps its constructor default, so the round
            // trip is lossless only while controller defaults stay unchanged.
            if (!this.IdInDefaultState() || (serializeDefaultValues == true))
            {
                XElement idSerialisedElem =
                    IdController.MetaSerialize(this.Id, serializeDefaultValues, indentation + 1);
                // A controller may return null for a value it does not write; nothing is added in
                // that case.
                if (idSerialisedElem != null)
                {
                    idSerialisedElem.Name = "Id";
                    retval.Add(idSerialisedElem);
                }
            }

            if (!this.ActiveBuildMajorIdInDefaultState() || (serializeDefaultValues == true))
            {
                XElement activeBuildMajorIdSerialisedElem =
                    ActiveBuildMajorIdController.MetaSerialize(this.ActiveBuildMajorId, serializeDefaultValues, indentation + 1);
                if (activeBuildMajorIdSerialisedElem != null)
                {
                    activeBuildMajorIdSerialisedElem.Name = "ActiveBuildMajorId";
                    retval.Add(activeBuildMajorIdSerialisedElem);
                }
            }

            if (!this.ActiveBuildMinorIdInDefaultState() || (serializeDefaultValues == true))
            {
                XElement activeBuildMinorIdSerialisedElem =
                    ActiveBuildMinorIdController.MetaSerialize(this.ActiveBuildMinorId, serializeDefaultValues, indentation + 1);
                if (activeBuildMinorIdSerialisedElem != null)
                {
                    activeBuildMinorIdSerialisedElem.Name = "ActiveBuildMinorId";
                    retval.Add(activeBuildMinorIdSerialisedElem);
                }
            }

            if (!this.ExecutableFileNameOverrideInDefaultState() || (serializeDefaultValues == true))
            {
                XElement executableFileNameOverrideSerialisedElem =
                    ExecutableFileNameOverrideController.MetaSerialize(this.ExecutableFileNameOverride, serializeDefaultValues, indentation + 1);
                if (executableFileNameOverrideSerialisedElem != null)
                {
                    executableFileNameOverrideSerialisedElem.Name = "ExecutableFileNameOverride";
                    retval.Add(executableFileNameOverrideSerialisedElem);
                }
            }

            if (!this.SelectableInDefaultState() || (serializeDefaultValues == true))
            {
                XElement selectableSerialisedElem =
                    SelectableController.MetaSerialize(this.Selectable, serializeDefaultValues, indentation + 1);
                if (selectableSerialisedElem != null)
                {
                    selectableSerialisedElem.Name = "Selectable";
                    retval.Add(selectableSerialisedElem);
                }
            }

            if (!this.DependencySyncListInDefaultState() || (serializeDefaultValues == true))
            {
                XElement dependencySyncListSerialisedElem =
                    DependencySyncListController.MetaSerialize(this.DependencySyncList, serializeDefaultValues, indentation + 1);
                if (dependencySyncListSerialisedElem != null)
                {
                    dependencySyncListSerialisedElem.Name = "DependencySyncList";
                    retval.Add(dependencySyncListSerialisedElem);
                }
            }

            if (!this.InstalledProductRequirementListInDefaultState() || (serializeDefaultValues == true))
            {
                XElement installedProductRequirementListSerialisedElem =
                    InstalledProductRequirementListController.MetaSerialize(this.InstalledProductRequirementList, serializeDefaultValues, indentation + 1);
                if (installedProductRequirementListSerialisedElem != null)
                {
                    installedProductRequirementListSerialisedElem.Name = "InstalledProductRequirementList";
                    retval.Add(installedProductRequirementListSerialisedElem);
                }
            }

            if (!this.RequiredP4DepotsInDefaultState() || (serializeDefaultValues == true))
            {
                XElement requiredP4DepotsSerialisedElem =
                    RequiredP4DepotsController.MetaSerialize(this.RequiredP4Depots, serializeDefaultValues, indentation + 1);
                if (requiredP4DepotsSerialisedElem != null)
                {
                    requiredP4DepotsSerialisedElem.Name = "RequiredP4Depots";
                    retval.Add(requiredP4DepotsSerialisedElem);
                }
            }

            if (!this.SubProfileListInDefaultState() || (serializeDefaultValues == true))
            {
                XElement subProfileListSerialisedElem =
                    SubProfileListController.MetaSerialize(this.SubProfileList, serializeDefaultValues, indentation + 1);
                if (subProfileListSerialisedElem != null)
                {
                    subProfileListSerialisedElem.Name = "SubProfileList";
                    retval.Add(subProfileListSerialisedElem);
                }
            }

            if (!this.EnvironmentVariablesInDefaultState() || (serializeDefaultValues == true))
            {
                XElement environmentVariablesSerialisedElem =
                    EnvironmentVariablesController.MetaSerialize(this.EnvironmentVariables, serializeDefaultValues, indentation + 1);
                if (environmentVariablesSerialisedElem != null)
                {
                    environmentVariablesSerialisedElem.Name = "EnvironmentVariables";
                    retval.Add(environmentVariablesSerialisedElem);
                }
            }

            return retval;
        }
        #endregion

        #region State Methods
        /// <summary>
        /// Sets the locked state for this object, and all sub objects to avoid any future changes.
        /// </summary>
        public override void Lock()
        {
            // Base Lock runs first so the setters reject changes before the contained collections
            // and sub-profiles are locked. ParentProfile and Tokenizer stay writable, since
            // neither setter checks IsLocked.
            base.Lock();
            IdController.Lock(this.Id);
            ActiveBuildMajorIdController.Lock(this.ActiveBuildMajorId);
            ActiveBuildMinorIdController.Lock(this.ActiveBuildMinorId);
            ExecutableFileNameOverrideController.Lock(this.ExecutableFileNameOverride);
            SelectableController.Lock(this.Selectable);
            DependencySyncListController.Lock(this.DependencySyncList);
            InstalledProductRequirementListController.Lock(this.InstalledProductRequirementList);
            RequiredP4DepotsController.Lock(this.RequiredP4Depots);
            SubProfileListController.Lock(this.SubProfileList);
            EnvironmentVariablesController.Lock(this.EnvironmentVariables);
        }

        /// <summary>
        /// Returns an immutable version of this object.
        /// </summary>
        /// <returns>An immutable data object populated with data from this object.</returns>
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Wraps this instance in a read-only view.
            return new ReadOnlyConfigurationProfile(this);
        }

        /// <summary>
        /// Returns an immutable version of this object.
        /// </summary>
        /// <returns>An immutable data object populated with data from this object.</returns>
        public ReadOnlyConfigurationProfile ToReadOnly()
        {
            return this.ToReadOnlyInternal() as ReadOnlyConfigurationProfile;
        }
        #endregion

        #region Hashable Methods
        /// <summary>
        /// Appends this instance to a supplied HashStream.
        /// </summary>
        /// <param name="hashStream">Hash stream to apply this instance to.</param>
        public override void Hash(HashStream hashStream)
        {
            // The hash is fed in a fixed property order, so reordering these calls changes every
            // stored hash. ParentProfile and Tokenizer do not contribute, so inherited values do
            // not affect a profile's hash.
            base.Hash(hashStream);
            IdController.Hash(this.Id, hashStream);
            ActiveBuildMajorIdController.Hash(this.ActiveBuildMajorId, hashStream);
            ActiveBuildMinorIdController.Hash(this.ActiveBuildMinorId, hashStream);
            ExecutableFileNameOverrideController.Hash(this.ExecutableFileNameOverride, hashStream);
            SelectableController.Hash(this.Selectable, hashStream);
            DependencySyncListController.Hash(this.DependencySyncList, hashStream);
            InstalledProductRequirementListController.Hash(this.InstalledProductRequirementList, hashStream);
            RequiredP4DepotsController.Hash(this.RequiredP4Depots, hashStream);
            // Sub-profiles are part of the hash, so changing any descendant changes this profile's
            // hash.
            SubProfileListController.Hash(this.SubProfileList, hashStream);
            EnvironmentVariablesController.Hash(this.EnvironmentVariables, hashStream);
        }
        #endregion

        #region Static Controller Methods

        /// <summary>
        /// Loads an XML file and deserializes its root element as a profile. The fileFormat
        /// argument is not read here; the file is always parsed as XML. Stamping the root's own
        /// name into its "type" attribute before deserializing lets a file whose root lacks a
        /// "type" attribute still resolve, because MetaSerialize writes the same string as both
        /// element name and type.
        /// </summary>
        public static ConfigurationProfile Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<ConfigurationProfile, ConfigurationProfile> controller =
                new DataControllerObject<ConfigurationProfile, ConfigurationProfile>();

            XDocument doc = XDocument.Load(filePath);
            // Overwrites any existing "type" attribute with the root element name, so a mismatched
            // attribute in the file is ignored in favor of the element name.
            doc.Root.SetAttributeValue("type", doc.Root.Name);
            return controller.MetaDeserialize(doc.Root);
        }
        #endregion // Static Controller Methods

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public ConfigurationProfile()
        {
            // Ensures every collection field and read-only proxy is populated before any other
            // method runs.
            this.Reset();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public ConfigurationProfile(ConfigurationProfile other)
            : this()
        {
            // Reset from this() runs first, so collections start at defaults before being replaced
            // by copies of other's. Passing null leaves a default profile, assuming the base copy
            // accepts null.
            this.DeepCopyFromInternal(other);
        }
        #endregion

        /// <summary>
        /// Returns every profile below this one in depth-first pre-order: each child comes before
        /// its own descendants, then its next sibling. This profile itself is excluded. A profile
        /// that appears in its own subtree would recurse until the stack overflows.
        /// </summary>
        public IReadOnlyCollection<ConfigurationProfile> GetDescendentProfiles()
        {
            List<ConfigurationProfile> descendents = new List<ConfigurationProfile>();

            // Throws if SubProfileList is null. Reset normally assigns the controller's default
            // instead.
            foreach (ConfigurationProfile child in this.SubProfileList)
            {
                descendents.Add(child);
                descendents.AddRange(child.GetDescendentProfiles());
            }

            return descendents;
        }

        /// <summary>
        /// Returns this profile's major build ID, or the nearest ancestor's when this one is null
        /// or empty. Unlike ResolveExecutableFileNameOverride, an empty string here always falls
        /// through to the parent. Returns an empty string when no profile in the chain sets a
        /// value.
        /// </summary>
        public String ResolveActiveBuildMajorId()
        {
            if (!String.IsNullOrEmpty(this.ActiveBuildMajorId))
            {
                return this.ActiveBuildMajorId;
            }

            return (this.ParentProfile != null ? this.ParentProfile.ResolveActiveBuildMajorId() : String.Empty);
        }

        /// <summary>
        /// Same inheritance rule as ResolveActiveBuildMajorId: a null or empty value defers to the
        /// parent, and the root yields an empty string.
        /// </summary>
        public String ResolveActiveBuildMinorId()
        {
            if (!String.IsNullOrEmpty(this.ActiveBuildMinorId))
            {
                return this.ActiveBuildMinorId;
            }

            return (this.ParentProfile != null ? this.ParentProfile.ResolveActiveBuildMinorId() : String.Empty);
        }

        /// <summary>
        /// Collects this profile's sync targets, detokenized, followed by every ancestor's, nearest
        /// first. Entries are not deduplicated, so a target listed by both a child and its parent
        /// appears twice. Detokenizing uses this profile's Tokenizer, so it must be set, or each
        /// entry will throw a NullReferenceException.
        /// </summary>
        public IReadOnlyCollection<String> ResolveDependencySyncList()
        {
            List<String> dependencySyncList = new List<string>();
            foreach (String dependency in this.DependencySyncList)
            {
                // Each level detokenizes with its own Tokenizer. The Tokenizer setter pushes the
                // same instance up to every ancestor, so setting it on the leaf covers the whole
                // chain.
                dependencySyncList.Add(this.Tokenizer.Detokenize(dependency, false));
            }

            if (this.ParentProfile != null)
            {
                // Parent entries are appended after this profile's, so callers scanning in order
                // see the most specific targets first.
                dependencySyncList.AddRange(this.ParentProfile.ResolveDependencySyncList());
            }
            
            return dependencySyncList;
        }

        /// <summary>
        /// Same shape as ResolveDependencySyncList: this profile's depots first, then each
        /// ancestor's, detokenized, with duplicates kept.
        /// </summary>
        public IReadOnlyCollection<String> ResolveRequiredP4Depots()
        {
            List<String> requiredP4Depots = new List<string>();
            foreach (String p4Depot in this.RequiredP4Depots)
            {
                requiredP4Depots.Add(this.Tokenizer.Detokenize(p4Depot, false));
            }

            if (this.ParentProfile != null)
            {
                requiredP4Depots.AddRange(this.ParentProfile.ResolveRequiredP4Depots());
            }

            return requiredP4Depots;
        }

        /// <summary>
        /// Builds the merged variable set from the root down, so a child's value for a key replaces
        /// its parent's. Example: parent has PATH=a and X=1, child has X=2, giving PATH=a and X=2.
        /// Keys are compared case-sensitively by the default string comparer.
        /// </summary>
        public Dictionary<String, String> ResolveEnvironmentVariables()
        {
            Dictionary<String, String> environmentVariables = new Dictionary<string, string>();
            // Parent variables are inserted first so the child loop below can overwrite them. If
            // an ancestor's dictionary is null, that ancestor and everything above it are skipped.
            if (this.ParentProfile != null && this.ParentProfile.EnvironmentVariables != null)
            {
                foreach (KeyValuePair<String, String> parentVariable in this.ParentProfile.ResolveEnvironmentVariables())
                {
                    // Parent values arrive already detokenized by the parent's own call, so they
                    // are not detokenized a second time.
                    environmentVariables[parentVariable.Key] = parentVariable.Value;
                }
            }

            if (this.EnvironmentVariables != null)
            {
                foreach (KeyValuePair<String, String> variable in this.EnvironmentVariables)
                {
                    // Only values are detokenized; keys are used exactly as stored.
                    environmentVariables[variable.Key] = this.Tokenizer.Detokenize(variable.Value, false);
                }
            }

            return environmentVariables;
        }

        /// <summary>
        /// Walks up the parent chain until a profile has a non-default override. "Default" is
        /// decided by the controller, so an empty string counts as a real override only if the
        /// controller treats it as different from its null default. When no ancestor sets one, the
        /// result is an empty string, not null.
        /// </summary>
        public String ResolveExecutableFileNameOverride()
        {
            if (this.ExecutableFileNameOverrideInDefaultState())
            {
                if (this.ParentProfile != null)
                {
                    return this.ParentProfile.ResolveExecutableFileNameOverride();
                }
                else
                {
                    return String.Empty;
                }
            }

            return this.ExecutableFileNameOverride;
        }

        /// <summary>
        /// Copies this profile's requirements, then appends every ancestor's, nearest first.
        /// Entries are the same objects held by the profiles, not copies, and no merging happens
        /// when a child and a parent name the same product. Throws if
        /// InstalledProductRequirementList is null, because the List constructor rejects a null
        /// source.
        /// </summary>
        public IReadOnlyCollection<ConfigurationInstalledProductRequirement> ResolveInstalledProductRequirements()
        {
            List<ConfigurationInstalledProductRequirement> requirements = 
                new List<ConfigurationInstalledProductRequirement>(this.InstalledProductRequirementList);

            if (this.ParentProfile != null)
            {
                requirements.AddRange(this.ParentProfile.ResolveInstalledProductRequirements());
            }

            return requirements;
        }
    } // ConfigurationProfile
}
