using System.Collections.Generic;
using System.Text;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Splits a typed command line into its parts.
    /// </summary>
    internal static class CommandLineStringSplitter
    {
        #region Methods
        /// <summary>
        /// Splits the specified command line at white space. Double quotes group text that holds
        /// white space into one part and are themselves removed, so <c>run "a b" c</c> gives
        /// three parts: run, a b and c.
        /// </summary>
        /// <param name="commandLine">
        /// The command line to split.
        /// </param>
        /// <returns>
        /// The parts of the command line; empty for null or blank text.
        /// </returns>
        public static string[] Split(string commandLine)
        {
            List<string> parts = new List<string>();
            if (commandLine == null)
            {
                return parts.ToArray();
            }

            StringBuilder current = new StringBuilder();
            bool inQuotes = false;
            bool hasPart = false;
            foreach (char c in commandLine)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasPart = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasPart)
                    {
                        parts.Add(current.ToString());
                        current.Clear();
                        hasPart = false;
                    }
                }
                else
                {
                    current.Append(c);
                    hasPart = true;
                }
            }

            if (hasPart)
            {
                parts.Add(current.ToString());
            }

            return parts.ToArray();
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.CommandLineStringSplitter {Class}
} // LORVIVIO.Editor.Controls {Namespace}
