using System;

namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// Common settings that can be specified in each application.
    /// </summary>
    public static class CommonSettings
    {
        /// <summary>
        /// The id for the settings group that relates to the common settings.
        /// </summary>
        private static readonly Guid GroupId = new Guid("D586CB1F-0C29-4235-B521-12BCD1FC754B");

        #region Keys

        /// <summary>
        /// Gets the setting key that is used to get or set the setting that tells each application
        /// for it should write out verbose logging information.
        /// </summary>
        public static SettingStoreKey EnableVerboseLogging =
            new SettingStoreKey(GroupId, "EnableVerboseLogging");

        #endregion Keys
    } // LORVIVIO.Editor.Controls.Settings.CommonSettings {Class}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
