using System;
using System.Linq;
using System.Xml.Linq;

using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Launcher
{
    public class ConfigurationInstalledProductRequirement : DataObject, IConfigurationInstalledProductRequirement, IHashable128Bit, IDeepCopyable<ConfigurationInstalledProductRequirement>, IShallowCopyable<ConfigurationInstalledProductRequirement>
    {

        #region Private Fields

        /// <summary>
        /// The controllers are static and shared by every instance; the null argument is passed to
        /// each one when it is created.
        /// </summary>
        private static readonly DataControllerString NameController = new DataControllerString(null);
        private static readonly DataControllerString RegexNameController = new DataControllerString(null);
        private static readonly DataControllerString RegexVersionController = new DataControllerString(null);

        private String _name;
        private String _regexName;
        private String _regexVersion;

        #endregion // Private Fields

        #region Properties

        /// <summary>
        /// Name of the required product.
        /// </summary>
        public String Name
        {
            get { return _name; }
            set
            {
                // Setters throw once the object is locked, so Reset, the copy methods and
                // MetaDeserialize all fail on a locked instance.
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }
                // Assigning the same value raises no event, and the lock check runs before the
                // comparison, so even an unchanged assignment throws once the object is locked.
                if (_name != value)
                {
                    _name = value;
                    if (this.RaisingPropertyChangedEvent)
                    {
                        this.RaisePropertyChanged("Name");
                    }
                }
            }
        }

        /// <summary>
        /// The explicit interface members read the fields directly, so read-only consumers never
        /// reach the lock check in the setters.
        /// </summary>
        String IConfigurationInstalledProductRequirement.Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Regular expression matched against the installed product name.
        /// </summary>
        public String RegexName
        {
            get { return _regexName; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }
                if (_regexName != value)
                {
                    _regexName = value;
                    if (this.RaisingPropertyChangedEvent)
                    {
                        this.RaisePropertyChanged("RegexName");
                    }
                }
            }
        }

        String IConfigurationInstalledProductRequirement.RegexName
        {
            get { return _regexName; }
        }

        /// <summary>
        /// Regular expression matched against the installed product version.
        /// </summary>
        public String RegexVersion
        {
            get { return _regexVersion; }
            set
            {
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }
                if (_regexVersion != value)
                {
                    _regexVersion = value;
                    if (this.RaisingPropertyChangedEvent)
                    {
                        this.RaisePropertyChanged("RegexVersion");
                    }
                }
            }
        }

        String IConfigurationInstalledProductRequirement.RegexVersion
        {
            get { return _regexVersion; }
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationInstalledProductRequirement()
        {
            // Runs every setter, so the fields start at the controller defaults and events fire
            // only if the base already raises them.
            this.Reset();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">Object to copy from.</param>
        public ConfigurationInstalledProductRequirement(ConfigurationInstalledProductRequirement other)
            : this()
        {
            // Reset has already run through this(), so any property the copy does not set keeps
            // its default.
            this.DeepCopyFromInternal(other);
        }

        #endregion // Constructor(s)

        #region Public Methods

        /// <summary>
        /// Resets all properties back to their default state.
        /// </summary>
        public virtual void Reset()
        {
            NameReset();
            RegexNameReset();
            RegexVersionReset();
        }

        /// <summary>
        /// Resets the Name property back to its default state.
        /// </summary>
        public void NameReset()
        {
            this.Name = NameController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the RegexName property back to its default state.
        /// </summary>
        public void RegexNameReset()
        {
            this.RegexName = RegexNameController.GetDefaultValue();
        }

        /// <summary>
        /// Resets the RegexVersion property back to its default state.
        /// </summary>
        public void RegexVersionReset()
        {
            this.RegexVersion = RegexVersionController.GetDefaultValue();
        }

        #endregion // Public Methods

        #region ShallowCopying

        /// <summary>
        /// Shallow copies all of the properties from another object.
        /// </summary>
        /// <param name="other">Object to copy from.</param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            // The base copy runs first; if other is not this type only the base part is copied,
            // without an error.
            base.ShallowCopyFromInternal(other);
            ConfigurationInstalledProductRequirement otherObject = (other as ConfigurationInstalledProductRequirement);
            if (otherObject != null)
            {
                this.Name = otherObject.Name;
                this.RegexName = otherObject.RegexName;
                this.RegexVersion = otherObject.RegexVersion;
            }
        }

        /// <summary>
        /// Shallow copies all of the properties from another object.
        /// </summary>
        /// <param name="other">Object to copy from.</param>
        public void ShallowCopyFrom(ConfigurationInstalledProductRequirement other)
        {
            this.ShallowCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a new object and shallow copies all of the properties from this object to it.
        /// </summary>
        protected override DataObject ShallowCopyInternal()
        {
            ConfigurationInstalledProductRequirement other = new ConfigurationInstalledProductRequirement();
            other.ShallowCopyFrom(this);
            return other;
        }

        /// <summary>
        /// Creates a new object and shallow copies all of the properties from this object to it.
        /// </summary>
        public new ConfigurationInstalledProductRequirement ShallowCopy()
        {
            return (this.ShallowCopyInternal() as ConfigurationInstalledProductRequirement);
        }

        #endregion // ShallowCopying

        #region DeepCopying

        /// <summary>
        /// Performs a deep copy from a given other object to this object.
        /// </summary>
        /// <param name="other">Object to copy from.</param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            // Each string goes through its controller's DeepCopy rather than a plain assignment,
            // so the copy rule stays with the controller.
            base.DeepCopyFromInternal(other);
            ConfigurationInstalledProductRequirement otherObject = (other as ConfigurationInstalledProductRequirement);
            if (otherObject != null)
            {
                this.Name = NameController.DeepCopy(otherObject.Name);
                this.RegexName = RegexNameController.DeepCopy(otherObject.RegexName);
                this.RegexVersion = RegexVersionController.DeepCopy(otherObject.RegexVersion);
            }
        }

        /// <summary>
        /// Performs a deep copy from a given other object to this object.
        /// </summary>
        /// <param name="other">Object to copy from.</param>
        public void DeepCopyFrom(ConfigurationInstalledProductRequirement other)
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a new object and performs a deep copy from this object to it.
        /// </summary>
        protected override DataObject DeepCopyInternal()
        {
            ConfigurationInstalledProductRequirement other = new ConfigurationInstalledProductRequirement();
            other.DeepCopyFrom(this);
            return other;
        }

        /// <summary>
        /// Creates a new object and performs a deep copy from this object to it.
        /// </summary>
        public new ConfigurationInstalledProductRequirement DeepCopy()
        {
            return (this.DeepCopyInternal() as ConfigurationInstalledProductRequirement);
        }

        #endregion // DeepCopying

        #region Default State

        /// <summary>
        /// States if this object is currently in the default state.
        /// </summary>
        /// <returns>True if the object is in the default state, false otherwise.</returns>
        public override bool InDefaultState()
        {
            // Uses &= rather than && so every check runs, and the result is true only when the
            // base and all three properties are at their defaults.
            bool result = base.InDefaultState();
            result &= NameInDefaultState();
            result &= RegexNameInDefaultState();
            result &= RegexVersionInDefaultState();
            return result;
        }

        /// <summary>
        /// States if the Name property is currently in the default state.
        /// </summary>
        /// <returns>True if the object is in the default state, false otherwise.</returns>
        public bool NameInDefaultState()
        {
            return NameController.InDefaultState(this.Name);
        }

        /// <summary>
        /// States if the RegexName property is currently in the default state.
        /// </summary>
        /// <returns>True if the object is in the default state, false otherwise.</returns>
        public bool RegexNameInDefaultState()
        {
            return RegexNameController.InDefaultState(this.RegexName);
        }

        /// <summary>
        /// States if the RegexVersion property is currently in the default state.
        /// </summary>
        /// <returns>True if the object is in the default state, false otherwise.</returns>
        public bool RegexVersionInDefaultState()
        {
            return RegexVersionController.InDefaultState(this.RegexVersion);
        }

        #endregion // Default State

        #region Serialisation

        /// <summary>
        /// Meta-data Deserialization Method (Deserializes this from its XML
        /// meta-data serialisation format).
        /// </summary>
        /// <param name="unparsed">Unparsed XML data.</param>
        public override void MetaDeserialize(XElement unparsed)
        {
            // Missing elements leave the property unchanged rather than resetting it, so loading
            // onto a used instance can keep old values; call Reset first for a clean load.
            base.MetaDeserialize(unparsed);
            XElement NameElement = unparsed.Element("Name");
            if (NameElement != null)
            {
                this.Name = NameController.MetaDeserialize(NameElement);
            }
            XElement RegexNameElement = unparsed.Element("RegexName");
            if (RegexNameElement != null)
            {
                this.RegexName = RegexNameController.MetaDeserialize(RegexNameElement);
            }
            XElement RegexVersionElement = unparsed.Element("RegexVersion");
            if (RegexVersionElement != null)
            {
                this.RegexVersion = RegexVersionController.MetaDeserialize(RegexVersionElement);
            }
        }

        /// <summary>
        /// Meta-data Serialisation Method (Serialises this to its XML
        /// meta-data serialisation format).
        /// </summary>
        /// <param name="serializeDefaultValues">If True, will include elements that are in their default state.  Defaults to False.</param>
        /// <param name="indentation">The number of characters that should be inserted at the start of each line after each line ending. Default is 0.</param>
        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement ElementItem = base.MetaSerialize(serializeDefaultValues, indentation);
            // The element name and the "type" attribute both use the fully qualified type name
            // with dots replaced by double underscores, and MetaDeserialize does not check either,
            // so renaming here changes the stored format.
            ElementItem.Name = "LORVIVIO__TechArt__Launcher__ConfigurationInstalledProductRequirement";
            ElementItem.SetAttributeValue("type", "LORVIVIO__TechArt__Launcher__ConfigurationInstalledProductRequirement");

            // A property is written only when it differs from its default or when defaults are
            // requested; an omitted element is skipped on load and the current value is kept.
            if (!this.NameInDefaultState() || serializeDefaultValues)
            {
                XElement NameElement = NameController.MetaSerialize(this.Name, serializeDefaultValues, indentation + 1);
                // The controller may return no element, and in that case the property is left out
                // of the output.
                if (NameElement != null)
                {
                    NameElement.Name = "Name";
                    ElementItem.Add(NameElement);
                }
            }

            if (!this.RegexNameInDefaultState() || serializeDefaultValues)
            {
                XElement RegexNameElement = RegexNameController.MetaSerialize(this.RegexName, serializeDefaultValues, indentation + 1);
                if (RegexNameElement != null)
                {
                    RegexNameElement.Name = "RegexName";
                    ElementItem.Add(RegexNameElement);
                }
            }

            if (!this.RegexVersionInDefaultState() || serializeDefaultValues)
            {
                XElement RegexVersionElement = RegexVersionController.MetaSerialize(this.RegexVersion, serializeDefaultValues, indentation + 1);
                if (RegexVersionElement != null)
                {
                    RegexVersionElement.Name = "RegexVersion";
                    ElementItem.Add(RegexVersionElement);
                }
            }

            return ElementItem;
        }

        #endregion // Serialisation

        #region Locking

        /// <summary>
        /// Recursively locks this object and all underlying data objects.
        /// </summary>
        public override void Lock()
        {
            // The object is locked before its properties, which leaves the setters unusable from
            // here on.
            base.Lock();
            NameController.Lock(this.Name);
            RegexNameController.Lock(this.RegexName);
            RegexVersionController.Lock(this.RegexVersion);
        }

        #endregion // Locking

        #region Read-Only Interpretation

        /// <summary>
        /// Creates a new read-only object and performs a shallow copy from this object to it.
        /// </summary>
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // The view is built from this instance itself, not from a copy.
            return new ReadOnlyConfigurationInstalledProductRequirement(this);
        }

        /// <summary>
        /// Creates a new read-only object and performs a shallow copy from this object to it.
        /// </summary>
        public new ReadOnlyConfigurationInstalledProductRequirement ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlyConfigurationInstalledProductRequirement);
        }

        #endregion // Read-Only Interpretation

        #region Hashing

        /// <summary>
        /// Hashes this object and public properties into the HashStream.
        /// </summary>
        /// <param name="hashStream">HashStream that will be operated on.</param>
        public override void Hash(HashStream hashStream)
        {
            // The order base, Name, RegexName, RegexVersion is part of the hash value; reordering
            // or adding a property changes hashes already stored.
            base.Hash(hashStream);
            NameController.Hash(this.Name, hashStream);
            RegexNameController.Hash(this.RegexName, hashStream);
            RegexVersionController.Hash(this.RegexVersion, hashStream);
        }

        #endregion

        #region Factory Creation Methods

        /// <summary>
        /// Function to create a ConfigurationInstalledProductRequirement object from a filename path.
        /// </summary>
        /// <param name="filePath">The file path to load from.</param>
        /// <param name="fileFormat">Format of the file to load.</param>
        /// <returns>Created object or null on error.</returns>
        public static ConfigurationInstalledProductRequirement Create(string filePath, FileFormat fileFormat)
        {
            // Create an object instance.
            DataControllerObject<ConfigurationInstalledProductRequirement, ConfigurationInstalledProductRequirement> controller = new DataControllerObject<ConfigurationInstalledProductRequirement, ConfigurationInstalledProductRequirement>();

            // Append the hint to the XE
            XDocument xmldoc = XDocument.Load(filePath);
            // Tags the root with its own element name as the type hint, so the controller can
            // resolve the type from a file whose root carries no "type" attribute; an existing
            // attribute is overwritten.
            xmldoc.Root.SetAttributeValue("type", xmldoc.Root.Name);

            // Descend down into the DataController load that object
            return controller.MetaDeserialize(xmldoc.Root);
        }
        
        #endregion // Factory Creation Methods
    }
}
