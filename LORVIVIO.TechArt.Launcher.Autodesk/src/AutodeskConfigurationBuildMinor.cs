/*
 * Holds a single license server override string for a minor configuration build on top of
 * ConfigurationBuildMinor, managed through one static string controller. Each base operation
 * (reset, shallow and deep copy, default-state check, XML serialization, lock and hashing) runs
 * the base version first and then handles this one property. The setter throws once the object is
 * locked and raises a change notification only when the text actually changes. ToReadOnly hands
 * out a read-only wrapper whose constructor locks this instance. Create builds an instance from an
 * XML file by way of a generic object controller.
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
    public class AutodeskConfigurationBuildMinor :
        ConfigurationBuildMinor,
        IAutodeskConfigurationBuildMinor,
        IDeepCopyable<AutodeskConfigurationBuildMinor>,
        IShallowCopyable<AutodeskConfigurationBuildMinor>
    {
        #region Variables
        /// <summary>
        /// Static and so shared by every instance. It supplies the default value and handles the
        /// per-value copy, default check, XML conversion, lock and hash for LicenseServerOverride.
        /// </summary>
        private static readonly DataControllerString LicenseServerOverrideController = new DataControllerString(null);
        #endregion

        #region IAutodeskConfigurationBuildMinor Properties

        /// <summary>
        /// Gets or sets the value for the <see cref="LicenseServerOverride" /> property.
        /// </summary>
        public String LicenseServerOverride
        {
            get { return this._licenseServerOverride; }
            set
            {
                // Lock is checked before equality, so even assigning the current value throws on a
                // locked object.
                if (this.IsLocked)
                {
                    throw (new ObjectLockedException());
                }

                // Strings compare by text, so an equal string changes nothing and raises no event.
                if (this._licenseServerOverride != value)
                {
                    this._licenseServerOverride = value;
                    // With notifications switched off the field still changes, only silently.
                    if (this.RaisingPropertyChangedEvent)
                    {
                        RaisePropertyChanged("LicenseServerOverride");
                    }
                }
            }
        }
        /// <summary>
        /// This read-only interface getter reads the field directly, and the read-only wrapper
        /// reads the value through it.
        /// </summary>
        String IAutodeskConfigurationBuildMinor.LicenseServerOverride
        {
            get { return (this._licenseServerOverride); }
        }
        private string _licenseServerOverride;
        #endregion // IAutodeskConfigurationBuildMinor Properties

        #region IAutodeskConfigurationBuildMinor - Reset Methods

        public override void Reset()
        {
            // Base first, then the override. The reset goes through the setter, so it throws when
            // the object is locked.
            base.Reset();
            LicenseServerOverrideReset();
        }

        /// <summary>
        /// Resets the <see cref="LicenseServerOverride" /> property to it's controllers default value.
        /// </summary>
        public void LicenseServerOverrideReset()
        {
            // Uses the setter rather than the field, so lock and notification rules apply to
            // resets too.
            this.LicenseServerOverride = LicenseServerOverrideController.GetDefaultValue();
        }
        #endregion // IAutodeskConfigurationBuildMinor - Reset Methods

        #region IAutodeskConfigurationBuildMinor - Shallow/Deep Copy Methods

        /// <summary>
        /// Implements Shallow Copy method that is used to perform all shallow copies of this object
        /// </summary>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            // Only an AutodeskConfigurationBuildMinor source contributes LicenseServerOverride;
            // any other DataObject copies just the base state, and a null one skips this block.
            AutodeskConfigurationBuildMinor other_ = (other as AutodeskConfigurationBuildMinor);
            if (other_ != null)
            {
                // Assigned directly, not through the controller's DeepCopy as in
                // DeepCopyFromInternal.
                this.LicenseServerOverride = other_.LicenseServerOverride;
            }
        }

        /// <summary>
        /// Copies the passed in object's State to this's
        /// </summary>
        public void ShallowCopyFrom(AutodeskConfigurationBuildMinor other)
        {
            ShallowCopyFromInternal(other);
        }

        protected override DataObject ShallowCopyInternal()
        {
            // The constructor has already reset the new instance, and the copy then overwrites it.
            AutodeskConfigurationBuildMinor autodeskConfigurationBuildMinor = new AutodeskConfigurationBuildMinor();
            autodeskConfigurationBuildMinor.ShallowCopyFrom(this);
            return autodeskConfigurationBuildMinor;
        }

        /// <summary>
        /// Obtains a copy of this object with all sub-objects replaced by shallow copies
        /// </summary>
        public new AutodeskConfigurationBuildMinor ShallowCopy()
        {
            // Hides the base method to return the derived type; the result is null only if
            // ShallowCopyInternal returns another type.
            return (this.ShallowCopyInternal() as AutodeskConfigurationBuildMinor);
        }

        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            AutodeskConfigurationBuildMinor other_ = (other as AutodeskConfigurationBuildMinor);
            if (other_ != null)
            {
                // Copied through the controller. The setter still throws if this object is locked.
                this.LicenseServerOverride = LicenseServerOverrideController.DeepCopy(other_.LicenseServerOverride);
            }
        }

        public void DeepCopyFrom(AutodeskConfigurationBuildMinor other)
        {
            this.DeepCopyFromInternal(other);
        }

        protected override DataObject DeepCopyInternal()
        {
            // Same construct-then-copy pattern as ShallowCopyInternal, on the deep path.
            AutodeskConfigurationBuildMinor autodeskConfigurationBuildMinor = new AutodeskConfigurationBuildMinor();
            autodeskConfigurationBuildMinor.DeepCopyFrom(this);
            return autodeskConfigurationBuildMinor;
        }

        /// <summary>
        /// Obtains a copy of this object with all sub-objects replaced by deep copies
        /// </summary>
        public new AutodeskConfigurationBuildMinor DeepCopy()
        {
            return (this.DeepCopyInternal() as AutodeskConfigurationBuildMinor);
        }
        #endregion // IAutodeskConfigurationBuildMinor - Shallow/Deep Copy Methods

        #region IAutodeskConfigurationBuildMinor - Default State Methods

        /// <summary>
        /// Determines whether all properties on this object are currently set to their default values
        /// </summary>
        public override Boolean InDefaultState()
        {
            // Short-circuits: the override is checked only when all base properties are at their
            // defaults.
            return (base.InDefaultState() &&
                this.LicenseServerOverrideInDefaultState());
        }

        /// <summary>
        /// Determines whether the <see cref="LicenseServerOverride" /> property is currently set to its controllers default value.
        /// </summary>
        public Boolean LicenseServerOverrideInDefaultState()
        {
            return (LicenseServerOverrideController.InDefaultState(this.LicenseServerOverride));
        }
        #endregion // IAutodeskConfigurationBuildMinor - Default State Methods

        #region IAutodeskConfigurationBuildMinor - Meta-Data Serialisation Methods

        /// <summary>
        /// Sets the state of the object to that defined in the provided xml fragment
        /// </summary>
        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);

            // A missing element keeps the current value, and only the first element with this name
            // is read.
            XElement unparsedLicenseServerOverride = unparsed.Element("LicenseServerOverride");
            if (unparsedLicenseServerOverride != null)
            {
                // Assigns through the setter, so a locked object throws here.
                this.LicenseServerOverride = LicenseServerOverrideController.MetaDeserialize(unparsedLicenseServerOverride);
            }
        }

        /// <summary>
        /// Serialises the state of the object to a xml fragment
        /// </summary>
        public override XElement MetaSerialize(Boolean serializeDefaultValues=false, UInt32 indentation=0)
        {
            XElement serialized = base.MetaSerialize(serializeDefaultValues, indentation);
            // Element name and type attribute get the same string, matching what Create puts on a
            // loaded root.
            serialized.Name = "LORVIVIO__TechArt__Launcher__Autodesk__AutodeskConfigurationBuildMinor";
            serialized.SetAttributeValue("type", "LORVIVIO__TechArt__Launcher__Autodesk__AutodeskConfigurationBuildMinor");
            // Written only when the value is not at its default or when serializeDefaultValues is
            // true. Example: with serializeDefaultValues false and the override at its default, no
            // child is added here.
            if (!this.LicenseServerOverrideInDefaultState() || serializeDefaultValues)
            {
                // Indented one level deeper than this element.
                XElement serializedLicenseServerOverride = LicenseServerOverrideController.MetaSerialize(this.LicenseServerOverride, serializeDefaultValues, (indentation + 1));
                if (serializedLicenseServerOverride != null)
                {
                    // Renamed so that MetaDeserialize finds it by this exact name. A null result
                    // from the controller adds nothing.
                    serializedLicenseServerOverride.Name = "LicenseServerOverride";
                    serialized.Add(serializedLicenseServerOverride);
                }
            }
            return (serialized);
        }
        #endregion // IAutodeskConfigurationBuildMinor - Meta-Data Serialisation Methods

        #region IAutodeskConfigurationBuildMinor - Lock Methods

        public override void Lock()
        {
            base.Lock();
            // Base lock first, then the current value is handed to its controller.
            LicenseServerOverrideController.Lock(this.LicenseServerOverride);
        }
        #endregion // IAutodeskConfigurationBuildMinor - Lock Methods

        #region DataObject overrides

        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // The wrapper's constructor locks this very instance, not a copy.
            return new ReadOnlyAutodeskConfigurationBuildMinor(this);
        }

        /// <summary>
        /// Provides a type-checked read-only version of the ToReadOnly method to the caller so it doesn't have to perform the null checking herself
        /// </summary>
        public new ReadOnlyAutodeskConfigurationBuildMinor ToReadOnly()
        {
            return (this.ToReadOnlyInternal() as ReadOnlyAutodeskConfigurationBuildMinor);
        }
        #endregion // DataObject overrides

        #region IHashable128Bit Implementation Methods

        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // Fed in after the base values; reordering the calls would change the hash.
            LicenseServerOverrideController.Hash(this.LicenseServerOverride, hashStream);
        }
        #endregion // IHashable128Bit Implementation Methods

        #region Static Create methods
        /// <summary>
        /// Create a AutodeskConfigurationBuildMinor object from a config file.
        /// </summary>
        /// <param name="filePath">File Path</param>
        public static AutodeskConfigurationBuildMinor Create(String filePath, FileFormat fileFormat)
        {
            DataControllerObject<AutodeskConfigurationBuildMinor, AutodeskConfigurationBuildMinor> dataController = new DataControllerObject<AutodeskConfigurationBuildMinor, AutodeskConfigurationBuildMinor>();
            // XDocument.Load throws if the file cannot be read or parsed as XML.
            XDocument xmlDocument = XDocument.Load(filePath);
            // The root gets a type attribute equal to its own name before the controller
            // deserializes it.
            xmlDocument.Root.SetAttributeValue("type", xmlDocument.Root.Name);
            // Null if the controller's result is not an AutodeskConfigurationBuildMinor.
            return (dataController.MetaDeserialize(xmlDocument.Root) as AutodeskConfigurationBuildMinor);
        }
        #endregion // Static Create methods

        #region Constructors
        public AutodeskConfigurationBuildMinor()
            : base()
        {
            // Runs the most derived Reset, so every property starts at its controller default.
            Reset();
        }
        public AutodeskConfigurationBuildMinor(AutodeskConfigurationBuildMinor other)
            : this()
        {
            // this() resets every property first, then every value is deep-copied from other.
            this.DeepCopyFromInternal(other);
        }
        #endregion
    }

} // LORVIVIO.TechArt.Launcher.Autodesk namespace
