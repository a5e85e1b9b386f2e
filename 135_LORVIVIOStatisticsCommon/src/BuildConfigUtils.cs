using System;

namespace LORVIVIO.Statistics.Common
{
    /// <summary>
    /// Build configuration helpers.
    /// </summary>
    public static class BuildConfigUtils
    {
        #region Static Methods
        /// <summary>
        /// Parses the build configuration name that the game reports at runtime (case is
        /// ignored); a name that no configuration has gives Unknown.
        /// </summary>
        public static BuildConfig ParseFromRuntimeString(String runtimeString)
        {
            BuildConfig config;
            if (!String.IsNullOrWhiteSpace(runtimeString) &&
                Enum.TryParse(runtimeString.Trim(), true, out config) &&
                Enum.IsDefined(typeof(BuildConfig), config))
            {
                return config;
            }
            return BuildConfig.Unknown;
        }
        #endregion // Static Methods
    } // BuildConfigUtils
} // LORVIVIO.Statistics.Common namespace
