namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// Represents a group setting stored within a settings group. This class represents a setting
    /// value and the setting key that it is bound to.
    /// </summary>
    internal class GroupSetting
    {
        #region Fields

        /// <summary>
        /// The private field used for the <see cref="Name"/> property.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// The private field used for the <see cref="Value"/> property.
        /// </summary>
        private readonly string _value;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupSetting"/> class.
        /// </summary>
        /// <param name="name">
        /// The name part of the setting key value that relates to this settings value.
        /// </param>
        /// <param name="value">
        /// The value of the setting.
        /// </param>
        public GroupSetting(string name, string value)
        {
            // The name is kept exactly as read from the file; AddGroups pairs it with the group id
            // to form the lookup key.
            _name = name;
            // The value stays as raw text; it is converted to the registered type only when the
            // setting is read back.
            _value = value;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the name part of the setting key value that relates to this settings value.
        /// </summary>
        public string Name
        {
            // Nothing here checks the name, so a null or duplicate name from the file is passed on
            // as it is.
            get { return _name; }
        }

        /// <summary>
        /// Gets the value of the setting.
        /// </summary>
        public string Value
        {
            // May be null or empty if the file gave no value; the string-to-value conversion
            // decides what that means for each type.
            get { return _value; }
        }

        #endregion Properties
    } // LORVIVIO.Editor.Controls.Settings.GroupSetting {Class}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
