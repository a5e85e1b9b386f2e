using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// The standard implementation of the interface specifying the methods to access user
    /// settings.
    /// </summary>
    internal class SettingsStoreImpl : ISettingsStore
    {
        #region Fields

        /// <summary>
        /// Private field used for the<see cref="Exceptions"/> property.
        /// </summary>
        private readonly List<Exception> _exceptions;

        /// <summary>
        /// All current registed event handlers.
        /// </summary>
        private readonly Dictionary<SettingStoreKey, List<object>> _handlers;

        /// <summary>
        /// Private field used for the <see cref="Exceptions"/> property.
        /// </summary>
        private readonly ReadOnlyCollection<Exception> _readonlyException;
        /// <summary>
        /// A list of all of the registered setting pages.
        /// </summary>
        private readonly List<ISettingsPage> _registeredPages;

        /// <summary>
        /// A list of all of the currently registered settings. This is a list of the
        /// setting keys and the type of the setting.
        /// </summary>
        private readonly Dictionary<SettingStoreKey, RegisteredSetting> _registeredSettings;

        /// <summary>
        /// All current settings being stored.
        /// </summary>
        private readonly Dictionary<SettingStoreKey, string> _store;

        /// <summary>
        /// A value indicating whether this store has been loaded from disk.
        /// </summary>
        private bool _loaded;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsStoreImpl"/> class.
        /// </summary>
        public SettingsStoreImpl()
        {
            this._exceptions = new List<Exception>();
            // A read-only wrapper over the same list, so exceptions added later show through
            // without copying.
            this._readonlyException = this._exceptions.AsReadOnly();
            this._registeredPages = new List<ISettingsPage>();
            // All three dictionaries use the same comparer so that one key finds the same entry in
            // each.
            this._store =
                new Dictionary<SettingStoreKey, string>(SettingsStoreKeyComparer.Instance);
            this._registeredSettings =
                new Dictionary<SettingStoreKey, RegisteredSetting>(SettingsStoreKeyComparer.Instance);
            this._handlers =
                new Dictionary<SettingStoreKey, List<object>>(SettingsStoreKeyComparer.Instance);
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
            get { return _loaded; }
        }

        /// <summary>
        /// Gets a list of all of the exceptions that were thrown when trying to load setting
        /// values.
        /// </summary>
        public IReadOnlyList<Exception> Exceptions
        {
            get { return _readonlyException; }
        }

        /// <summary>
        /// Gets a list of all of the registered setting pages.
        /// </summary>
        public IReadOnlyList<ISettingsPage> SettingPages
        {
            get { return _registeredPages; }
        }

        /// <summary>
        /// Gets all of the settings together with their keys.
        /// </summary>
        internal Dictionary<SettingStoreKey, string> AllSettings
        {
            get { return this._store; }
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
            RegisteredSetting registeredType;
            // A handler can only be attached to a key that was registered first.
            if (!this._registeredSettings.TryGetValue(setting, out registeredType))
            {
                throw new ArgumentException("The specified key hasn't been registered");
            }

            // The type must match exactly; a base or derived type is refused.
            if (typeof(T) != registeredType.Type)
            {
                throw new ArgumentException("The specified settings key has been registered with a different type.");
            }

            List<object> delegates;
            if (!this._handlers.TryGetValue(setting, out delegates))
            {
                delegates = new List<object>();
                // The list is created on first use and never removed, even after its last handler
                // is taken away.
                this._handlers.Add(setting, delegates);
            }

            // Handlers are kept as object because each key may hold a different T; SetSetting
            // casts them back.
            delegates.Add(handler);
        }
        #endregion Methods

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
            // Looks only at stored values, so a group whose settings are all registered but unset
            // gives false.
            return this._store.Keys.Any(k => k.GroupId == id);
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
            RegisteredSetting registeredType;
            // Reading an unregistered key throws rather than returning a default.
            if (!_registeredSettings.TryGetValue(key, out registeredType))
            {
                throw new ArgumentException("The specified key hasn't been registered");
            }

            if (typeof(T) != registeredType.Type)
            {
                throw new ArgumentException("The specified settings key has been registered with a different type.");
            }

            T value;
            // A stored string that cannot be converted throws InvalidCastException here instead of
            // falling back.
            if (!this.TryGetSetting(key, out value))
            {
                // The cast succeeds because the fallback was stored as a T at registration; a null
                // fallback gives default(T) for reference types.
                return (T)registeredType.FallbackValue;
            }
            return value;
        }

        /// <summary>
        /// Returns a value indicating whether the specified setting key has been registered
        /// within this store.
        /// </summary>
        /// <param name="setting">
        /// The setting that is being queries.
        /// </param>
        /// <returns>
        /// True if the specified setting key has been registered within this store; otherwise
        /// false.
        /// </returns>
        public bool HasKeyRegistered(SettingStoreKey setting)
        {
            // Checks registrations, so a registered key with no stored value gives true.
            return this._registeredSettings.ContainsKey(setting);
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
            // True when no value is stored for the key, so reads give the fallback.
            return !this._store.ContainsKey(key);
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
            // The fallback is boxed once here and returned as the same object on every read of an
            // unset key.
            RegisteredSetting setting = new RegisteredSetting(typeof(T), fallback);
            if (!this._registeredSettings.ContainsKey(key))
            {
                this._registeredSettings.Add(key, setting);
            }
            else
            {
                // Registering the same key twice throws, even with the same type and fallback.
                throw new ArgumentException("Registering duplicate setting.");
            }

            // The string is thrown away; the call makes a fallback that cannot be turned into a
            // string fail at registration rather than on a later save.
            ChangeValueToString(fallback);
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
            // The class constraint makes the fallback null, so reading an unset key returns null.
            this.RegisterSetting(key, default(T));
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
            // A page already in the list is ignored, so pages are never listed twice.
            if (!this._registeredPages.Contains(settingsPage))
            {
                this._registeredPages.Add(settingsPage);
            }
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
            RegisteredSetting registeredType;
            if (!this._registeredSettings.TryGetValue(setting, out registeredType))
            {
                throw new ArgumentException("The specified key hasn't been registered");
            }

            if (typeof(T) != registeredType.Type)
            {
                throw new ArgumentException("The specified settings key has been registered with a different type.");
            }

            List<object> delegates;
            // Removing a handler that was never added does nothing and does not throw.
            if (this._handlers.TryGetValue(setting, out delegates))
            {
                delegates.Remove(handler);
            }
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
            RegisteredSetting registeredType;
            if (!_registeredSettings.TryGetValue(key, out registeredType))
            {
                throw new ArgumentException("The specified key hasn't been registered");
            }

            if (typeof(T) != registeredType.Type)
            {
                throw new ArgumentException("The specified settings key has been registered with a different type.");
            }

            try
            {
                T previous;
                // The previous value is the stored value converted back, or the fallback when
                // nothing is stored, so a first set that equals the fallback raises no event.
                if (!this.TryGetSetting(key, out previous))
                {
                    previous = (T)registeredType.FallbackValue;
                }

                // Converting before writing means a value that cannot be turned into a string
                // leaves the store unchanged.
                string newValue = ChangeValueToString(value);
                string strPrevious;
                this._store.TryGetValue(key, out strPrevious);
                // The value is stored even when it equals the previous one; only the events depend
                // on the comparison.
                this._store[key] = newValue;

                // object.Equals compares by value for boxed values and strings, but by reference
                // for types without their own Equals, such as XElement.
                if (!object.Equals(value, previous))
                {
                    {
                        var handler = this.SettingChanged;
                        if (handler != null)
                        {
                            // The untyped event carries the stored strings, so strPrevious is null
                            // when the key had no stored value, even though the typed previous
                            // value was the fallback.
                            handler(this, new SettingChangedEventArgs(key, strPrevious, newValue));
                        }
                    }

                    List<object> delegates;
                    if (this._handlers.TryGetValue(key, out delegates))
                    {
                        foreach (object del in delegates)
                        {
                            // Handlers added with a different T are skipped, though the type
                            // checks on add make that unlikely.
                            var typedDelegate = del as EventHandler<SettingChangedEventArgs<T>>;
                            if (typedDelegate != null)
                            {
                                // The typed handlers get the converted values, with previous set
                                // to the fallback when nothing was stored.
                                typedDelegate(this, new SettingChangedEventArgs<T>(key, previous, value));
                            }
                        }
                    }
                }
            }
            catch (InvalidCastException)
            {
                throw;
            }
            catch (FormatException ex)
            {
                // A failed conversion is reported as InvalidCastException, matching what the read
                // path throws.
                throw new InvalidCastException("Unable to convert the specified value to a string. " +
                    "See inner exception for more details.", ex);
            }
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
            RegisteredSetting registeredType;
            if (!_registeredSettings.TryGetValue(key, out registeredType))
            {
                throw new ArgumentException("The specified key hasn't been registered");
            }

            if (typeof(T) != registeredType.Type)
            {
                throw new ArgumentException("The specified settings key has been registered with a different type.");
            }

            try
            {
                T previous;
                if (!this.TryGetSetting(key, out previous))
                {
                    previous = (T)registeredType.FallbackValue;
                }

                string newValue = ChangeValueToString(value);
                string strPrevious;
                // With no stored value, the fallback is already what a read returns, so an equal
                // value is not stored at all.
                if (!this._store.TryGetValue(key, out strPrevious))
                {
                    // A value equal to the fallback is never written, so the file keeps only
                    // values the user changed.
                    if (!object.Equals(value, registeredType.FallbackValue))
                    {
                        this._store[key] = newValue;
                    }
                }
                else
                {
                    if (object.Equals(value, registeredType.FallbackValue))
                    {
                        // Setting the fallback removes the stored entry, so a later read falls
                        // back and IsDefault turns true.
                        this._store.Remove(key);
                    }
                    else
                    {
                        this._store[key] = newValue;
                    }
                }

                // Events fire based on the effective value, whether the entry was stored, removed
                // or left as it was.
                if (!object.Equals(value, previous))
                {
                    {
                        var handler = this.SettingChanged;
                        if (handler != null)
                        {
                            handler(this, new SettingChangedEventArgs(key, strPrevious, newValue));
                        }
                    }

                    List<object> delegates;
                    if (this._handlers.TryGetValue(key, out delegates))
                    {
                        foreach (object del in delegates)
                        {
                            var typedDelegate = del as EventHandler<SettingChangedEventArgs<T>>;
                            if (typedDelegate != null)
                            {
                                typedDelegate(this, new SettingChangedEventArgs<T>(key, previous, value));
                            }
                        }
                    }
                }
            }
            catch (InvalidCastException)
            {
                throw;
            }
            catch (FormatException ex)
            {
                throw new InvalidCastException("Unable to convert the specified value to a string. " +
                    "See inner exception for more details.", ex);
            }
        }

        /// <summary>
        /// Adds the specified exception to this settings store thats indicates the raised
        /// exception when populating this settings store.
        /// </summary>
        /// <param name="ex">
        /// The exception that was raised whist trying to load the settings file.
        /// </param>
        internal void AddException(Exception ex)
        {
            // Exceptions are only added, never cleared, so a second load keeps the errors from the
            // first.
            this._exceptions.Add(ex);
        }

        /// <summary>
        /// Adds the specified list of settings groups to this settings store.
        /// </summary>
        /// <param name="groups">
        /// The list of settings groups that are to be added to this store.
        /// </param>
        internal void AddGroups(IEnumerable<SettingsStoreGroup> groups)
        {
            foreach (SettingsStoreGroup group in groups)
            {
                Guid groupId = group.Id;
                foreach (GroupSetting setting in group.GroupSettings)
                {
                    var key = new SettingStoreKey(groupId, setting.Name);
                    // The first value for a key wins; a duplicate name in the file, or a value set
                    // before loading, is kept over the later one.
                    if (!this._store.ContainsKey(key))
                    {
                        // File values are stored as raw strings without checking the registered
                        // type, so a bad value only fails when it is read.
                        this._store.Add(key, setting.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the type that has been registered for the specified setting key.
        /// </summary>
        /// <param name="key">
        /// The key of the setting to get the registered type for.
        /// </param>
        /// <returns>
        /// A type that represents the type that has been registered for the specified setting key; if
        /// the setting hasn't been registered null is returned.
        /// </returns>
        internal Type GetRegisteredType(SettingStoreKey key)
        {
            // Returns null for an unregistered key, so the writer treats such values as plain
            // text.
            if (this._registeredSettings.ContainsKey(key))
            {
                return this._registeredSettings[key].Type;
            }
            return null;
        }

        /// <summary>
        /// Gets called when the settings file has finished loading.
        /// </summary>
        internal void OnLoaded()
        {
            // The flag is set before the event so handlers already see IsLoaded as true.
            this._loaded = true;

            var handler = this.Loaded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Private method used to return the requested settings value as the specified
        /// type.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the setting value that is to be returned.
        /// </typeparam>
        /// <param name="key">
        /// The key of the setting item to retrieve.
        /// </param>
        /// <param name="value">
        /// When the method completes and returns true; this contains the requested
        /// setting value converted to the specified type.
        /// </param>
        /// <returns>
        /// True if there was a setting with a matching key; otherwise false.
        /// </returns>
        private bool TryGetSetting<T>(SettingStoreKey key, out T value)
        {
            string strValue;
            if (!this._store.TryGetValue(key, out strValue))
            {
                value = default(T);
                return false;
            }

            try
            {
                // Each read converts the stored string again; nothing converted is cached.
                value = ChangeStringToValue<T>(strValue);
                return true;
            }
            catch (InvalidCastException)
            {
                throw;
            }
            catch (FormatException ex)
            {
                // FormatException and OverflowException are wrapped so callers only need to catch
                // InvalidCastException for bad stored text.
                throw new InvalidCastException(
                    "Unable to convert the found setting to the type '" + typeof(T).ToString() + "' from '" + strValue + "'. See inner exception for more details.",
                    ex);
            }
            catch (OverflowException ex)
            {
                throw new InvalidCastException(
                    "Unable to convert the found setting to the type '" + typeof(T).ToString() + "' from '" + strValue + "'. See inner exception for more details.",
                    ex);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Converts the specified value into the specified type value.
        /// </summary>
        /// <typeparam name="T">
        /// The type that the specified object is to be converted to.
        /// </typeparam>
        /// <param name="strValue">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The specified value converted into the type specified by the generic parameter.
        /// </returns>
        private static T ChangeStringToValue<T>(string strValue)
        {
            // The invariant culture keeps numbers and dates the same on every machine, for example
            // 1.5 is never read as 15 under a comma decimal separator.
            CultureInfo culture = CultureInfo.InvariantCulture;
            if (typeof(T) == typeof(Guid))
            {
                return (T)(object)Guid.Parse(strValue);
            }
            else if (typeof(T) == typeof(XElement))
            {
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    // Blank text gives a null element, the same value a null XElement is saved
                    // from.
                    return (T)((object)null);
                }
                else
                {
                    return (T)(object)XElement.Load(new StringReader(strValue));
                }
            }
            else if (typeof(T) == typeof(Color))
            {
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    // Blank text gives default(Color), which is transparent black with all
                    // channels zero.
                    return default(T);
                }
                else
                {
                    return (T)ColorConverter.ConvertFromString(strValue);
                }
            }
            if (typeof(T).IsEnum)
            {
                if (string.IsNullOrWhiteSpace(strValue))
                {
                    return default(T);
                }
                else
                {
                    // Parsing is case sensitive, and a name that is not a member throws
                    // ArgumentException, which is not wrapped.
                    return (T)Enum.Parse(typeof(T), strValue);
                }
            }
            // Only a TypeConverterAttribute on the type itself is looked at, not one inherited
            // from a base type.
            if (typeof(T).GetCustomAttributes(typeof(TypeConverterAttribute), false).Any())
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(strValue);
            }
            else
            {
                // Convert.ChangeType needs an IConvertible target, so other types without a
                // converter throw InvalidCastException.
                return (T)Convert.ChangeType(strValue, typeof(T), culture);
            }
        }

        /// <summary>
        /// Changes the specified value into a <see cref="String"/> type.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the source object.
        /// </typeparam>
        /// <param name="value">
        /// The object that is being converted to a string.
        /// </param>
        /// <returns>
        /// The specified object value converted to a string.
        /// </returns>
        private static string ChangeValueToString<T>(T value)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            if (typeof(T) == typeof(Guid))
            {
                // Guids are written with the braces format, for example
                // {d586cb1f-0c29-4235-b521-12bcd1fc754b}, which Guid.Parse reads back.
                return ((IFormattable)value).ToString("B", culture);
            }
            else if (typeof(T) == typeof(XElement))
            {
                if (value == null)
                {
                    return null;
                }
                else
                {
                    // XElement.ToString writes indented markup, which XElement.Load reads back on
                    // the next read.
                    return value.ToString();
                }
            }
            else if (typeof(T) == typeof(Color))
            {
                if (value == null)
                {
                    // Color is a value type so this branch is never taken; a Color is written in
                    // its #AARRGGBB form.
                    return null;
                }
                else
                {
                    return value.ToString();
                }
            }
            if (typeof(T).IsEnum)
            {
                if (value == null)
                {
                    return null;
                }
                else
                {
                    // An enum is written by member name, or as a comma list for a flags value,
                    // which Enum.Parse accepts.
                    return value.ToString();
                }
            }
            if (typeof(T).GetCustomAttributes(typeof(TypeConverterAttribute), false).Any())
            {
                // The converter is looked up from the value itself, so a null value here throws.
                return TypeDescriptor.GetConverter(value).ConvertToString(value);
            }
            else
            {
                // Uses the invariant culture so the text matches what ChangeStringToValue parses;
                // a null value gives null.
                return (string)Convert.ChangeType(value, typeof(string), culture);
            }
        }
        #region RegisteredSetting Class
        /// <summary>
        /// Represents a registered setting.
        /// </summary>
        private class RegisteredSetting
        {
            #region Fields

            /// <summary>
            /// The private field used for the <see cref="FallbackValue"/> property.
            /// </summary>
            private readonly object _fallbackValue;

            /// <summary>
            /// The private field used for the <see cref="Type"/> property.
            /// </summary>
            private readonly Type _type;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="RegisteredSetting" /> class.
            /// </summary>
            /// <param name="type">
            /// The type that this setting has been registered with.
            /// </param>
            /// <param name="fallbackValue">
            /// The fallback value that has been registered with the setting.
            /// </param>
            public RegisteredSetting(Type type, object fallbackValue)
            {
                // The registered type must match T exactly on every later call for this key.
                _type = type;
                // Kept as object so one dictionary can hold settings of any type; it is cast back
                // to T on read.
                _fallbackValue = fallbackValue;
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// Gets a value indicating the fallback value registered with this setting.
            /// </summary>
            public object FallbackValue
            {
                get { return _fallbackValue; }
            }

            /// <summary>
            /// Gets a value indicating the type that this setting has been registered with.
            /// </summary>
            public Type Type
            {
                get { return _type; }
            }

            #endregion Properties
        } // LORVIVIO.Editor.Controls.Settings.SettingsStoreImpl.RegisteredSetting {Class}
        #endregion RegisteredSetting Class
    } // LORVIVIO.Editor.Controls.Settings.SettingsStoreImpl {Class}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
