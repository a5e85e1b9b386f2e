using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Class that represents a version label; with major and minor versions and
    /// comparator methods.
    /// </summary>
    internal class Version : IVersion, IComparable<IVersion>
    {
        /// <summary>
        /// Needs a prefix of letters, digits or underscores, then an underscore and "major.minor";
        /// for example "TOOLS_1.2" gives Major 1 and Minor 2.
        /// </summary>
        private const string LabelRegEx = @"([A-Z0-9_]+)_(?<major>[0-9]+)\.(?<minor>[0-9]+)";

        /// <summary>
        /// Version major.
        /// </summary>
        public uint Major { get; private set; }

        /// <summary>
        /// Version minor.
        /// </summary>
        public uint Minor { get; private set; }

        /// <summary>
        /// Version label.
        /// </summary>
        public String Label { get; private set; }

        /// <summary>
        /// Version constructor from its XML data.
        /// </summary>
        /// <param name="xmlVersionElem"></param>
        public Version(XElement xmlVersionElem)
            : this(xmlVersionElem.Value.Trim())
        {
        }

        /// <summary>
        /// Version constructor from a version label (e.g. TOOLS_1.0 or DCC_1.0).
        /// </summary>
        /// <param name="label">Version label (TOOLS_1.0 or DCC_1.0).</param>
        public Version(String label)
        {
            this.Label = label;

            // The match is unanchored and ignores case, so extra text around the label is allowed.
            Match m = Regex.Match(this.Label, LabelRegEx, RegexOptions.IgnoreCase);
            // In release builds a label that does not match is not rejected; Major and Minor just
            // stay 0.
            Debug.Assert(m.Success, "Version match failed.  Internal error.");

            uint major = 0;
            // A number too large for uint fails TryParse and leaves its part at 0.
            if (uint.TryParse(m.Groups["major"].Value, out major))
                this.Major = major;
            uint minor = 0;
            if (uint.TryParse(m.Groups["minor"].Value, out minor))
                this.Minor = minor;
        }

        #region IComparable Implementation
        /// <summary>
        /// Compares the current instance with another object of the version.
        /// </summary>
        /// <param name="other">The version to compare to.</param>
        /// <returns></returns>
        public int CompareTo(IVersion other)
        {
            // Orders by Major, then Minor, and ignores the label prefix, so "DCC_1.0" and
            // "TOOLS_1.0" compare as equal.
            if (this.Major == other.Major)
                return (this.Minor.CompareTo(other.Minor));
            else
                return (this.Major.CompareTo(other.Major));
        }

        /// <summary>
        /// Compares the current instance with another object of the version.
        /// </summary>
        /// <param name="obj">The version to compare to.</param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // A null object sorts before any version, as the IComparable contract expects.
            if (null == obj)
                return 1;

            IVersion version = (obj as IVersion);
            Debug.Assert(null != version, "Object is not of type IVersion");
            if (null == version)
                throw (new ArgumentException("Object is not of type IVersion"));

            return (CompareTo(version));
        }
        #endregion // IComparable Implementation

        #region Object Method Overrides
        /// <summary>
        /// Render version into a string.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return String.Format("Version: {0}", Label);
        }
        #endregion // Object Method Overrides
    }
} // LORVIVIO.Configuration.Implementation namespace
