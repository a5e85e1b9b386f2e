using System;
using System.IO;

namespace CAT
{
    /// <summary>
    /// One cutscene of the list: its approval state, and when its cut list file was last changed.
    /// </summary>
    public class CutDef
    {
        /// <summary>
        /// Whether the cutscene is approved.
        /// </summary>
        public bool isApproved { get; set; }

        /// <summary>
        /// Last change of the cut list file, as a short date; empty when the cutscene is known
        /// by name only.
        /// </summary>
        public string Modified { get; private set; }

        /// <summary>
        /// A cutscene from its cut list file, or from its name.
        /// </summary>
        public CutDef(string file)
        {
            this.Modified = File.Exists(file) ? File.GetLastWriteTime(file).ToShortDateString() : String.Empty;
        }
    }
}
