/*
 * Describes an application launched from a tools bin executable path, the only value it holds.
 */
using System;

namespace LORVIVIO.Configuration.Sources
{
    public class ToolsBinSource : IApplicationSource
    {
        public const string Name = "ToolsBin";

        public ToolsBinSource(string executablePath)
        {
            // Null, empty and whitespace-only paths all throw ArgumentException.
            if (string.IsNullOrWhiteSpace(executablePath))
            {
                throw new ArgumentException("Path must be defined", nameof(executablePath));
            }
            ExecutablePath = executablePath;
        }

        /// <summary>
        /// The path to the executable
        /// </summary>
        public string ExecutablePath { get; }
    }
}
