/*
 * Holds three path settings for a configuration build on top of ConfigurationBuild, each tied to
 * its own static string controller. Every base operation (reset, shallow and deep copy,
 * default-state check, XML serialization, lock and hashing) runs the base version first and then
 * handles the three paths in the same fixed order. Setters throw once the object reports itself
 * locked, and they raise a change notification only when the text actually changes. ToReadOnly
 * wraps the instance in a read-only view whose constructor locks this very object. The Resolve
 * helpers return the paths with their tokens expanded and leave the stored values as they are.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.TechArt;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;
using System.Linq;

namespace LORVIVIO.TechArt.Launcher.Autodesk
{
    public class AutodeskConfigurationBuild :
        ConfigurationBuild,
        IAutodeskConfigurationBuild,
        IDeepCopyable<AutodeskConfigurationBuild>,
        IShallowCopyable<AutodeskConfigurationBuild>
    {
        #region Variables
        /// <summary>
        /// One controller per property, static and so shared by every instance. Each one supplies
        /// its property's default value and handles the per-value copy, default check, XML
        /// conversion, lock and hash.
        /// </summary>
        private static readonly DataControllerString AdlmSettingsFilePathController = new DataControllerString(null);
        private static readonly DataControllerString AdlmSharedDirectoryPathController = new DataControllerString(null);
        private static readonly DataControllerString AdlmAppDataDirectoryPathController = new DataControllerString(null);
        #endregion

        #region IAutodeskConfigurationBuild Properties

        /// <summary>
        /// Gets or sets the value for the <see cref="AdlmSettingsFilePath" /> property.
        /// </summary>
        public String AdlmSettingsFilePath
        {
            get { return this._adlmSettingsFilePath; }
            set
            {
                // The lock check comes before the equality test, so assigning the current value to
                // a locked object still throws.
                if (this.IsLocked)
                {
                    throw (new ObjectLockedException());
                }

                // String != compares text, so assigning an equal string leaves the field untouched
                // and raises no notification.
                if (this._adlmSettingsFilePath != value)
                {
                    this._adlmSettingsFilePath = value;
                    // When RaisingPropertyChangedEvent is false the field still changes, only
                    // silently.
                    if (this.RaisingPropertyChangedEvent)
                    {
                        RaisePropertyChanged("AdlmSettingsFilePath");
                    }
                }
            }
        }
        /// <summary>
        /// This explicit interface getter reads the backing field directly. Code holding only
        /// IAutodeskConfigurationBuild, such as the read-only wrapper, sees the value but has no
        /// setter to call.
        /// </summary>
        String IAutodeskConfigurationBuild.AdlmSettingsFilePath
        {
            get { return (this._adlmSettingsFilePath); }
        }
        private string _adlmSettingsFilePath;

        /// <summary>
        /// Gets or sets the value for the <see cref="AdlmSharedDirectoryPath" /> property.
        /// </summary>
        public String AdlmSharedDirectoryPath
        {
            get { return this._adlmSharedDirectoryPath; }
            set
            {
                // Same lock-then-compare order as AdlmSettingsFilePath: a locked object throws
                // even when the value is equal.
                if (this.IsLocked)
                {
                    throw (new ObjectLockedException());
                }

                if (this._adlmSharedDirectoryPath != value)
                {
                    this._adlmSharedDirectoryPath = value;
                    if (this.RaisingPropertyChangedEvent)
                    {
                        RaisePropertyChanged("AdlmSharedDirectoryPath");
                    }
                }
            }
        }
        String IAutodeskConfigurationBuild.AdlmSharedDirectoryPath
        {
            get { return (this._adlmSharedDirectoryPath); }
        }
        private string _adlmSharedDirectoryPath;

        /// <summary>
        /// Gets or sets the value for the <see cref="AdlmAppDataDirectoryPath" /> property.
        /// </summary>
        public String AdlmAppDataDirectoryPath
        {
            get { return this._adlmAppDataDirectoryPath; }
            set
            {
                // Same lock-then-compare order as the other two paths.
                if (this.IsLocked)
                {
                    throw (new ObjectLockedException());
                }

                if (this._adlmAppDataDirectoryPath != value)
                {
                    this._adlmAppDataDirectoryPath = value;
                    if (this.RaisingPropertyChangedEvent)
                    {
                        RaisePropertyChanged("AdlmAppDataDirectoryPath");
                    }
                }
            }
        }
        String IAutodeskConfigurationBuild.AdlmAppDataDirectoryPath
        {
            get { return (this._adlmAppDataDirectoryPath); }
        }
        private string _adlmAppDataDirectoryPath;
        #endregion // IAutodeskConfigurationBuild Properties

        #region IAutodeskConfigurationBuild - Reset Methods

        /// <summary>
        /// Base properties are reset first, then the three paths. Each reset goes through the
        /// public setter, so on a locked object it throws, and with notifications on it raises one
        /// event per value that actually changes.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            AdlmSettingsFilePathReset();
            AdlmSharedDirectoryPathReset();
            AdlmAppDataDirectoryPathReset();
        }

        /// <summary>
        /// Resets the <see cref="AdlmSettingsFilePath" /> property to it's controllers default value.
        /// </summary>
        public void AdlmSettingsFilePathReset()
        {
            // Assigns the controller's default through the setter rather than the field, so the
            // lock check and the notification still apply.
            this.AdlmSettingsFilePath = AdlmSettingsFilePathController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the <see cref="AdlmSharedDirectoryPath" /> property to it's controllers default value.
        /// </summary>
        public void AdlmSharedDirectoryPathReset()
        {
            this.AdlmSharedDirectoryPath = AdlmSharedDirectoryPathController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the <see cref="AdlmAppDataDirectoryPath" /> property to it's controllers default value.
        /// </summary>
        public void AdlmAppDataDirectoryPathReset()
        {
            this.AdlmAppDataDirectoryPath = AdlmAppDataDirectoryPathController.GetDefaultValue();
        }
        #endregion // IAutodeskConfigurationBuild - Reset Methods

        #region IAutodeskConfigurationBuild - Shallow/Deep Copy Methods

        /// <summary>
        /// Implements Shallow Copy method that is used to perform all shallow copies of this object
        /// </summary>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            // Base state is copied first. The three paths are copied only when other is an
            // AutodeskConfigurationBuild, so a plain base-type object copies just the base part
            // and leaves these paths unchanged. A null other also skips this block.
            base.ShallowCopyFromInternal(other);
            AutodeskConfigurationBuild other_ = (other as AutodeskConfigurationBuild);
            if (other_ != null)
            {
                // Strings are assigned directly here, without the controllers' DeepCopy used in
                // DeepCopyFromInternal. The setters still throw if this object is locked.
                this.AdlmSettingsFilePath = other_.AdlmSettingsFilePath;
                this.AdlmSharedDirectoryPath = other_.AdlmSharedDirectoryPath;
                this.AdlmAppDataDirectoryPath = other_.AdlmAppDataDirectoryPath;
            }
        }

        /// <summary>
        /// Copies the passed in object's State to this's
        /// </summary>
        public void ShallowCopyFrom(AutodeskConfigurationBuild other)
        {
            // Goes through the virtual internal method, so an override in a subclass also runs.
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            // The constructor has already reset the new instance, and the copy then overwrites its
            // values.
            AutodeskConfigurationBuild autodeskConfigurationBuild = new AutodeskConfigurationBuild();
            autodeskConfigurationBuild.ShallowCopyFrom(this);
            return autodeskConfigurationBuild;
        }

        /// <summary>
        /// Obtains a copy of this object with all sub-objects replaced by shallow copies
        /// </summary>
        public new AutodeskConfigurationBuild ShallowCopy()
        {
            // Hides the base ShallowCopy to return the derived type. The as cast yields null only
            // if ShallowCopyInternal returns some other type.
            return (this.ShallowCopyInternal() as AutodeskConfigurationBuild);
        }

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            AutodeskConfigurationBuild other_ = (other as AutodeskConfigurationBuild);
            if (other_ != null)
            {
                // Each value passes through its controller's DeepCopy, unlike the direct
                // assignment in ShallowCopyFromInternal. The setters still apply the lock check,
                // so deep-copying into a locked object throws.
                this.AdlmSettingsFilePath = AdlmSettingsFilePathController.DeepCopy(other_.AdlmSettingsFilePath);
                this.AdlmSharedDirectoryPath = AdlmSharedDirectoryPathController.DeepCopy(other_.AdlmSharedDirectoryPath);
                this.AdlmAppDataDirectoryPath = AdlmAppDataDirectoryPathController.DeepCopy(other_.AdlmAppDataDirectoryPath);
            }
        }

        public void DeepCopyFrom(AutodeskConfigurationBuild other)
        {
            this.DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            // Same construct-then-copy pattern as ShallowCopyInternal, using the deep path.
            AutodeskConfigurationBuild autodeskConfigurationBuild = new AutodeskConfigurationBuild();
            autodeskConfigurationBuild.DeepCopyFrom(this);
            return autodeskConfigurationBuild;
        }

        /// <summary>
        /// Obtains a copy of this object with all sub-objects replaced by deep copies
        /// </summary>
        public new AutodeskConfigurationBuild DeepCopy()
        {
            return (this.DeepCopyInternal() as AutodeskConfigurationBuild);
        }
        #endregion // IAutodeskConfigurationBuild - Shallow/Deep Copy Methods

        #region IAutodeskConfigurationBuild - Default State Methods

        /// <summary>
        /// Determines whether all properties on this object are currently set to their default values
        /// </summary>
        public override Boolean InDefaultState()
        {
            // && short-circuits: base properties are checked first, and the first property not at
            // its default ends the check.
            return (base.InDefaultState() &&
                this.AdlmSettingsFilePathInDefaultState() &&
                this.AdlmSharedDirectoryPathInDefaultState() &&
                this.AdlmAppDataDirectoryPathInDefaultState());
        }

        /// <summary>
        /// Determines whether the <see cref="AdlmSettingsFilePath" /> property is currently set to its controllers default value.
        /// </summary>
        public Boolean AdlmSettingsFilePathInDefaultState()
        {
            // Whether a value counts as default is decided by the controller, not compared here.
            return (AdlmSettingsFilePathController.InDefaultState(this.AdlmSettingsFilePath));
        }

        /// <summary>
        /// Determines whether the <see cref="AdlmSharedDirectoryPath" /> property is currently set to its controllers default value.
        /// </summary>
        public Boolean AdlmSharedDirectoryPathInDefaultState()
        {
            return (AdlmSharedDirectoryPathController.InDefaultState(this.AdlmSharedDirectoryPath));
        }

        /// <summary>
        /// Determines whether the <see cref="AdlmAppDataDirectoryPath" /> property is currently set to its controllers default value.
        /// </summary>
        public Boolean AdlmAppDataDirectoryPathInDefaultState()
        {
            return (AdlmAppDataDirectoryPathController.InDefaultState(this.AdlmAppDataDirectoryPath));
        }
        #endregion // IAutodeskConfigurationBuild - Default State Methods

        #region IAutodeskConfigurationBuild - Meta-Data Serialisation Methods

        /// <summary>
        /// Sets the state of the object to that defined in the provided xml fragment
        /// </summary>
        public override void MetaDeserialize(XElement unparsed)
        {
            // Base state is read first. A child element missing from the fragment leaves its
            // property at its current value, so a fresh instance keeps the defaults set by the
            // constructor's Reset. Element returns only the first child with a given name, so
            // later duplicates are ignored.
            base.MetaDeserialize(unparsed);

            XElement unparsedAdlmSettingsFilePath = unparsed.Element("AdlmSettingsFilePath");
            if (unparsedAdlmSettingsFilePath != null)
            {
                // Assigns through the setter, so deserializing into a locked object throws.
                this.AdlmSettingsFilePath = AdlmSettingsFilePathController.MetaDeserialize(unparsedAdlmSettingsFilePath);
            }
            XElement unparsedAdlmSharedDirectoryPath = unparsed.Element("AdlmSharedDirectoryPath");
            if (unparsedAdlmSharedDirectoryPath != null)
            {
                this.AdlmSharedDirectoryPath = AdlmSharedDirectoryPathController.MetaDeserialize(unparsedAdlmSharedDirectoryPath);
            }
            XElement unparsedAdlmAppDataDirectoryPath = unparsed.Element("AdlmAppDataDirectoryPath");
            if (unparsedAdlmAppDataDirectoryPath != null)
            {
                this.AdlmAppDataDirectoryPath = AdlmAppDataDirectoryPathController.MetaDeserialize(unparsedAdlmAppDataDirectoryPath);
            }
        }

        /// <summary>
        /// Serialises the state of the object to a xml fragment
        /// </summary>
        public override XElement MetaSerialize(Boolean serializeDefaultValues=false, UInt32 indentation=0)
        {
            XElement serialized = base.MetaSerialize(serializeDefaultValues, indentation);
            // Renames the base element and sets a matching type attribute. Create adds the same
            // kind of attribute, taken from the root name, when it loads a file.
            serialized.Name = "LORVIVIO__TechArt__Launcher__Autodesk__AutodeskConfigurationBuild";
            serialized.SetAttributeValue("type", "LORVIVIO__TechArt__Launcher__Autodesk__AutodeskConfigurationBuild");
            // A path is written only when it differs from its default or when
            // serializeDefaultValues is true. Example: with serializeDefaultValues false and only
            // AdlmSharedDirectoryPath changed, just one of the three child elements is added.
            if (!this.AdlmSettingsFilePathInDefaultState() || serializeDefaultValues)
            {
                // Children are indented one level deeper than this element.
                XElement serializedAdlmSettingsFilePath = AdlmSettingsFilePathController.MetaSerialize(this.AdlmSettingsFilePath, serializeDefaultValues, (indentation + 1));
                // The controller may return null, in which case nothing is added for this path.
                if (serializedAdlmSettingsFilePath != null)
                {
                    // The child is renamed to the property name because MetaDeserialize looks it
                    // up by exactly this name.
                    serializedAdlmSettingsFilePath.Name = "AdlmSettingsFilePath";
                    serialized.Add(serializedAdlmSettingsFilePath);
                }
            }
            if (!this.AdlmSharedDirectoryPathInDefaultState() || serializeDefaultValues)
            {
                XElement serializedAdlmSharedDirectoryPath = AdlmSharedDirectoryPathController.MetaSerialize(this.AdlmSharedDirectoryPath, serializeDefaultValues, (indentation + 1));
                if (serializedAdlmSharedDirectoryPath != null)
                {
                    serializedAdlmSharedDirectoryPath.Name = "AdlmSharedDirectoryPath";
                    serialized.Add(serializedAdlmSharedDirectoryPath);
                }
            }
            if (!this.AdlmAppDataDirectoryPathInDefaultState() || serializeDefaultValues)
            {
                XElement serializedAdlmAppDataDirectoryPath = AdlmAppDataDirectoryPathController.MetaSerialize(this.AdlmAppDataDirectoryPath, serializeDefaultValues, (indentation + 1));
                if (serializedAdlmAppDataDirectoryPath != null)
                {
                    serializedAdlmAppDataDirectoryPath.Name = "AdlmAppDataDirectoryPath";
                    serialized.Add(serializedAdlmAppDataDirectoryPath);
                }
            }
            return (serialized);
        }
        #endregion // IAutodeskConfigurationBuild - Meta-Data Serialisation Methods

        #region IAutodeskConfigurationBuild - Lock Methods

        public override void Lock()
        {
            base.Lock();
            // Base lock first, then each current path value is handed to its controller.
            AdlmSettingsFilePathController.Lock(this.AdlmSettingsFilePath);
            AdlmSharedDirectoryPathController.Lock(this.AdlmSharedDirectoryPath);
            AdlmAppDataDirectoryPathController.Lock(this.AdlmAppDataDirectoryPath);
        }
        #endregion // IAutodeskConfigurationBuild - Lock Methods

        #region DataObject overrides

        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // The wrapper's constructor locks this object, so ToReadOnly locks the instance it is
            // called on, not a copy.
            return new ReadOnlyAutodeskConfigurationBuild(this);
        }

        /// <summary>
        /// Provides a type-checked read-only version of the ToReadOnly method to the caller so it doesn't have to perform the null checking herself
        /// </summary>
        public new ReadOnlyAutodeskConfigurationBuild ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlyAutodeskConfigurationBuild);
        }
        #endregion // DataObject overrides

        #region IHashable128Bit Implementation Methods

        public override void Hash(HashStream hashStream)
        {
            // Values go into the hash stream in a fixed order, base first. Changing the order
            // changes the hash produced for the same data.
            base.Hash(hashStream);
            AdlmSettingsFilePathController.Hash(this.AdlmSettingsFilePath, hashStream);
            AdlmSharedDirectoryPathController.Hash(this.AdlmSharedDirectoryPath, hashStream);
            AdlmAppDataDirectoryPathController.Hash(this.AdlmAppDataDirectoryPath, hashStream);
        }
        #endregion // IHashable128Bit Implementation Methods

        #region Static Create methods
        /// <summary>
        /// Create a AutodeskConfigurationBuild object from a config file.
        /// </summary>
        /// <param name="filePath">File Path</param>
        public static AutodeskConfigurationBuild Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<AutodeskConfigurationBuild, AutodeskConfigurationBuild> dataController = new DataControllerObject<AutodeskConfigurationBuild, AutodeskConfigurationBuild>();
            // XDocument.Load throws if the file cannot be read or is not well-formed XML.
            XDocument xmlDocument = XDocument.Load(filePath);
            // Gives the root a type attribute equal to its own element name, the same form
            // MetaSerialize writes, before the generic controller deserializes it.
            xmlDocument.Root.SetAttributeValue("type", xmlDocument.Root.Name);
            // The as cast yields null if the controller produces an object of another type.
            return (dataController.MetaDeserialize(xmlDocument.Root) as AutodeskConfigurationBuild);
        }
        #endregion // Static Create methods

        #region Constructors
        public AutodeskConfigurationBuild()
            : base()
        {
            // Reset is virtual, so the most derived override runs and sets base and path
            // properties to their controller defaults.
            Reset();
        }
        public AutodeskConfigurationBuild(AutodeskConfigurationBuild other)
            : this()
        {
            // this() resets every property first, then every base and path value is deep-copied
            // from other.
            this.DeepCopyFromInternal(other);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// The adlm app data path with its tokens resolved.
        /// </summary>
        public string ResolveAdlmAppDataDirectoryPath()
        {
            // Returns the expanded path while the stored tokenized value stays unchanged; the two
            // helpers below work the same way on their own paths.
            return Tokenizer.Detokenize(AdlmAppDataDirectoryPath, false);
        }

        /// <summary>
        /// The adlm settings path with its tokens resolved.
        /// </summary>
        public string ResolveAdlmSettingsFilePath()
        {
            return Tokenizer.Detokenize(AdlmSettingsFilePath, false);
        }

        /// <summary>
        /// The adlm shared path with its tokens resolved.
        /// </summary>
        public string ResolveAdlmSharedDirectoryPath()
        {
            return Tokenizer.Detokenize(AdlmSharedDirectoryPath, false);
        }
        #endregion
    }

} // LORVIVIO.TechArt.Launcher.Autodesk namespace
