// Stands in for P4API.NET's Perforce.P4.FileType: a file type spec such as "binary+lF", its base
// type and modifiers, written back as the spec the server reads.
using System;

namespace Perforce.P4
{
    /// <summary>
    /// A Perforce file type: a base type ("text", "binary", "utf8", ...) and modifier letters.
    /// </summary>
    public class FileType
    {
        private static readonly String[] BaseTypes = { "text", "binary", "symlink", "apple", "resource", "unicode", "utf8", "utf16" };

        public FileType(String spec)
        {
            if (String.IsNullOrWhiteSpace(spec))
                throw new ArgumentException("A file type needs a spec.", "spec");
            String[] parts = spec.Trim().Split(new[] { '+' }, 2);
            if (Array.IndexOf(BaseTypes, parts[0].ToLowerInvariant()) < 0)
                throw new ArgumentException(String.Format("'{0}' is not a valid file type.", spec), "spec");
            this.BaseType = parts[0].ToLowerInvariant();
            this.Modifiers = parts.Length > 1 ? parts[1] : String.Empty;
        }

        /// <summary>
        /// The base type, e.g. "binary".
        /// </summary>
        public String BaseType { get; }

        /// <summary>
        /// The modifier letters after the '+', e.g. "lF"; empty when there are none.
        /// </summary>
        public String Modifiers { get; }

        public override String ToString()
        {
            return this.Modifiers.Length == 0 ? this.BaseType : this.BaseType + "+" + this.Modifiers;
        }
    }
}
