using System;
using System.IO;
using LORVIVIO.Configuration;

namespace LORVIVIO.TechArt.Extensions
{
    /// <summary>
    /// Tech art folders of the tools configuration.
    /// </summary>
    public static class ConfigExtensions
    {
        /// <summary>
        /// The tech art tools folder, "techart" under the tools root (its "bin" holds the tech art
        /// programs).
        /// </summary>
        public static String TechArtRootDirectory(this IConfig config)
        {
            return Path.Combine(config.ToolsRootDirectory, "techart");
        }

        /// <summary>
        /// The tech art scratch folder, "techart" under the tools temp folder.
        /// </summary>
        public static String TechArtTempDirectory(this IConfig config)
        {
            return Path.Combine(config.ToolsTempDirectory, "techart");
        }
    }
}
