using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.TechArt.Collections;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Exceptions;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Encapsulates the xml file that represents the application configuration file.
    /// </summary>
    public class ApplicationConfig : DataObject, IApplicationConfig, IHashable128Bit, IDeepCopyable<ApplicationConfig>, IShallowCopyable<ApplicationConfig>
    {
        #region Fields
        /// <summary>
        /// A shared data controller that can be used to serialize/deserialize the
        /// <see cref="AdminUsers"/> object.
        /// </summary>
        private static readonly DataControllerList<string, string> AdminUsersController =
            new DataControllerList<string, string>(new DataControllerString());

        /// <summary>
        /// The private field used for the <see cref="AdminUsers"/> property.
        /// </summary>
        private LockableList<string> _adminUsers;

        /// <summary>
        /// The read only view of the <see cref="AdminUsers"/> property.
        /// </summary>
        private IReadOnlyList<string> _adminUsersReadOnlyProxy;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// The list of emails that represent the users that have administrator privileges.
        /// </summary>
        public LockableList<string> AdminUsers
        {
            get { return this._adminUsers; }
            set
            {
                // Replacing the list is refused once the object is locked; this does not stop
                // edits to the list itself.
                if (this.IsLocked)
                {
                    throw new ObjectLockedException();
                }

                // Only a different list instance counts as a change, so assigning the same list
                // after editing it raises no notification and keeps the old proxy.
                if (!ReferenceEquals(this._adminUsers, value))
                {
                    this._adminUsers = value;
                    if (this.RaisingPropertyChangedEvent)
                    {
                        // Subscribers are notified before the read-only proxy is rebuilt, so a
                        // handler reading the interface view in that moment still sees the
                        // previous list.
                        this.RaisePropertyChanged("AdminUsers");
                    }

                    // Rebuilt on every swap so the interface view always follows the current list.
                    this._adminUsersReadOnlyProxy = AdminUsersController.AsReadOnly(this.AdminUsers);
                }
            }
        }
        
        /// <summary>
        /// The list of emails that represent the users that have administrator privileges.
        /// </summary>
        IReadOnlyList<string> IApplicationConfig.AdminUsers
        {
            // Read through IApplicationConfig this returns the read-only proxy, not the editable
            // list.
            get { return this._adminUsersReadOnlyProxy; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Resets all properties to their default value.
        /// </summary>
        public virtual void Reset()
        {
            this.AdminUsersReset();
        }

        /// <summary>
        /// Resets the <see cref = "AdminUsers" /> property.
        /// </summary>
        public void AdminUsersReset()
        {
            // Goes through the property setter, so it throws once the object is locked.
            this.AdminUsers = AdminUsersController.GetDefaultValue();
        }

        /// <summary>
        /// Provides a common implementation of a shallow copy.
        /// </summary>
        /// <param name="other">
        /// The <see cref="DataObject"/> object we are copying from.
        /// </param>
        protected override void ShallowCopyFromInternal(DataObject other)
        {
            base.ShallowCopyFromInternal(other);
            ApplicationConfig otherInstance = other as ApplicationConfig;
            if (otherInstance == null)
            {
                return;
            }

            // Shallow copy shares the same list instance with the source, so edits to one show up
            // in the other.
            this.AdminUsers = otherInstance.AdminUsers;
        }

        /// <summary>
        /// Populates all the properties with that from the specified object using a shallow
        /// copy.
        /// </summary>
        /// <param name="other">
        /// The object with the properties that are to be copied.
        /// </param>
        public void ShallowCopyFrom(ApplicationConfig other)
        {
            this.ShallowCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a shallow copy of this instance.
        /// </summary>
        /// <returns>
        /// A shallow copy of this instance.
        /// </returns>
        protected override DataObject ShallowCopyInternal()
        {
            ApplicationConfig clone = new ApplicationConfig();
            clone.ShallowCopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Creates a shallow copy of this instance.
        /// </summary>
        /// <returns>
        /// A shallow copy of this instance.
        /// </returns>
        public new ApplicationConfig ShallowCopy()
        {
            // Returns null only if ShallowCopyInternal is overridden to return a different type.
            return this.ShallowCopyInternal() as ApplicationConfig;
        }

        /// <summary>
        /// Copies all of a data objects values to this instance using a deep copy.
        /// </summary>
        /// <param name="other">
        /// The data object that is to be copied from.
        /// </param>
        protected override void DeepCopyFromInternal(DataObject other)
        {
            base.DeepCopyFromInternal(other);
            ApplicationConfig otherInstance = other as ApplicationConfig;
            if (otherInstance == null)
            {
                return;
            }

            // Deep copy gives this instance its own list, independent of the source.
            this.AdminUsers = AdminUsersController.DeepCopy(otherInstance.AdminUsers);
        }

        /// <summary>
        /// Copies all of a specified data objects values to this instance using a deep copy.
        /// </summary>
        /// <param name="other">
        /// The data object that is to be copied from.
        /// </param>
        public void DeepCopyFrom(ApplicationConfig other)
        {
            this.DeepCopyFromInternal(other);
        }

        /// <summary>
        /// Creates a deep copy of the current <see cref="ApplicationConfig"/> instance.
        /// </summary>
        /// <returns>
        /// A full copy of the current <see cref="ApplicationConfig"/> instance.
        /// </returns>
        protected override DataObject DeepCopyInternal()
        {
            ApplicationConfig clone = new ApplicationConfig();
            clone.DeepCopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Creates a deep copy of the current <see cref="ApplicationConfig"/> instance.
        /// </summary>
        /// <returns>
        /// A full copy of the current <see cref="ApplicationConfig"/> instance.
        /// </returns>
        public new ApplicationConfig DeepCopy()
        {
            return this.DeepCopyInternal() as ApplicationConfig;
        }

        /// <summary>
        /// Returns a value indicating whether all the properties of this object are in their default
        /// state.
        /// </summary>
        /// <returns>
        /// True if all the properties are in their default state; otherwise, false.
        /// </returns>
        public override bool InDefaultState()
        {
            // Short-circuits, so the admin user check only runs when the base reports its default
            // state.
            return
                base.InDefaultState()
                && this.AdminUsersInDefaultState();
        }

        /// <summary>
        /// Returns a value indicating whether the <see cref="AdminUsers"/> property is
        /// currently in its default state.
        /// </summary>
        /// <returns>
        /// True if the <see cref="AdminUsers"/> property is currently in its default state;
        /// otherwise, false.
        /// </returns>
        public bool AdminUsersInDefaultState()
        {
            return AdminUsersController.InDefaultState(this.AdminUsers);
        }

        /// <summary>
        /// Applies values stored in a meta file to variables.
        /// </summary>
        /// <param name="unparsed">
        /// The unparsed data passed from the parent data controller.
        /// </param> 
        public override void MetaDeserialize(XElement unparsed)
        {
            base.MetaDeserialize(unparsed);

            // A missing AdminUsers element leaves the current value unchanged rather than
            // resetting it.
            XElement AdminUsersElement = unparsed.Element("AdminUsers");
            if (AdminUsersElement != null)
            {
                this.AdminUsers = AdminUsersController.MetaDeserialize(AdminUsersElement);
            }
        }

        /// <summary>
        /// Generates an <see cref="XElement"/> that represents the current <see cref="ApplicationConfig"/>
        /// instance.
        /// </summary>
        /// <param name="serializeDefaultValues">
        /// A value indicating whether properties values that are in their default state need to be
        /// serialized.
        /// </param>
        /// <param name="indentation">
        /// The number of tabs that should be used to indent the element.
        /// </param>
        /// <returns>
        /// An <see cref="XElement"/> that represents the current <see cref="ApplicationConfig"/>
        /// instance.
        /// </returns>
        public override XElement MetaSerialize(bool serializeDefaultValues = false, uint indentation = 0)
        {
            XElement meta = base.MetaSerialize(serializeDefaultValues, indentation);
            // The element name must match the name the loader expects when reading the file back.
            meta.Name = "LORVIVIO__TechArt__UI__ApplicationConfig";
            meta.SetAttributeValue("type", "LORVIVIO__TechArt__UI__ApplicationConfig");

            // Default values are written only when asked, keeping saved files small.
            if (!this.AdminUsersInDefaultState() || serializeDefaultValues)
            {
                XElement AdminUsersElement =
                    AdminUsersController.MetaSerialize(this.AdminUsers, serializeDefaultValues, indentation + 1);
                if (AdminUsersElement != null)
                {
                    // Renamed so MetaDeserialize finds it under the name it looks up.
                    AdminUsersElement.Name = "AdminUsers";
                    meta.Add(AdminUsersElement);
                }
            }

            return meta;
        }

        /// <summary>
        /// Locks the current object so that none of its properties can be changed.
        /// </summary>
        public override void Lock()
        {
            base.Lock();
            // Locks the list as well as this object, so its contents can no longer change.
            AdminUsersController.Lock(this.AdminUsers);
        }

        /// <summary>
        /// Creates a read only version of this instance.
        /// </summary>
        /// <returns>
        /// A read only version of this instance.
        /// </returns>
        protected override ReadOnlyDataObject ToReadOnlyInternal()
        {
            // Building the read-only wrapper locks this instance in place rather than copying it.
            return new ReadOnlyApplicationConfig(this);
        }

        /// <summary>
        /// Creates a read only version of this instance.
        /// </summary>
        /// <returns>
        /// A read only version of this instance.
        /// </returns>
        public new ReadOnlyApplicationConfig ToReadOnly()
        {
            return this.ToReadOnlyInternal() as ReadOnlyApplicationConfig;
        }

        /// <summary>
        /// Hashes parts of the data-objects current state to a hashing stream.
        /// </summary>
        /// <param name="hashStream">
        /// The hashing stream the values are to be hashed to.
        /// </param>
        public override void Hash(HashStream hashStream)
        {
            base.Hash(hashStream);
            // Base state is hashed first and admin users after, so reordering these calls changes
            // the resulting hash.
            AdminUsersController.Hash(this.AdminUsers, hashStream);
        }

        /// <summary>
        /// Static helper function that can be used to create a new <see cref="ApplicationConfig"/>
        /// instance and loads the properties from a file.
        /// </summary>
        /// <param name="filePath">
        /// The path to the meta file that contains the property information.
        /// </param>
        /// <param name="fileFormat">
        /// A value indicating the file format of the specified data file.
        /// </param>
        /// <returns>
        /// A <see cref="ApplicationConfig"/> instance with all the values read from the
        /// specified file.
        /// </returns>
        public static ApplicationConfig Create(string filePath, FileFormat fileFormat)
        {
            DataControllerObject<ApplicationConfig, ApplicationConfig> objectController =
                new DataControllerObject<ApplicationConfig, ApplicationConfig>();
            XDocument xmlDoc = XDocument.Load(filePath);
            // The type attribute is set to the root's own name so the object controller accepts
            // files that do not carry one.
            xmlDoc.Root.SetAttributeValue("type", xmlDoc.Root.Name);
            // Throws if the file is missing or not valid XML; XDocument.Load does not return null.
            return objectController.MetaDeserialize(xmlDoc.Root);
        }
        #endregion // Methods
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationConfig"/> class.
        /// </summary>
        public ApplicationConfig()
        {
            // Every new instance starts from default values before any copy or load is applied.
            this.Reset();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationConfig"/> class.
        /// </summary>
        /// <param name="other">
        /// The object that is to be copied.
        /// </param>
        public ApplicationConfig(ApplicationConfig other)
            : this()
        {
            // The default constructor runs first, then the deep copy replaces the defaults.
            this.DeepCopyFromInternal(other);
        }
        #endregion // Constructor(s)
    }
}
