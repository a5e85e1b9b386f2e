/*
 * Holds an editable launcher profile for Autodesk tools: four path strings, a list of property
 * overrides and a list of plugin paths, layered over an optional parent profile from the
 * ConfigurationProfile base. Each field pairs a backing value with a static data controller.
 * Reset, copy, default check, XML serialization, lock and hash all walk the six fields in the same
 * fixed order and hand per-value work to those controllers. Setters throw once the profile is
 * locked and raise change events only on a real change. The Resolve methods read the parent chain:
 * a null scalar inherits from the parent, and lists are merged across ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.Configuration;
using LORVIVIO.TechArt.Launcher.Exceptions;

namespace LORVIVIO.TechArt.Launcher.Autodesk
{
    public class AutodeskConfigurationProfile :
        ConfigurationProfile,
        IAutodeskConfigurationProfile,
        IDeepCopyable<AutodeskConfigurationProfile>,
        IShallowCopyable<AutodeskConfigurationProfile>
    {
        /// <summary>
        /// All six properties use this setter pattern: a locked profile throws
        /// ObjectLockedException before any comparison, and the event fires only when the new value
        /// differs, so assigning the current value does nothing.
        /// </summary>
        public string ProjectStartupScriptFilePath
        {
            get => _projectStartupScriptFilePath;
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();
                if (_projectStartupScriptFilePath != value)
                {
                    _projectStartupScriptFilePath = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged(nameof(ProjectStartupScriptFilePath));
                }
            }
        }
        /// <summary>
        /// This explicit interface member reads the backing field directly, which is how
        /// ReadOnlyAutodeskConfigurationProfile exposes values without the editable setters.
        /// </summary>
        string IAutodeskConfigurationProfile.ProjectStartupScriptFilePath => _projectStartupScriptFilePath;
        private string _projectStartupScriptFilePath;
        /// <summary>
        /// There is one controller per field, shared by every instance; it supplies that field's
        /// default, copy, default check, serialization, lock and hash behaviour.
        /// </summary>
        static readonly DataControllerString ProjectStartupScriptFilePathController =
            new DataControllerString(null);

        public string TechArtStartupScriptFilePath
        {
            get => _techArtStartupScriptFilePath;
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();
                if (_techArtStartupScriptFilePath != value)
                {
                    _techArtStartupScriptFilePath = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged(nameof(TechArtStartupScriptFilePath));
                }
            }
        }
        string IAutodeskConfigurationProfile.TechArtStartupScriptFilePath => _techArtStartupScriptFilePath;
        private string _techArtStartupScriptFilePath;
        static readonly DataControllerString TechArtStartupScriptFilePathController =
            new DataControllerString(null);

        public string AssemblyPath
        {
            get => _assemblyPath;
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();
                if (_assemblyPath != value)
                {
                    _assemblyPath = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged(nameof(AssemblyPath));
                }
            }
        }
        string IAutodeskConfigurationProfile.AssemblyPath => _assemblyPath;
        private string _assemblyPath;
        static readonly DataControllerString AssemblyPathController =
            new DataControllerString(null);

        public string UserConfigurationPath
        {
            get => _userConfigurationPath;
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();
                if (_userConfigurationPath != value)
                {
                    _userConfigurationPath = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged(nameof(UserConfigurationPath));
                }
            }
        }
        string IAutodeskConfigurationProfile.UserConfigurationPath => _userConfigurationPath;
        private string _userConfigurationPath;
        static readonly DataControllerString UserConfigurationPathController =
            new DataControllerString(null);

        /// <summary>
        /// Lists are compared by reference here, so changing the contents of the current list never
        /// reaches this setter; only assigning a different instance does.
        /// </summary>
        public LockableList<string> PropertyOverrideList
        {
            get => _propertyOverrideList;
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();
                if (_propertyOverrideList != value)
                {
                    _propertyOverrideList = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged(nameof(PropertyOverrideList));
                    // The read-only proxy is rebuilt after the event is raised, so a handler that
                    // reads PropertyOverrideList through IAutodeskConfigurationProfile during the
                    // event still gets the proxy of the previous list.
                    _propertyOverrideListReadOnlyProxy =
                        PropertyOverrideListController.AsReadOnly(PropertyOverrideList);
                }
            }
        }

        /// <summary>
        /// Returns the proxy cached by the setter, not the LockableList itself, so interface
        /// callers only get an IReadOnlyList view.
        /// </summary>
        IReadOnlyList<string> IAutodeskConfigurationProfile.PropertyOverrideList =>
            _propertyOverrideListReadOnlyProxy;

        private LockableList<string> _propertyOverrideList;
        /// <summary>
        /// This stays in step with _propertyOverrideList only because every assignment goes through
        /// the property setter; writing the list field directly would leave this proxy on the old
        /// list.
        /// </summary>
        private IReadOnlyList<string> _propertyOverrideListReadOnlyProxy;
        static readonly DataControllerList<string, string> PropertyOverrideListController =
            new DataControllerList<string, string>(new DataControllerString(null));

        public LockableList<string> PluginPathList
        {
            get => _pluginPathList;
            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();
                if (_pluginPathList != value)
                {
                    _pluginPathList = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged(nameof(PluginPathList));
                    _pluginPathListReadOnlyProxy =
                        PluginPathListController.AsReadOnly(PluginPathList);
                }
            }
        }
        IReadOnlyList<string> IAutodeskConfigurationProfile.PluginPathList => _pluginPathListReadOnlyProxy;
        private LockableList<string> _pluginPathList;
        /// <summary>
        /// Paired with _pluginPathList in the same way, and kept current only by the PluginPathList
        /// setter.
        /// </summary>
        private IReadOnlyList<string> _pluginPathListReadOnlyProxy;
        static readonly DataControllerList<string, string> PluginPathListController =
            new DataControllerList<string, string>(new DataControllerString(null));

        /// <summary>
        /// Resets the base state first, then sets each field to its controller default. Because the
        /// fields are assigned through their setters, calling this on a locked profile throws
        /// ObjectLockedException, and change events fire for each field whose value actually
        /// changes.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ProjectStartupScriptFilePathReset();
            TechArtStartupScriptFilePathReset();
            AssemblyPathReset();
            UserConfigurationPathReset();
            PropertyOverrideListReset();
            PluginPathListReset();
        }

        public void ProjectStartupScriptFilePathReset() => ProjectStartupScriptFilePath = ProjectStartupScriptFilePathController.GetDefaultValue();

        public void TechArtStartupScriptFilePathReset() => TechArtStartupScriptFilePath = TechArtStartupScriptFilePathController.GetDefaultValue();

        public void AssemblyPathReset() => AssemblyPath = AssemblyPathController.GetDefaultValue();

        public void UserConfigurationPathReset() => UserConfigurationPath = UserConfigurationPathController.GetDefaultValue();

        public void PropertyOverrideListReset() => PropertyOverrideList = PropertyOverrideListController.GetDefaultValue();

        public void PluginPathListReset() => PluginPathList = PluginPathListController.GetDefaultValue();

        /// <summary>
        /// Copies field values as they are, so both profiles end up holding the same
        /// PropertyOverrideList and PluginPathList instances, and a later edit to either list shows
        /// through both. If other is not an AutodeskConfigurationProfile, only the base part is
        /// copied.
        /// </summary>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            if (other is AutodeskConfigurationProfile autodeskConfigurationProfile)
            {
                ProjectStartupScriptFilePath = autodeskConfigurationProfile.ProjectStartupScriptFilePath;
                TechArtStartupScriptFilePath = autodeskConfigurationProfile.TechArtStartupScriptFilePath;
                AssemblyPath = autodeskConfigurationProfile.AssemblyPath;
                UserConfigurationPath = autodeskConfigurationProfile.UserConfigurationPath;
                PropertyOverrideList = autodeskConfigurationProfile.PropertyOverrideList;
                PluginPathList = autodeskConfigurationProfile.PluginPathList;
            }
        }

        public void ShallowCopyFrom(AutodeskConfigurationProfile other) => ShallowCopyFromInternal(other);

        /// <summary>
        /// Starts from a freshly reset instance and copies into it, so the copy goes through the
        /// same setters and events as any other assignment.
        /// </summary>
        protected override DataObject ShallowCopyInternal()
        {
            AutodeskConfigurationProfile autodeskConfigurationProfile = new AutodeskConfigurationProfile();
            autodeskConfigurationProfile.ShallowCopyFrom(this);
            return autodeskConfigurationProfile;
        }

        public AutodeskConfigurationProfile ShallowCopy() => ShallowCopyInternal() as AutodeskConfigurationProfile;

        /// <summary>
        /// Each value goes through its field controller's DeepCopy before it is assigned, instead
        /// of being shared as in ShallowCopyFromInternal.
        /// </summary>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            if (other is AutodeskConfigurationProfile autodeskConfigurationProfile)
            {
                ProjectStartupScriptFilePath =
                    ProjectStartupScriptFilePathController.DeepCopy(autodeskConfigurationProfile.ProjectStartupScriptFilePath);
                TechArtStartupScriptFilePath =
                    TechArtStartupScriptFilePathController.DeepCopy(autodeskConfigurationProfile.TechArtStartupScriptFilePath);
                AssemblyPath = AssemblyPathController.DeepCopy(autodeskConfigurationProfile.AssemblyPath);
                UserConfigurationPath =
                    UserConfigurationPathController.DeepCopy(autodeskConfigurationProfile.UserConfigurationPath);
                PropertyOverrideList =
                    PropertyOverrideListController.DeepCopy(autodeskConfigurationProfile.PropertyOverrideList);
                PluginPathList =
                    PluginPathListController.DeepCopy(autodeskConfigurationProfile.PluginPathList);
            }
        }

        public void DeepCopyFrom(AutodeskConfigurationProfile other) => DeepCopyFromInternal(other);

        protected override DataObject DeepCopyInternal()
        {
            AutodeskConfigurationProfile autodeskConfigurationProfile = new AutodeskConfigurationProfile();
            autodeskConfigurationProfile.DeepCopyFrom(this);
            return autodeskConfigurationProfile;
        }

        public AutodeskConfigurationProfile DeepCopy() => DeepCopyInternal() as AutodeskConfigurationProfile;

        /// <summary>
        /// True only when the base and all six fields match their controller defaults; the
        /// &amp;&amp; chain stops at the first field that differs.
        /// </summary>
        public override bool InDefaultState() =>
            base.InDefaultState() &&
            ProjectStartupScriptFilePathInDefaultState() &&
            TechArtStartupScriptFilePathInDefaultState() &&
            AssemblyPathInDefaultState() &&
            UserConfigurationPathInDefaultState() &&
            PropertyOverrideListInDefaultState() &&
            PluginPathListInDefaultState();

        public bool ProjectStartupScriptFilePathInDefaultState() =>
            ProjectStartupScriptFilePathController.InDefaultState(ProjectStartupScriptFilePath);

        public bool TechArtStartupScriptFilePathInDefaultState() =>
            TechArtStartupScriptFilePathController.InDefaultState(TechArtStartupScriptFilePath);

        public bool AssemblyPathInDefaultState() =>
            AssemblyPathController.InDefaultState(AssemblyPath);

        public bool UserConfigurationPathInDefaultState() =>
            UserConfigurationPathController.InDefaultState(UserConfigurationPath);

        public bool PropertyOverrideListInDefaultState() =>
            PropertyOverrideListController.InDefaultState(PropertyOverrideList);

        public bool PluginPathListInDefaultState() =>
            PluginPathListController.InDefaultState(PluginPathList);

        /// <summary>
        /// Only elements present in the XML replace values; a missing element leaves the field as
        /// it was, which for a new instance is the value set by Reset. Child elements are looked up
        /// by property name, the same names MetaSerialize writes.
        /// </summary>
        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);
            XElement projectStartupScriptFilePath = unparsed.Element(nameof(ProjectStartupScriptFilePath));
            if (projectStartupScriptFilePath != null)
                ProjectStartupScriptFilePath = ProjectStartupScriptFilePathController.MetaDeserialize(projectStartupScriptFilePath);

            XElement techArtStartupScriptFilePath = unparsed.Element(nameof(TechArtStartupScriptFilePath));
            if (techArtStartupScriptFilePath != null)
                TechArtStartupScriptFilePath = TechArtStartupScriptFilePathController.MetaDeserialize(techArtStartupScriptFilePath);

            XElement assemblyPath = unparsed.Element(nameof(AssemblyPath));
            if (assemblyPath != null)
                AssemblyPath = AssemblyPathController.MetaDeserialize(assemblyPath);

            XElement userConfigurationPath = unparsed.Element(nameof(UserConfigurationPath));
            if (userConfigurationPath != null)
                UserConfigurationPath = UserConfigurationPathController.MetaDeserialize(userConfigurationPath);

            XElement propertyOverrideList = unparsed.Element(nameof(PropertyOverrideList));
            if (propertyOverrideList != null)
                PropertyOverrideList = PropertyOverrideListController.MetaDeserialize(propertyOverrideList);

            XElement pluginPathList = unparsed.Element(nameof(PluginPathList));
            if (pluginPathList != null)
                PluginPathList = PluginPathListController.MetaDeserialize(pluginPathList);
        }

        /// <summary>
        /// Writes a field as a child element only when it differs from its default, unless
        /// serializeDefaultValues forces all of them out. Children are nested one indentation level
        /// deeper than the profile element.
        /// </summary>
        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement serialized = base.MetaSerialize(serializeDefaultValues, indentation);
            // The element name and the type attribute carry the same string; Create copies a
            // loaded root's name into its type attribute to match this shape.
            serialized.Name = "LORVIVIO__TechArt__Launcher__Autodesk__AutodeskConfigurationProfile";
            serialized.SetAttributeValue("type", "LORVIVIO__TechArt__Launcher__Autodesk__AutodeskConfigurationProfile");
            if (!ProjectStartupScriptFilePathInDefaultState() || serializeDefaultValues)
            {
                XElement projectStartupScriptFilePath = ProjectStartupScriptFilePathController.MetaSerialize(
                    ProjectStartupScriptFilePath, serializeDefaultValues, indentation + 1u);
                // The controller may return null, and then no element is added for this field,
                // even when serializeDefaultValues is true.
                if (projectStartupScriptFilePath != null)
                {
                    // Renamed to the property name so that MetaDeserialize finds it with
                    // Element(nameof(...)).
                    projectStartupScriptFilePath.Name = nameof(ProjectStartupScriptFilePath);
                    serialized.Add(projectStartupScriptFilePath);
                }
            }

            if (!TechArtStartupScriptFilePathInDefaultState() || serializeDefaultValues)
            {
                XElement techArtStartupScriptFilePath = TechArtStartupScriptFilePathController.MetaSerialize(
                    TechArtStartupScriptFilePath, serializeDefaultValues, indentation + 1u);
                if (techArtStartupScriptFilePath != null)
                {
                    techArtStartupScriptFilePath.Name = nameof(TechArtStartupScriptFilePath);
                    serialized.Add(techArtStartupScriptFilePath);
                }
            }

            if (!AssemblyPathInDefaultState() || serializeDefaultValues)
            {
                XElement assemblyPath = AssemblyPathController.MetaSerialize(
                    AssemblyPath, serializeDefaultValues, indentation + 1u);
                if (assemblyPath != null)
                {
                    assemblyPath.Name = nameof(AssemblyPath);
                    serialized.Add(assemblyPath);
                }
            }

            if (!UserConfigurationPathInDefaultState() || serializeDefaultValues)
            {
                XElement userConfigurationPath = UserConfigurationPathController.MetaSerialize(
                    UserConfigurationPath, serializeDefaultValues, indentation + 1u);
                if (userConfigurationPath != null)
                {
                    userConfigurationPath.Name = nameof(UserConfigurationPath);
                    serialized.Add(userConfigurationPath);
                }
            }

            if (!PropertyOverrideListInDefaultState() || serializeDefaultValues)
            {
                XElement propertyOverrideList = PropertyOverrideListController.MetaSerialize(
                    PropertyOverrideList, serializeDefaultValues, indentation + 1u);
                if (propertyOverrideList != null)
                {
                    propertyOverrideList.Name = nameof(PropertyOverrideList);
                    serialized.Add(propertyOverrideList);
                }
            }

            if (!PluginPathListInDefaultState() || serializeDefaultValues)
            {
                XElement pluginPathList = PluginPathListController.MetaSerialize(
                    PluginPathList, serializeDefaultValues, indentation + 1u);
                if (pluginPathList != null)
                {
                    pluginPathList.Name = nameof(PluginPathList);
                    serialized.Add(pluginPathList);
                }
            }

            return serialized;
        }

        /// <summary>
        /// Locks the base state, then passes each field's current value to its controller's Lock,
        /// in the same field order as the other per-field operations.
        /// </summary>
        public override void Lock()
        {
            base.Lock();
            ProjectStartupScriptFilePathController.Lock(ProjectStartupScriptFilePath);
            TechArtStartupScriptFilePathController.Lock(TechArtStartupScriptFilePath);
            AssemblyPathController.Lock(AssemblyPath);
            UserConfigurationPathController.Lock(UserConfigurationPath);
            PropertyOverrideListController.Lock(PropertyOverrideList);
            PluginPathListController.Lock(PluginPathList);
        }

        /// <summary>
        /// Building the read-only wrapper locks this profile, so after ToReadOnly the editable
        /// instance rejects further assignments with ObjectLockedException.
        /// </summary>
        protected override ReadOnlyDataObject ToReadOnlyInternal() => new ReadOnlyAutodeskConfigurationProfile(this);

        public ReadOnlyAutodeskConfigurationProfile ToReadOnly() => ToReadOnlyInternal() as ReadOnlyAutodeskConfigurationProfile;

        /// <summary>
        /// Feeds the base state and then the six fields into the stream in a fixed order;
        /// reordering these calls changes the hash produced for the same data.
        /// </summary>
        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            ProjectStartupScriptFilePathController.Hash(ProjectStartupScriptFilePath, hashStream);
            TechArtStartupScriptFilePathController.Hash(TechArtStartupScriptFilePath, hashStream);
            AssemblyPathController.Hash(AssemblyPath, hashStream);
            UserConfigurationPathController.Hash(UserConfigurationPath, hashStream);
            PropertyOverrideListController.Hash(PropertyOverrideList, hashStream);
            PluginPathListController.Hash(PluginPathList, hashStream);
        }

        /// <summary>
        /// Loads the whole file with XDocument.Load and copies the root element's name into its
        /// type attribute, matching what MetaSerialize writes, before the generic object controller
        /// builds the profile from the root. A missing file or malformed XML surfaces as the
        /// exception thrown by XDocument.Load.
        /// </summary>
        public static AutodeskConfigurationProfile Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<AutodeskConfigurationProfile, AutodeskConfigurationProfile> dataController =
                new DataControllerObject<AutodeskConfigurationProfile, AutodeskConfigurationProfile>();
            XDocument document = XDocument.Load(filePath);
            document.Root.SetAttributeValue("type", document.Root.Name);
            return dataController.MetaDeserialize(document.Root);
        }

        /// <summary>
        /// Every new instance starts from Reset, so all six fields are assigned their controller
        /// defaults through the setters.
        /// </summary>
        public AutodeskConfigurationProfile() => Reset();

        /// <summary>
        /// Runs the default constructor first, then deep-copies other over those defaults.
        /// </summary>
        public AutodeskConfigurationProfile(AutodeskConfigurationProfile other) : this() =>
            DeepCopyFromInternal(other);

        /// <summary>
        /// Hides the base ParentProfile with a typed view: null when there is no parent, the parent
        /// when it is an AutodeskConfigurationProfile, and a ConfigurationException for any other
        /// profile type. A mixed chain therefore fails on the first Resolve call that reaches the
        /// foreign parent.
        /// </summary>
        private new AutodeskConfigurationProfile ParentProfile
        {
            get
            {
                if (base.ParentProfile == null)
                    return null;
                if (base.ParentProfile is AutodeskConfigurationProfile parentProfile)
                    return parentProfile;
                throw new ConfigurationException("Profile not of type AutodeskConfigurationProfile");
            }
        }

        /// <summary>
        /// Walks up the parent chain until a profile has a non-null AssemblyPath, then detokenizes
        /// that value; returns null when no profile in the chain sets it. For example, if the
        /// child's value is null and the parent's is set, the parent's detokenized path is
        /// returned.
        /// </summary>
        public string ResolveAssemblyPath()
        {
            if (AssemblyPath == null)
                return ParentProfile?.ResolveAssemblyPath();
            return Tokenizer.Detokenize(AssemblyPath, false);
        }

        /// <summary>
        /// Collects this profile's detokenized plugin paths first, then appends each ancestor's in
        /// turn. A child with [A] over a parent with [B] resolves to [A, B], and duplicates are
        /// kept.
        /// </summary>
        public IEnumerable<string> ResolvePluginPaths()
        {
            List<string> resolvedList = new List<string>();
            foreach (string path in PluginPathList)
                resolvedList.Add(Tokenizer.Detokenize(path, false));
            // Checks base.ParentProfile for presence; when a parent exists, the typed getter below
            // still throws if it is not an AutodeskConfigurationProfile.
            if (base.ParentProfile != null)
            {
                IEnumerable<string> parentResolvedList = ParentProfile.ResolvePluginPaths();
                resolvedList.AddRange(parentResolvedList);
            }
            return resolvedList;
        }

        /// <summary>
        /// Follows the same inheritance rule as ResolveAssemblyPath: only a null value defers to
        /// the parent.
        /// </summary>
        public string ResolveProjectStartupScriptFilePath()
        {
            if (ProjectStartupScriptFilePath == null)
                return ParentProfile?.ResolveProjectStartupScriptFilePath();
            return Tokenizer.Detokenize(ProjectStartupScriptFilePath, false);
        }

        /// <summary>
        /// Builds the override list ancestors first, so the root profile's entries come first and
        /// this profile's own entries come last; nothing is merged or de-duplicated.
        /// </summary>
        public IReadOnlyCollection<PropertyOverride> ResolvePropertyOverrides()
        {
            List<PropertyOverride> resolvedList = new List<PropertyOverride>();
            if (base.ParentProfile != null)
            {
                IReadOnlyCollection<PropertyOverride> parentResolvedList = ParentProfile.ResolvePropertyOverrides();
                resolvedList.AddRange(parentResolvedList);
            }

            // Each entry is split on '|' into file, section, name and value, in that order:
            // "a.ini|Render|Quality|High" gives FileName a.ini, SectionName Render, Name Quality,
            // Value High. An entry with fewer than four fields throws IndexOutOfRangeException
            // when AddRange runs the query, and fields past the fourth are ignored.
            IEnumerable<PropertyOverride> propertyOverrides =
                PropertyOverrideList.
                    Select(propertyOverrideString => propertyOverrideString.Split('|')).
                    Select(propertyOverrideSplit => new PropertyOverride
                    {
                        FileName = propertyOverrideSplit[0],
                        SectionName = propertyOverrideSplit[1],
                        Name = propertyOverrideSplit[2],
                        Value = propertyOverrideSplit[3]
                    });
            resolvedList.AddRange(propertyOverrides);
            // AsReadOnly wraps the new list, so callers cannot add to it; each call builds a fresh
            // result.
            return resolvedList.AsReadOnly();
        }

        public string ResolveTechArtStartupScriptFilePath()
        {
            if (TechArtStartupScriptFilePath == null)
                return ParentProfile?.ResolveTechArtStartupScriptFilePath();
            return Tokenizer.Detokenize(TechArtStartupScriptFilePath, false);
        }

        /// <summary>
        /// Follows the same inheritance rule as the other scalar Resolve methods, deferring to the
        /// parent only when the value is null.
        /// </summary>
        public string ResolveUserConfigurationPath()
        {
            if (UserConfigurationPath == null)
                return ParentProfile?.ResolveUserConfigurationPath();
            return Tokenizer.Detokenize(UserConfigurationPath, false);
        }

        /// <summary>
        /// Holds one parsed PropertyOverrideList entry, filled by ResolvePropertyOverrides; the
        /// struct does no parsing or checking of its own.
        /// </summary>
        public struct PropertyOverride
        {
            public string FileName { get; set; }
            public string Name { get; set; }
            public string SectionName { get; set; }
            public string Value { get; set; }
        }
    } // AutodeskConfigurationProfile
} // LORVIVIO.TechArt.Launcher.Autodesk
