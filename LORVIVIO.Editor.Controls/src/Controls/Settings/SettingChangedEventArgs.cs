namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// Provides additional event information for the <see cref="SettingChangedEventArgs"/> event.
    /// </summary>
    public class SettingChangedEventArgs : SettingChangedEventArgs<string>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingChangedEventArgs"/> class.
        /// </summary>
        /// <param name="key">
        /// The key of the setting that has changed.
        /// </param>
        /// <param name="oldValue">
        /// The value as a string of the setting before it changed.
        /// </param>
        /// <param name="newValue">
        /// The value as a string of the setting after it changed.
        /// </param>
        internal SettingChangedEventArgs(SettingStoreKey key, string oldValue, string newValue)
            : base(key, oldValue, newValue)
        {
        }
        #endregion Constructors
    } // LORVIVIO.Editor.Controls.Settings.SettingChangedEventArgs {Class}

    /// <summary>
    /// Provides additional event information for the generic
    /// <see cref="SettingChangedEventArgs{T}"/> event.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the setting that has changed.
    /// </typeparam>
    public class SettingChangedEventArgs<T> : ValueChangedEventArgs<T>
    {
        #region Fields

        /// <summary>
        /// The private field used for the <see cref="Key"/> property.
        /// </summary>
        private readonly SettingStoreKey _settingKey;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingChangedEventArgs{T}"/> class.
        /// </summary>
        /// <param name="key">
        /// The key of the setting that has changed.
        /// </param>
        /// <param name="oldValue">
        /// The value of the setting before it changed.
        /// </param>
        /// <param name="newValue">
        /// The value of the setting after it changed
        /// </param>
        internal SettingChangedEventArgs(SettingStoreKey key, T oldValue, T newValue)
            : base(oldValue, newValue)
        {
            // The key lets one shared handler tell apart which setting raised the change.
            _settingKey = key;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the settings key of the setting that has changed.
        /// </summary>
        public SettingStoreKey Key
        {
            // The same key object that was passed to SetSetting, so it compares through the key's
            // own equality.
            get { return _settingKey; }
        }

        #endregion Properties
    } // LORVIVIO.Editor.Controls.Settings.SettingChangedEventArgs{T} {Class}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
