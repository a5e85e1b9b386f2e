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

        /// <summary>
        /// Finds the build configuration named in an executable's file name (e.g. game_win64_bankrelease.exe),
        /// as one of its '_', '-' or '.' separated words, case ignored; false when none is named.
        /// </summary>
        public static bool TryParseFromFilepath(String filepath, out BuildConfig buildConfig)
        {
            String[] words = System.IO.Path.GetFileName(filepath ?? String.Empty).Split('_', '-', '.');
            foreach (BuildConfig candidate in Enum.GetValues(typeof(BuildConfig)))
            {
                if (candidate != BuildConfig.Unknown &&
                    Array.Exists(words, w => String.Equals(w, candidate.ToString(), StringComparison.OrdinalIgnoreCase)))
                {
                    buildConfig = candidate;
                    return true;
                }
            }
            buildConfig = BuildConfig.Unknown;
            return false;
        }
        #endregion // Static Methods
    } // BuildConfigUtils
} // LORVIVIO.Statistics.Common namespace
