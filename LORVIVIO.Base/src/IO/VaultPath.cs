using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// Path of an item in the vault: a scheme and a path of '/'-separated segments starting with
    /// "//", written in full as "scheme://segment/segment" (e.g. asset://project/branch/core).
    /// </summary>
    public class VaultPath
    {
        #region Constants
        /// <summary>
        /// Scheme of asset paths.
        /// </summary>
        public const string AssetsScheme = "asset";

        /// <summary>
        /// Start of every path.
        /// </summary>
        private const string PathRoot = "//";

        /// <summary>
        /// Character that separates path segments.
        /// </summary>
        private const char PathSeparator = '/';

        /// <summary>
        /// Strict path format: "//" and one or more segments of letters, digits, '_', '-' and '.'
        /// (but not "." or ".."), separated by single '/' with none trailing.
        /// </summary>
        private static readonly Regex StrictPathRegex =
            new Regex(@"^//(?!\.{1,2}(/|$))[A-Za-z0-9_.\-]+(/(?!\.{1,2}(/|$))[A-Za-z0-9_.\-]+)*$", RegexOptions.Compiled);
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Scheme of the path (e.g. "asset", "blueprint").
        /// </summary>
        public string Scheme { get; }

        /// <summary>
        /// Path without its scheme, e.g. //project/branch/core.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Segments of the path, e.g. "project", "branch", "core".
        /// </summary>
        public string[] Segments { get; }

        /// <summary>
        /// Path with its scheme, e.g. asset://project/branch/core.
        /// </summary>
        public string FullPath
        {
            get { return this.Scheme + ":" + this.Path; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Creates a path from its scheme and path; '\' are taken as '/', and empty segments (from
        /// doubled or trailing separators) are dropped.
        /// </summary>
        /// <exception cref="ArgumentException">If the scheme is empty or the path does not start with "//".</exception>
        public VaultPath(string scheme, string path)
        {
            if (String.IsNullOrWhiteSpace(scheme))
                throw new ArgumentException("A vault path needs a scheme.", nameof(scheme));
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            path = path.Replace('\\', PathSeparator);
            if (!path.StartsWith(PathRoot))
                throw new ArgumentException($"Vault path '{path}' does not start with '{PathRoot}'.", nameof(path));

            this.Scheme = scheme;
            this.Segments = path.Split(new char[] { PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            this.Path = PathRoot + String.Join(PathSeparator.ToString(), this.Segments);
        }

        /// <summary>
        /// Creates the path of an item below the given one, in the same scheme.
        /// </summary>
        public VaultPath(VaultPath parent, string relativePath)
            : this(CheckNotNull(parent).Scheme, parent.Path + PathSeparator + (relativePath ?? String.Empty))
        {
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Creates an asset path (scheme "asset") from a path starting with "//".
        /// </summary>
        public static VaultPath CreateAssetsPath(string path)
        {
            return new VaultPath(AssetsScheme, path);
        }

        /// <summary>
        /// Parses a path written in the strict format, optionally with its scheme
        /// ("asset://a/b" or "//a/b"; the scheme defaults to "asset").
        /// </summary>
        /// <returns>False, with a null result, if the path does not follow the strict format.</returns>
        public static bool TryParsePathStrict(string path, out VaultPath result)
        {
            result = null;
            if (path == null)
                return false;

            string scheme = AssetsScheme;
            int schemeEnd = path.IndexOf(':');
            if (schemeEnd >= 0)
            {
                scheme = path.Substring(0, schemeEnd);
                path = path.Substring(schemeEnd + 1);
                if (!Regex.IsMatch(scheme, "^[A-Za-z][A-Za-z0-9_]*$"))
                    return false;
            }

            if (!StrictPathRegex.IsMatch(path))
                return false;

            result = new VaultPath(scheme, path);
            return true;
        }
        #endregion // Static Methods

        #region Methods
        /// <summary>
        /// Creates a path in the given scheme from the first segments of this one.
        /// </summary>
        public VaultPath CreateFromSegments(string scheme, int segmentCount)
        {
            if (segmentCount < 0 || segmentCount > this.Segments.Length)
                throw new ArgumentOutOfRangeException(nameof(segmentCount));

            return new VaultPath(scheme, PathRoot + String.Join(PathSeparator.ToString(), this.Segments.Take(segmentCount)));
        }

        /// <summary>
        /// Whether the path is in the layout from before DLC packs: something follows project and
        /// branch, but not a "core" or "dlc" pack folder (e.g. //project/branch/levels/x).
        /// </summary>
        public bool IsObsoletePath()
        {
            if (this.Segments.Length < 3)
                return false;

            string packSegment = this.Segments[2];
            return !String.Equals(packSegment, AssetPathPartConstants.CoreDlcPart, StringComparison.OrdinalIgnoreCase) &&
                !String.Equals(packSegment, AssetPathPartConstants.DlcPrefixPart, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the full path, e.g. asset://project/branch/core.
        /// </summary>
        public override string ToString()
        {
            return this.FullPath;
        }
        #endregion // Methods

        #region Private Methods
        /// <summary>
        /// Returns the parent path, throwing if it is null.
        /// </summary>
        private static VaultPath CheckNotNull(VaultPath parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));
            return parent;
        }
        #endregion // Private Methods
    }
}
