using System;
using Microsoft.Win32;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Accesses the perforce environment path in the windows registry
    /// </summary>
    public static class PerforceRegistry
    {
        #region Constants

        /// <summary>
        /// The perforce environment path in the registry
        /// </summary>
        private static readonly String PerforceEnvironment = @"Software\perforce\environment";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// The perforce config location.
        /// </summary>
        /// <remarks>
        /// http://www.perforce.com/perforce/doc.current/manuals/p4sag/appendix_0.html#mozTocId170637
        /// </remarks>
        public static String P4Config
        {
            // The get and set are not symmetric. Reads fall back to the machine-wide key, but
            // writes go only to the current user.
            get { return GetKeyValue("P4CONFIG"); }
            set { SetKeyValue("P4CONFIG", value); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the value assigned to the specified key.
        /// </summary>
        /// <param name="key">The name of the key.</param>
        /// <returns>The value assigned to the key, or null if it is not set</returns>
        private static String GetKeyValue(String key)
        {
            // The current user's value wins when present. HKLM is checked only when the user key
            // or value is missing.
            String value = null;

            // Check the current users key first then the machine.
            using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(PerforceEnvironment))
            {
                if ( null != registryKey )
                    value = (String)registryKey.GetValue(key);
            }
            if ( null == value)
            {
                // Check the machine key
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(PerforceEnvironment))
                {
                    if (null != registryKey)
                        value = (String)registryKey.GetValue(key);
                }
            }

            return (value);
        }

        /// <summary>
        /// Sets the value assigned to the given key.
        /// </summary>
        /// <param name="key">The name of the key.</param>
        /// <param name="value">The value.</param>
        private static void SetKeyValue(String key, String value)
        {
            // CreateSubKey opens the key or creates it, so this works on a machine with no
            // Perforce entry yet. The key handle is not disposed here.
            Registry.CurrentUser.CreateSubKey(PerforceEnvironment).SetValue(key, value);
        }

        #endregion // Private Methods
    }
} // LORVIVIO.Interop.Perforce namespace
