/*
 * Holds four path strings for a launcher build (root directory, working directory, executable file
 * and local app-data directory) on top of the DataObject base. Every per-field operation goes
 * through one static DataControllerString per field: default reset, default-state checks, copying,
 * XML serialization, locking and hashing. Setters refuse changes once the object is locked and
 * raise property-changed notifications only when the value actually differs. An instance starts at
 * controller defaults through the constructor's call to Reset, and can then be filled by deep copy
 * from another instance or by XML through Create or MetaDeserialize. Three of the paths can be
 * resolved through an assigned Tokenizer, which must be set before those Resolve methods are
 * called.
 */
using System.Xml.Linq;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Interfaces;
using LORVIVIO.TechArt.Exceptions;

namespace LORVIVIO.TechArt.Launcher
{
    /// <summary>
    /// Configuration build class.
    /// </summary>
    public class ConfigurationBuild : DataObject, IConfigurationBuild, IHashable128Bit, IDeepCopyable<ConfigurationBuild>, IShallowCopyable<ConfigurationBuild>
    {
        #region Class Data Members

        /// <summary>
        /// Each field has its own static controller, shared by every instance, which supplies its
        /// default value, default-state test, deep copy, XML conversion, lock and hash, so the
        /// per-field methods below all follow one pattern.
        /// </summary>
        private static readonly DataControllerString RootDirectoryPathController = new DataControllerString();

        private static readonly DataControllerString WorkingDirectoryPathController = new DataControllerString();

        private static readonly DataControllerString ExecutableFilePathController = new DataControllerString();

        private static readonly DataControllerString AppDataLocalDirectoryPathController = new DataControllerString();

        #endregion Class Data Members

        #region Instance Data Members

        /// <summary>
        /// Backing fields are written only inside the matching public setters, so Reset, copying
        /// and deserialization all pass through the lock check and change notification.
        /// </summary>
        private string _rootDirectoryPath;

        private string _workingDirectoryPath;

        private string _executableFilePath;

        private string _appDataLocalDirectoryPath;

        #endregion Instance Data Members

        #region Additional Properties

        /// <summary>
        /// None of this class's Reset, copy, hash, lock or serialize methods read or write this
        /// property, so it must be assigned separately on each instance that needs path resolution.
        /// </summary>
        public Tokenizer Tokenizer { get; set; }

        #endregion Additional Properties

        #region Additional Methods

        /// <summary>
        /// Resolves from the current ExecutableFilePath on every call, with nothing cached; a null
        /// Tokenizer makes this throw NullReferenceException, and the same holds for the two
        /// Resolve methods below.
        /// </summary>
        public string ResolveExecutableFilePath()
        {
            return Tokenizer.Detokenize(ExecutableFilePath, false);
        }

        public string ResolveRootDirectoryPath()
        {
            return Tokenizer.Detokenize(RootDirectoryPath, false);
        }

        public string ResolveWorkingDirectoryPath()
        {
            return Tokenizer.Detokenize(WorkingDirectoryPath, false);
        }

        #endregion Additional Methods
        
        #region IConfigurationBuild Properties

        /// <summary>
        /// The setter pattern shared by all four path properties starts with the lock check, so a
        /// locked object throws ObjectLockedException even when the assigned value equals the
        /// current one.
        /// </summary>
        public string RootDirectoryPath
        {
            get 
            { 
                return _rootDirectoryPath; 
            }

            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();
                // String inequality compares contents, so assigning identical text leaves the
                // field alone and raises no event.
                if (_rootDirectoryPath != value)
                {
                    _rootDirectoryPath = value;
                    // Notification is suppressed when the base class reports that change events
                    // are off, but the field still changes.
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("RootDirectoryPath");
                }
            }
        }
        /// <summary>
        /// Explicit interface implementation gives IConfigurationBuild callers a get-only view that
        /// reads the backing field directly.
        /// </summary>
        string IConfigurationBuild.RootDirectoryPath
        {
            get { return _rootDirectoryPath; }
        }

        /// <summary>
        /// Same guard-then-compare pattern as RootDirectoryPath; the event carries the property
        /// name as a literal string, so renaming the property requires changing it too.
        /// </summary>
        public string WorkingDirectoryPath
        {
            get 
            { 
                return _workingDirectoryPath; 
            }

            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();
                if (_workingDirectoryPath != value)
                {
                    _workingDirectoryPath = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("WorkingDirectoryPath");
                }
            }
        }
        string IConfigurationBuild.WorkingDirectoryPath
        {
            get { return _workingDirectoryPath; }
        }

        /// <summary>
        /// Same guard-then-compare pattern; this is the value ResolveExecutableFilePath
        /// detokenizes.
        /// </summary>
        public string ExecutableFilePath
        {
            get 
            { 
                return _executableFilePath; 
            }

            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();
                if (_executableFilePath != value)
                {
                    _executableFilePath = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("ExecutableFilePath");
                }
            }
        }
        string IConfigurationBuild.ExecutableFilePath
        {
            get { return _executableFilePath; }
        }

        /// <summary>
        /// Same guard-then-compare pattern; unlike the other three paths, this class offers no
        /// Resolve method for it.
        /// </summary>
        public string AppDataLocalDirectoryPath
        {
            get 
            { 
                return _appDataLocalDirectoryPath; 
            }

            set
            {
                if (IsLocked)
                    throw new ObjectLockedException();
                if (_appDataLocalDirectoryPath != value)
                {
                    _appDataLocalDirectoryPath = value;
                    if (RaisingPropertyChangedEvent)
                        RaisePropertyChanged("AppDataLocalDirectoryPath");
                }
            }
        }
        string IConfigurationBuild.AppDataLocalDirectoryPath
        {
            get { return _appDataLocalDirectoryPath; }
        }

        #endregion IConfigurationBuild Properties
        
        #region Reset Methods

        /// <summary>
        /// Goes through the setters in a fixed order, so on a locked object it throws at
        /// RootDirectoryPath and leaves all four fields unchanged; the constructor calls it to give
        /// new instances their defaults.
        /// </summary>
        public virtual void Reset()
        {
            RootDirectoryPathReset();
            WorkingDirectoryPathReset();
            ExecutableFilePathReset();
            AppDataLocalDirectoryPathReset();
        }

        /// <summary>
        /// Each single-field reset assigns the controller's default through the setter, so it
        /// raises a change event only if the current value differs from that default.
        /// </summary>
        public void RootDirectoryPathReset()
        {
            RootDirectoryPath = RootDirectoryPathController.GetDefaultValue();
        }

        public void WorkingDirectoryPathReset()
        {
            WorkingDirectoryPath = WorkingDirectoryPathController.GetDefaultValue();
        }

        public void ExecutableFilePathReset()
        {
            ExecutableFilePath = ExecutableFilePathController.GetDefaultValue();
        }

        public void AppDataLocalDirectoryPathReset()
        {
            AppDataLocalDirectoryPath = AppDataLocalDirectoryPathController.GetDefaultValue();
        }

        #endregion Reset Methods 

        #region ShallowCopy Methods

        /// <summary>
        /// Shallow copies the data from one of the same type into the current object.
        /// </summary>
        /// <param name="other"></param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            // The base part is copied first; if other is not a ConfigurationBuild, the cast gives
            // null and only the base part is copied.
            base.ShallowCopyFromInternal(other);
            ConfigurationBuild data = (other as ConfigurationBuild);
            if (data != null)
            {
                // Strings are assigned by reference through the setters, so a locked target throws
                // here and an unlocked one raises events for each field that differs.
                RootDirectoryPath = data.RootDirectoryPath;
                WorkingDirectoryPath = data.WorkingDirectoryPath;
                ExecutableFilePath = data.ExecutableFilePath;
                AppDataLocalDirectoryPath = data.AppDataLocalDirectoryPath;
            }
        }

        /// <summary>
        /// Shallow copies the data from one of the same type into the current object.
        /// </summary>
        /// <param name="other"></param>
        public void ShallowCopyFrom(ConfigurationBuild other)
        {
            // Typed public entry point that routes into the override above.
            ShallowCopyFromInternal(other);
        }

        /// <summary>
        /// Shallow copies the current object into a new object of the same type.
        /// </summary>
        /// <returns></returns>
        protected override DataObject ShallowCopyInternal()
        {
            // The new instance first holds controller defaults from its constructor, and these are
            // then overwritten with this object's values.
            ConfigurationBuild instance = new ConfigurationBuild();
            instance.ShallowCopyFrom(this);
            return instance;
        }

        /// <summary>
        /// Shallow copies the current object into a new object of the same type.
        /// </summary>
        /// <returns></returns>
        public new ConfigurationBuild ShallowCopy()
        {
            // Hides the base ShallowCopy with a typed return; the cast cannot fail because
            // ShallowCopyInternal always builds a ConfigurationBuild.
            return ShallowCopyInternal() as ConfigurationBuild;
        }

        #endregion ShallowCopy Methods 

        #region DeepCopy Methods
        
        /// <summary>
        /// Deep copies the data from one of the same type into the current object.
        /// </summary>
        /// <param name="other"></param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            // Mirrors the shallow copy but passes each string through its controller's DeepCopy
            // instead of sharing the reference.
            base.DeepCopyFromInternal(other);
            ConfigurationBuild data = (other as ConfigurationBuild);
            if (data != null)
            {
                RootDirectoryPath = RootDirectoryPathController.DeepCopy(data.RootDirectoryPath);
                WorkingDirectoryPath = WorkingDirectoryPathController.DeepCopy(data.WorkingDirectoryPath);
                ExecutableFilePath = ExecutableFilePathController.DeepCopy(data.ExecutableFilePath);
                AppDataLocalDirectoryPath = AppDataLocalDirectoryPathController.DeepCopy(data.AppDataLocalDirectoryPath);
            }
        }

        /// <summary>
        /// Deep copies the data from one of the same type into the current object.
        /// </summary>
        /// <param name="other"></param>
        public void DeepCopyFrom(ConfigurationBuild other)
        {
            // Typed public entry point for the deep copy override; the copy constructor also uses
            // the internal override directly.
            DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Deep copies the current object into a new object of the same type.
        /// </summary>
        /// <returns></returns>
        protected override DataObject DeepCopyInternal()
        {
            // Starts from defaults through the constructor, then deep-copies this object's values
            // into the new instance.
            ConfigurationBuild instance = new ConfigurationBuild();
            instance.DeepCopyFrom(this);
            return instance;
        }

        /// <summary>
        /// Deep copies the current object into a new object of the same type.
        /// </summary>
        /// <returns></returns>
        public new ConfigurationBuild DeepCopy()
        {
            // Typed wrapper; the cast cannot yield null because DeepCopyInternal always returns a
            // ConfigurationBuild.
            return DeepCopyInternal() as ConfigurationBuild;
        }
        
        #endregion DeepCopy Methods

        #region Equality Methods

        /// <summary>
        /// Returns whether all the data members are in their default state.
        /// </summary>
        /// <returns></returns>
        public override bool InDefaultState()
        {
            // Short-circuits at the first field not at its default, and the base state must also
            // be default for a true result.
            return (base.InDefaultState() && 
                RootDirectoryPathInDefaultState() && 
                WorkingDirectoryPathInDefaultState() && 
                ExecutableFilePathInDefaultState() && 
                AppDataLocalDirectoryPathInDefaultState());
        }

        /// <summary>
        /// MetaSerialize uses these per-field checks to decide which child elements to write.
        /// </summary>
        public bool RootDirectoryPathInDefaultState()
        {
            return RootDirectoryPathController.InDefaultState(RootDirectoryPath);
        }

        public bool WorkingDirectoryPathInDefaultState()
        {
            return WorkingDirectoryPathController.InDefaultState(WorkingDirectoryPath);
        }

        public bool ExecutableFilePathInDefaultState()
        {
            return ExecutableFilePathController.InDefaultState(ExecutableFilePath);
        }

        public bool AppDataLocalDirectoryPathInDefaultState()
        {
            return AppDataLocalDirectoryPathController.InDefaultState(AppDataLocalDirectoryPath);
        }

        #endregion Equality Methods

        #region Meta Data Methods

        /// <summary>
        /// Deserializes this objects data from an Xml element.
        /// </summary>
        /// <param name="unparsed"></param>
        public override void MetaDeserialize(XElement unparsed)
        {
            // Each field is read from a child element with that exact name and no namespace;
            // absent children leave the field unchanged, so a file listing only ExecutableFilePath
            // overrides that one field and keeps the rest at their current values.
            base.MetaDeserialize(unparsed);
            XElement rootDirectoryPathElement = unparsed.Element("RootDirectoryPath");
            if (rootDirectoryPathElement != null)
            {
                // Assignment uses the setter, so deserializing into a locked object throws.
                RootDirectoryPath = RootDirectoryPathController.MetaDeserialize(rootDirectoryPathElement);
            }
            XElement workingDirectoryPathElement = unparsed.Element("WorkingDirectoryPath");
            if (workingDirectoryPathElement != null)
            {
                WorkingDirectoryPath = WorkingDirectoryPathController.MetaDeserialize(workingDirectoryPathElement);
            }
            XElement executableFilePathElement = unparsed.Element("ExecutableFilePath");
            if (executableFilePathElement != null)
            {
                ExecutableFilePath = ExecutableFilePathController.MetaDeserialize(executableFilePathElement);
            }
            XElement appDataLocalDirectoryPathElement = unparsed.Element("AppDataLocalDirectoryPath");
            if (appDataLocalDirectoryPathElement != null)
            {
                AppDataLocalDirectoryPath = AppDataLocalDirectoryPathController.MetaDeserialize(appDataLocalDirectoryPathElement);
            }
        }

        /// <summary>
        /// Serializes this objects data into an Xml element.
        /// </summary>
        /// <param name="serializeDefaultValues"></param>
        /// <returns></returns>
        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            // The base builds the element, which is then renamed; the same fixed string is written
            // as the type attribute, matching how Create stamps a loaded root.
            XElement element = base.MetaSerialize(serializeDefaultValues, indentation);
            element.Name = "LORVIVIO__TechArt__Launcher__ConfigurationBuild";
            element.SetAttributeValue("type", "LORVIVIO__TechArt__Launcher__ConfigurationBuild");
            // A field is written only when it differs from its default or the caller forces
            // defaults. For example, with serializeDefaultValues false and only RootDirectoryPath
            // changed, the result has one child, RootDirectoryPath.
            if ((!RootDirectoryPathInDefaultState() || serializeDefaultValues))
            {
                // The nested value is serialized one indentation level deeper; a null result from
                // the controller adds nothing.
                XElement rootDirectoryPathSerialisedElem = RootDirectoryPathController.MetaSerialize(RootDirectoryPath, serializeDefaultValues, indentation + 1);
                if (rootDirectoryPathSerialisedElem != null)
                {
                    // Renaming the child to the property name makes it match the element names
                    // MetaDeserialize looks up, so the XML round-trips.
                    rootDirectoryPathSerialisedElem.Name = "RootDirectoryPath";
                    element.Add(rootDirectoryPathSerialisedElem);
                }
            }
            if ((!WorkingDirectoryPathInDefaultState() || serializeDefaultValues))
            {
                XElement workingDirectoryPathSerialisedElem = WorkingDirectoryPathController.MetaSerialize(WorkingDirectoryPath, serializeDefaultValues, indentation + 1);
                if (workingDirectoryPathSerialisedElem != null)
                {
                    workingDirectoryPathSerialisedElem.Name = "WorkingDirectoryPath";
                    element.Add(workingDirectoryPathSerialisedElem);
                }
            }
            if ((!ExecutableFilePathInDefaultState() || serializeDefaultValues))
            {
                XElement executableFilePathSerialisedElem = ExecutableFilePathController.MetaSerialize(ExecutableFilePath, serializeDefaultValues, indentation + 1);
                if (executableFilePathSerialisedElem != null)
                {
                    executableFilePathSerialisedElem.Name = "ExecutableFilePath";
                    element.Add(executableFilePathSerialisedElem);
                }
            }
            if ((!AppDataLocalDirectoryPathInDefaultState() || serializeDefaultValues))
            {
                XElement appDataLocalDirectoryPathSerialisedElem = AppDataLocalDirectoryPathController.MetaSerialize(AppDataLocalDirectoryPath, serializeDefaultValues, indentation + 1);
                if (appDataLocalDirectoryPathSerialisedElem != null)
                {
                    appDataLocalDirectoryPathSerialisedElem.Name = "AppDataLocalDirectoryPath";
                    element.Add(appDataLocalDirectoryPathSerialisedElem);
                }
            }
            // The element is returned unattached to any document; the caller decides where to
            // place it.
            return element;
        }

        #endregion Meta Data Methods

        #region Lock Methods

        /// <summary>
        /// Locks this object and all data members.
        /// </summary>
        public override void Lock()
        {
            // The base lock comes first, so from here on every setter throws; each controller is
            // then given its field's value to lock.
            base.Lock();
            RootDirectoryPathController.Lock(RootDirectoryPath);
            WorkingDirectoryPathController.Lock(WorkingDirectoryPath);
            ExecutableFilePathController.Lock(ExecutableFilePath);
            AppDataLocalDirectoryPathController.Lock(AppDataLocalDirectoryPath);
        }

        #endregion Lock Methods

        #region ReadOnly Methods

        /// <summary>
        /// Determines how the object is converted to read-only.
        /// </summary>
        /// <returns></returns>
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Builds a separate read-only wrapper around this instance.
            return new ReadOnlyConfigurationBuild(this);
        }

        /// <summary>
        /// Converts this instance of configuration build into a new read-only configuration build.
        /// </summary>
        /// <returns></returns>
        public new ReadOnlyConfigurationBuild ToReadOnly()
        {
            // Hides the base ToReadOnly with a typed return; the cast matches the type built by
            // ToReadOnlyInternal.
            return (ToReadOnlyInternal() as ReadOnlyConfigurationBuild);
        }

        #endregion ReadOnly Methods

        #region IHashable Methods

        /// <summary>
        /// Determines how the object is hashed.
        /// </summary>
        /// <param name="hashStream"></param>
        public override void Hash(HashStream hashStream)
        {
            // Values are fed to the stream in a fixed order (base, root, working, executable,
            // app-data), so reordering these calls changes every resulting hash; Tokenizer is not
            // part of it.
            base.Hash(hashStream);
            RootDirectoryPathController.Hash(RootDirectoryPath, hashStream);
            WorkingDirectoryPathController.Hash(WorkingDirectoryPath, hashStream);
            ExecutableFilePathController.Hash(ExecutableFilePath, hashStream);
            AppDataLocalDirectoryPathController.Hash(AppDataLocalDirectoryPath, hashStream);
        }
        
        #endregion IHashable Methods

        #region Static Controller Methods

        /// <summary>
        /// Create a new instance of this configuration build class from a xml document
        /// located at the given file path.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileFormat"></param>
        /// <returns></returns>
        public static ConfigurationBuild Create(string filePath, FileFormat fileFormat)
        {
            // A fresh generic controller is built per call, and it both produces and deserializes
            // the ConfigurationBuild.
            DataControllerObject<ConfigurationBuild, ConfigurationBuild> controller = 
                new DataControllerObject<ConfigurationBuild, ConfigurationBuild>();

            // XDocument.Load throws if the file is missing or the XML is malformed, and nothing
            // here catches that.
            XDocument doc = XDocument.Load(filePath);
            // Stamps the root's type attribute with the root element's own name before
            // deserializing, mirroring MetaSerialize, which writes the same name to both.
            doc.Root.SetAttributeValue("type", doc.Root.Name);
            return controller.MetaDeserialize(doc.Root);
        }

        #endregion // Static Controller Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConfigurationBuild()
        {
            // Reset is virtual, so on a derived object any override runs here, before the derived
            // constructor body.
            Reset();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="other"></param>
        public ConfigurationBuild(ConfigurationBuild other)
            : this()
        {
            // this() has already reset every field to defaults; when other is null the cast inside
            // skips the field copy, leaving those defaults, though the base copy still receives
            // null.
            DeepCopyFromInternal(other);
        }
    } // LORVIVIO.TechArt.Launcher.ConfigurationBuild
}
