using System;
using System.Collections.Generic;
using LORVIVIO.Editor.Controls.Settings.Serialisation;

namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// Represents a setting store that can store the specified settings.
    /// </summary>
    public interface ISettingsStore
    {
        #region Events

        /// <summary>
        /// Occurs when the settings have been loaded.
        /// </summary>
        event EventHandler Loaded;

        /// <summary>
        /// Occurs when one of the registered settings has been updated.
        /// </summary>
        event EventHandler<SettingChangedEventArgs> SettingChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the settings have been loaded from the persisted data store.
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Gets a read-only collection of all the registered settings pages.
        /// </summary>
        IReadOnlyList<ISettingsPage> SettingPages { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds an event handler for the value changed event for a specified setting.
        /// </summary>
        /// <param name="handler">
        /// The event handler to add.
        /// </param>
        /// <param name="setting">
        /// The identifier of the setting to add the event handler for.
        /// </param>
        void AddHandler<T>(EventHandler<SettingChangedEventArgs<T>> handler, SettingStoreKey setting);

        /// <summary>
        /// Determines whether this <see cref="ISettingsStore"/> contains a settings group with the
        /// specified id.
        /// </summary>
        /// <returns>
        /// True if this <see cref="ISettingsStore"/> contains a settings group with the specified
        /// id; otherwise, false.
        /// </returns>
        bool ContainsSettingsGroup(Guid id);

        /// <summary>
        /// Gets the setting for the specified identifier.
        /// </summary>
        /// <typeparam name="T">
        /// The setting type.
        /// </typeparam>
        /// <param name="key">
        /// The unique identifier that idenitifies the setting.
        /// </param>
        /// <returns>
        /// The setting.
        /// </returns>
        T GetSetting<T>(SettingStoreKey key);

        /// <summary>
        /// Determines whether the specified setting identifier has been registered.
        /// </summary>
        /// <param name="setting">
        /// The unique identifier that idenitifies the setting.
        /// </param>
        /// <returns>
        /// True if the setting has been registered; otherwise, false.
        /// </returns>
        bool HasKeyRegistered(SettingStoreKey setting);

        /// <summary>
        /// Determines whether the specified setting represents the default provided for the
        /// setting.
        /// </summary>
        /// <param name="key">
        /// The unique identifier that idenitifies the setting.
        /// </param>
        /// <returns>
        /// True if the setting is the default provided setting value; otherwise, false.
        /// </returns>
        bool IsDefault(SettingStoreKey key);

        /// <summary>
        /// Registers a value type setting with the specified identifier and default setting
        /// value.
        /// </summary>
        /// <typeparam name="T">
        /// The setting type.
        /// </typeparam>
        /// <param name="key">
        /// The unique identifier that idenitifies the new setting.
        /// </param>
        /// <param name="fallback">
        /// The default setting to use if the setting is added by hasn't been set yet.
        /// </param>
        void RegisterSetting<T>(SettingStoreKey key, T fallback);

        /// <summary>
        /// Registers a reference type setting with the specified identifier.
        /// </summary>
        /// <typeparam name="T">
        /// The setting type.
        /// </typeparam>
        /// <param name="key">
        /// The unique identifier that idenitifies the new setting.
        /// </param>
        void RegisterSetting<T>(SettingStoreKey key)
            where T : class;

        /// <summary>
        /// Registers a settings page with the store instance; allowing any settings on the page to
        /// be edited by the user.
        /// </summary>
        /// <param name="settingsPage">
        /// The settings page to register.
        /// </param>
        void RegisterSettingsPage(ISettingsPage settingsPage);

        /// <summary>
        /// Removes an event handler for the value changed event for a specified setting.
        /// </summary>
        /// <param name="handler">
        /// The event handler to remove.
        /// </param>
        /// <param name="setting">
        /// The identifier of the setting to remove the event handler for.
        /// </param>
        void RemoveHandler<T>(EventHandler<SettingChangedEventArgs<T>> handler, SettingStoreKey setting);

        /// <summary>
        /// Sets the setting for the specified identifier.
        /// </summary>
        /// <typeparam name="T">
        /// The setting type.
        /// </typeparam>
        /// <param name="key">
        /// The unique identifier that idenitifies the setting.
        /// </param>
        /// <param name="value">
        /// The setting
        /// </param>
        void SetSetting<T>(SettingStoreKey key, T value);

        /// <summary>
        /// Sets the setting for the specified identifier or removes the setting if it matches the
        /// default setting value.
        /// </summary>
        /// <typeparam name="T">
        /// The setting type.
        /// </typeparam>
        /// <param name="key">
        /// The unique identifier that idenitifies the setting.
        /// </param>
        /// <param name="value">
        /// The setting
        /// </param>
        void SetSettingOrRemoveDefault<T>(SettingStoreKey key, T value);

        #endregion Methods
    }
} // LORVIVIO.Editor.Controls.Settings
