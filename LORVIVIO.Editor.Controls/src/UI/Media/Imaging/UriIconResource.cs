/*
 * An icon whose pixels are loaded by an IconStore from a Uri, with hints taken from its file name
 * about which theme and size it was drawn for. The constructor reduces the Uri to a lowercase file
 * name without extension and matches it against ResourceNamePattern. It passes any theme and size
 * found to SetOptimization, and it also records whether the Uri names a vector resource.
 * GetIconFrame just asks the store for the Uri.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Provides an <see cref="IconResource"/> that resolves its data by path.
    /// </summary>
    public class UriIconResource : IconResource
    {
        #region Fields
        /// <summary>
        /// Defines the <see cref="Regex"/> object used to parse the theme and size specified
        /// in the resource name.
        /// </summary>
        private static readonly Regex ResourceNamePattern;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="UriIconResource"/> class.
        /// </summary>
        static UriIconResource()
        {
            string nameGroup = @"(?<name>(^.+))";
            string themeGroup = @"(?<theme>(light|dark))";
            string sizeGroup = @"(?<size>(\d+))";
            string pattern1 = nameGroup + @"_" + themeGroup + @"_" + sizeGroup;
            string pattern2 = nameGroup + @"_" + sizeGroup;
            string pattern3 = nameGroup + @"_" + themeGroup;
            string pattern4 = nameGroup;
            // The alternatives are tried in order, most specific first, and pattern4 matches any
            // non-empty name, so only an empty name fails to match. The greedy name group
            // backtracks just far enough for the suffix: "save_dark_16" gives name "save", theme
            // "dark" and size "16", while "icon_16_32" takes the last number, 32, as the size.
            ResourceNamePattern = new Regex(@"(" + pattern1 + @"|" + pattern2 + @"|" + pattern3 + @"|" + pattern4 + @")");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UriIconResource"/> class.
        /// </summary>
        /// <param name="source">
        /// The file name to use as the image source.
        /// </param>
        public UriIconResource(Uri source)
        {
            this.UriSource = source;
            string resInfo = GetFilenameFromUri(source);
            Match match = ResourceNamePattern.Match(resInfo);

            // Recorded whether or not the name matches the pattern.
            this.SetIsVectorResource(ImageLoadRequest.IsVectorResource(source));
            if (match.Success)
            {
                // Both calls are made on every successful match; when the name has no theme or
                // size suffix, they receive null.
                this.SetOptimization(ResolveThemeOptimization(match));
                this.SetOptimization(ResolveSizeOptimization(match));
            }
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the Uri instance that reference the data this object represents.
        /// </summary>
        public Uri UriSource { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Gets the icon resource frame as an asynchronous operation.
        /// </summary>
        /// <param name="store">
        /// The image store requesting the frame.
        /// </param>
        /// <param name="parameters">
        /// An object representing the parameters of the frame.
        /// </param>
        /// <returns>
        /// When the asynchronous has completed; the icon resources frame.
        /// </returns>
        public override Task<IconFrame> GetIconFrame(
            IconStore store, IconParameters parameters)
        {
            // CancellationToken.None means a load started here cannot be cancelled through this
            // call.
            return store.GetIconAsync(this.UriSource, parameters, CancellationToken.None);
        }

        /// <summary>
        /// Returns the filename from the specified Uri instance.
        /// </summary>
        /// <param name="sourceUri">
        /// The Uri instance.
        /// </param>
        /// <returns>
        /// A string object representing the file name if possible; otherwise null or empty.
        /// </returns>
        private static string GetFilenameFromUri(Uri sourceUri)
        {
            if (sourceUri.IsAbsoluteUri)
            {
                UriBuilder builder = new UriBuilder(sourceUri);
                // Path.GetFileNameWithoutExtension drops only the last extension, so "a.b.png"
                // gives "a.b" in this branch.
                return System.IO.Path.GetFileNameWithoutExtension(builder.Path).ToLowerInvariant();
            }
            else
            {
                string path = sourceUri.OriginalString;
                // LastIndexOf returns -1 when there is no slash, so start becomes 0 and the name
                // begins at the first character; start can therefore never be negative.
                int start = path.LastIndexOf('/') + 1;
                // When the path ends with '/', start equals the length and the whole path is kept;
                // an empty path returns an empty string.
                if (start >= 0 && start < path.Length)
                {
                    int length = path.Length - start;
                    // Cuts at the first dot after the last slash, unlike the absolute branch, so
                    // "icons/a.b.png" gives "a".
                    int end = path.IndexOf('.', start);
                    if (end >= 0)
                    {
                        length = end - start;
                    }
                    path = path.Substring(start, length);
                }
                return path.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Returns the size the resource is optimised for, as specified in its name.
        /// </summary>
        /// <param name="successfulMatch">
        /// The successfully resolved match.
        /// </param>
        /// <returns>
        /// The size specified in the resource name if present; otherwise null.
        /// </returns>
        private static int? ResolveSizeOptimization(Match successfulMatch)
        {
            Group sizeGroup = successfulMatch.Groups["size"];
            if (sizeGroup.Success)
            {
                // TryParse rejects digit runs too large for an int, so an over-long size suffix
                // yields null rather than an exception.
                if (int.TryParse(sizeGroup.Value, out int value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the theme to optimize for our own internal icons.
        /// </summary>
        /// <param name="successfulMatch">
        /// The successfully resolved match.
        /// </param>
        /// <returns>
        /// The theme specified in the filename supplied or null if not found.
        /// </returns>
        private static BaseTheme? ResolveThemeOptimization(Match successfulMatch)
        {
            Group themeGroup = successfulMatch.Groups["theme"];
            if (themeGroup.Success)
            {
                // The name is lowercased before matching and the group accepts only "light" or
                // "dark", so any value other than "dark" here is "light".
                return themeGroup.Value == "dark" ? BaseTheme.Dark : BaseTheme.Light;
            }
            return null;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Media.Imaging.UriIconResource {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
