using System;
using System.Collections.Generic;

namespace LORVIVIO.Editor.Controls.Settings
{
    /// <summary>
    /// Provides a way of comparing two <see cref="SettingStoreKey"/> objects in order to determine
    /// if they are equal to each other.
    /// </summary>
    internal class SettingsStoreKeyComparer : IEqualityComparer<SettingStoreKey>
    {
        #region Fields

        /// <summary>
        /// Private field containing the singleton instance.
        /// </summary>
        private static readonly SettingsStoreKeyComparer InstField = new SettingsStoreKeyComparer();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="SettingsStoreKeyComparer"/> class from
        /// being created; this is to stop more than one instance of this class being
        /// created.
        /// </summary>
        private SettingsStoreKeyComparer()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the singleton instance of this settings key comparer.
        /// </summary>
        public static SettingsStoreKeyComparer Instance
        {
            // One shared instance serves every dictionary in the store, since the comparer holds
            // no state.
            get { return InstField; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Determines whether the specified setting keys are equal.
        /// </summary>
        /// <param name="x">
        /// The first setting key.
        /// </param>
        /// <param name="y">
        /// The second setting key.
        /// </param>
        /// <returns>
        /// True if the specified setting keys are equal; otherwise false.
        /// </returns>
        public bool Equals(SettingStoreKey x, SettingStoreKey y)
        {
            // Throws NullReferenceException when x is null; equality is left wholly to
            // SettingStoreKey.
            return x.Equals(y);
        }

        /// <summary>
        /// Serves as a hash function for type <see cref="SettingStoreKey"/>.
        /// </summary>
        /// <param name="obj">
        /// The setting key to hash.
        /// </param>
        /// <returns>
        /// A hash code for the specified setting key.
        /// </returns>
        public int GetHashCode(SettingStoreKey obj)
        {
            // Must match Equals, so keys that are equal give the same hash and land in the same
            // dictionary bucket.
            return obj.GetHashCode();
        }

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Settings.SettingsStoreKeyComparer {Class}
} // LORVIVIO.Editor.Controls.Settings {Namespace}
