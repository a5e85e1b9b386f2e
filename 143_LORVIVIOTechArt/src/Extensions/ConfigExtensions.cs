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
    }
}
