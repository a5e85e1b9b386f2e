using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.OS;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Controls.Settings;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides a base for desktop applications that work inside the tools configuration: the
    /// command line is read through <see cref="CommandOptions"/>, which loads the config.
    /// </summary>
    public abstract class RsApplication : RsApplicationBase
    {
        #region Constants
        /// <summary>
        /// The number of entries a most-recently-used list keeps.
        /// </summary>
        private const int MruListLength = 10;

        /// <summary>
        /// The settings group the most-recently-used lists are kept in.
        /// </summary>
        private static readonly Guid MruGroupId = new Guid("0E6A3C2B-7D14-4F5A-8B39-C1D2E3F4A5B6");
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Gets the links of this application's help menu; null when it names none.
        /// </summary>
        public virtual IApplicationConfig ApplicationConfig
        {
            get { return null; }
        }

        #endregion // Properties

        #region Methods
        /// <summary>
        /// Puts the specified value at the top of a most-recently-used list kept in the
        /// settings store; the list keeps the last ten values.
        /// </summary>
        /// <param name="name">
        /// The name of the list.
        /// </param>
        /// <param name="value">
        /// The value to add, for example a file path.
        /// </param>
        /// <param name="additionalData">
        /// Extra data stored with the value.
        /// </param>
        public void AddToMruList(string name, string value, string[] additionalData)
        {
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(value))
            {
                return;
            }

            SettingStoreKey key = new SettingStoreKey(MruGroupId, name);
            if (!this.SettingsStore.HasKeyRegistered(key))
            {
                this.SettingsStore.RegisterSetting(key, String.Empty);
            }

            string entry = String.Join("|", new[] { value }.Concat(additionalData ?? new string[0]));
            List<string> entries = (this.SettingsStore.GetSetting<string>(key) ?? String.Empty)
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(e => !String.Equals(e.Split('|')[0], value, StringComparison.OrdinalIgnoreCase))
                .ToList();
            entries.Insert(0, entry);
            this.SettingsStore.SetSetting(key, String.Join("\n", entries.Take(MruListLength)));
        }

        /// <summary>
        /// Reads the command line, and the tools configuration it names, into
        /// <see cref="CommandOptions"/>.
        /// </summary>
        /// <param name="arguments">
        /// The start arguments.
        /// </param>
        /// <returns>
        /// True if the application should start.
        /// </returns>
        public override bool SetStartArguments(string[] arguments)
        {
            if (!base.SetStartArguments(arguments))
            {
                return false;
            }

            this.CommandOptions = new CommandOptions(this.GetStartArguments(), this.GetRegisteredOptions(), false);
            return true;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.RsApplication {Class}
} // LORVIVIO.Editor.Controls {Namespace}
