using System;
using System.Collections.Generic;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// Reads and writes this settings file from/to disk. Contains all of the possible
    /// settings values.
    /// </summary>
    public class SingleFileSettingsStore : ISettingsStore
    {
        #region Fields

        /// <summary>
        /// A value indicating the filename that this session is to work on.
        /// </summary>
        private readonly string _filename;

        /// <summary>
        /// The inner settings store implementation that is being used by this store.
        /// </summary>
        private readonly SettingsStoreImpl _innerStore;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleFileSettingsStore"/> class
        /// using the specified filename as the settings file that is to be worked on.
        /// </summary>
        /// <param name="filename">
        /// The settings file to work on.
        /// </param>
        public SingleFileSettingsStore(string filename)
        {
            // Load and Save always use this one file; the path is not checked here.
            _filename = filename;
            _innerStore = new SettingsStoreImpl();
            // Events from the inner store are raised again with this object as sender, so
            // listeners never see the inner store.
            _innerStore.Loaded += (s, e) =>
                {
                    var handler = this.Loaded;
                    if (handler != null)
                    {
                        handler(this, e);
                    }
                };
            // The event args are passed on unchanged, so their key and string values are the inner
            // store's.
            _innerStore.SettingChanged += (s, e) =>
                {
                    var handler = this.SettingChanged;
                    if (handler != null)
                    {
                        handler(this, e);
                    }
                };
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Occurs when the settings store has been loaded from disk.
        /// </summary>
        public event EventHandler Loaded;

        /// <summary>
        /// Occurs when a setting has changed within this store.
        /// </summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this settings store has been loaded from disk.
        /// </summary>
        public bool IsLoaded
        {
            // True only after Load has finished, even when reading recorded errors.
            get { return _innerStore.IsLoaded; }
        }

        /// <summary>
        /// Gets a list of all of the registered setting pages.
        /// </summary>
        public IReadOnlyList<ISettingsPage> SettingPages
        {
            get { return _innerStore.SettingPages; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Registers the specified delegate so that it is called when the value of the
        /// specified setting changes.
        /// </summary>
        /// <typeparam name="T">
        /// The type that the setting value has been registered with.
        /// </typeparam>
        /// <param name="handler">
        /// The delegate that represents the handler that is to be registered.
        /// </param>
        /// <param name="setting">
        /// The setting whose value will trigger the specified handler when it changes.
        /// </param>
        public void AddHandler<T>(EventHandler<SettingChangedEventArgs<T>> handler, SettingStoreKey setting)
        {
            // Type and registration checks are done by the inner store.
            _innerStore.AddHandler(handler, setting);
        }

        /// <summary>
        /// Returns a value indicating whether this store contains a setting values for the
        /// specified settings group.
        /// </summary>
        /// <param name="id">
        /// The id of the settings group that is being queried.
        /// </param>
        /// <returns>
        /// True if this settings store contains a value for the specified settings group; otherwise
        /// false.
        /// </returns>
        public bool ContainsSettingsGroup(Guid id)
        {
            // Counts only stored values, not registrations.
            return _innerStore.ContainsSettingsGroup(id);
        }

        /// <summary>
        /// Gets the value for the specified setting.
        /// </summary>
        /// <typeparam name="T">
        /// The type that the setting value has been registered with.
        /// </typeparam>
        /// <param name="key">
        /// The key of the setting that is to be returned.
        /// </param>
        /// <returns>
        /// The value for the specified setting if it exists; otherwise the registered fallback
        /// value.
        /// </returns>
        public T GetSetting<T>(SettingStoreKey key)
        {
            // Throws for a key that is not registered or a T that does not match.
            return _innerStore.GetSetting<T>(key);
        }

        /// <summary>
        /// Returns a value indicating whether the specified setting key has been registered
        /// within this store.
        /// </summary>
        /// <param name="key">
        /// The setting that is being queries.
        /// </param>
        /// <returns>
        /// True if the specified setting key has been registered within this store; otherwise
        /// false.
        /// </returns>
        public bool HasKeyRegistered(SettingStoreKey key)
        {
            // Checks registrations, not stored values; see the inner store.
            return _innerStore.HasKeyRegistered(key);
        }

        /// <summary>
        /// Gets a value indicating whether the value of the specified setting is the
        /// same as the values default.
        /// </summary>
        /// <param name="key">
        /// The setting that is being queried.
        /// </param>
        /// <returns>
        /// True if the value of the specified settingis the same as the values default;
        /// otherwise, false.
        /// </returns>
        public bool IsDefault(SettingStoreKey key)
        {
            // True when no value is stored, so reads give the fallback; see the inner store.
            return _innerStore.IsDefault(key);
        }

        /// <summary>
        /// Loads the settings file specified during construction so that this settings store
        /// contains it's values.
        /// </summary>
        public void Load()
        {
            // A new reader loads the schema each time Load is called.
            SettingsXmlReader reader = new SettingsXmlReader();
            // Read errors such as a missing file are recorded in the inner store and do not throw,
            // so Loaded still fires.
            reader.Read(_innerStore, _filename);
            // Loaded fires after every Load, including one that read nothing.
            _innerStore.OnLoaded();
        }

        /// <summary>
        /// Registers the specified settings key with the settings store so that it can be
        /// used to store user application settings.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the setting that is being registered.
        /// </typeparam>
        /// <param name="key">
        /// The settings key that is being registered.
        /// </param>
        /// <param name="fallback">
        /// The fallback value that is to be used when the setting hasn't been set by the user.
        /// </param>
        public void RegisterSetting<T>(SettingStoreKey key, T fallback)
        {
            // A duplicate key throws from the inner store.
            _innerStore.RegisterSetting<T>(key, fallback);
        }

        /// <summary>
        /// Registers the specified settings key with the settings store so that it can be
        /// used to store user application settings.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the setting that is being registered.
        /// </typeparam>
        /// <param name="key">
        /// The settings key that is being registered.
        /// </param>
        public void RegisterSetting<T>(SettingStoreKey key)
            where T : class
        {
            // The fallback is null.
            _innerStore.RegisterSetting<T>(key);
        }

        /// <summary>
        /// Registers the specified settings page with this store. This is used by the options
        /// window to populate the list of possible pages.
        /// </summary>
        /// <param name="settingsPage">
        /// The settings page that is to be registered.
        /// </param>
        public void RegisterSettingsPage(ISettingsPage settingsPage)
        {
            // A page already registered is ignored.
            _innerStore.RegisterSettingsPage(settingsPage);
        }

        /// <summary>
        /// Removes the specfied delegate from the chain, if it exists in the chain, so that it won't
        /// be called when the user setting changes.
        /// </summary>
        /// <typeparam name="T">
        /// The type that the setting value has been registered with.
        /// </typeparam>
        /// <param name="handler">
        /// The delegate that represents the handler that is to be removed.
        /// </param>
        /// <param name="setting">
        /// The key of the setting whose value will trigger the specified handler when it changes.
        /// </param>
        public void RemoveHandler<T>(EventHandler<SettingChangedEventArgs<T>> handler, SettingStoreKey setting)
        {
            // Does nothing if the handler was never added.
            _innerStore.RemoveHandler(handler, setting);
        }

        /// <summary>
        /// Saves this store to disk to the specified filename.
        /// </summary>
        /// <remarks>
        /// This method will pick up all of the groups and settings that have been registered
        /// to this store.
        /// </remarks>
        public void Save()
        {
            SettingsXmlWriter writer = new SettingsXmlWriter();
            // Only stored values are written; registered keys still at their fallback are left
            // out.
            writer.Write(_innerStore, _filename);
        }

        /// <summary>
        /// Sets the value for the specified setting; overriding any value that was there
        /// before.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the setting that is being set.
        /// </typeparam>
        /// <param name="key">
        /// The key of the settings value that is to be set.
        /// </param>
        /// <param name="value">
        /// The setting value that is to be stored.
        /// </param>
        public void SetSetting<T>(SettingStoreKey key, T value)
        {
            // Raises change events only when the effective value differs.
            _innerStore.SetSetting<T>(key, value);
        }

        /// <summary>
        /// Sets the value for the specified setting or removes the setting value if the specified
        /// value is the same as the default value for this setting.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the setting that is being set.
        /// </typeparam>
        /// <param name="key">
        /// The key of the settings value that is to be set.
        /// </param>
        /// <param name="value">
        /// The setting value that is to be stored or removed.
        /// </param>
        public void SetSettingOrRemoveDefault<T>(SettingStoreKey key, T value)
        {
            // Values equal to the fallback are removed, so they are left out of the next save.
            _innerStore.SetSettingOrRemoveDefault<T>(key, value);
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Settings.SingleFileSettingsStore {Class}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
