using System;
using System.Linq;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// Parses <see cref="VaultPath"/>s which represent an asset as per the format
    /// '//project/branch/[dlc_pack]/[...]'.
    /// <remarks>Currently supports the project, branch, level and area_code sections.</remarks>
    /// </summary>
    public class AssetPathParser
    {
        #region Constants

        /// <summary>
        /// The character that distinguishes path parts from each other.
        /// </summary>
        private static readonly string PathSeparator = '/'.ToString();

        /// <summary>
        /// Default number of segments required to delimit a valid project path.
        /// </summary>
        private const int ProjectPathSegments = 1;

        /// <summary>
        /// Default number of segments required to delimit a valid branch path.
        /// </summary>
        private const int BranchPathSegments = 2;

        /// <summary>
        /// Index in the vault path segments list at which the dlc pack delimited, relative to the start of the
        /// "asset" or "blueprint" scheme (not the actual beginning of the path itself). This includes down to the "dlc[name]" or, just "core"
        /// if this is the default dlc folder.
        /// </summary>
        private const int DlcPackStartIndex = BranchPathSegments;

        /// <summary>
        /// Default number of segments required to delimit a valid dlc path if it IS the core dlc pack.
        /// </summary>
        private const int CoreDlcPackLength = 1;

        /// <summary>
        /// Default number of segments required to delimit a valid non core dlc path (i.e. 'dlc[name]').
        /// </summary>
        private const int NonCoreDlcPackLength = 2;
        #endregion // Constants

        #region Fields

        /// <summary>
        /// Lazily initialised path for this asset.
        /// </summary>
        private readonly Lazy<VaultPath> _projectPath;

        /// <summary>
        /// Lazily initialised branch path for this asset.
        /// </summary>
        private readonly Lazy<VaultPath> _branchPath;

        /// <summary>
        /// Lazily initialised DLC path for this asset.
        /// </summary>
        private readonly Lazy<VaultPath> _dlcPath;

        /// <summary>
        /// Lazily initialised level path for this asset.
        /// </summary>
        private readonly Lazy<VaultPath> _levelPath;

        /// <summary>
        /// Lazily initialised DLC pack name for this asset.
        /// It will be in the format of either 'core' or 'dlc[name]', depending on what this path is.
        /// </summary>
        private readonly Lazy<string> _dlcPack;

        /// <summary>
        /// Lazily initialised area code path for this asset.
        /// </summary>
        private readonly Lazy<string> _areaCodePath;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Project.
        /// </summary>
        public string Project { get; }

        /// <summary>
        /// Branch.
        /// </summary>
        public string Branch { get; }

        /// <summary>
        ///  DLC pack.
        /// </summary>
        public string DlcPack => this._dlcPack?.Value;

        /// <summary>
        /// Level name.
        /// </summary>
        public string Level { get; }

        /// <summary>
        /// Area code path.
        /// </summary>
        public string AreaCodePath => this._areaCodePath?.Value;

        /// <summary>
        /// Path to the 'project' asset.
        /// </summary>
        public VaultPath ProjectPath
        {
            get
            {
                if (Project == null)
                    throw new InvalidOperationException("Path doesn't have a project.");

                return this._projectPath.Value;
            }
        }

        /// <summary>
        /// Path to the 'project/branch' asset.
        /// </summary>
        public VaultPath BranchPath
        {
            get
            {
                if (Branch == null)
                    throw new InvalidOperationException("Path doesn't have a branch.");

                return this._branchPath.Value;
            }
        }

        /// <summary>
        /// Path to the 'project/branch/dlc_pack' asset.
        /// </summary>
        public VaultPath DlcPath
        {
            get
            {
                if (DlcPack == null)
                    throw new InvalidOperationException("Path doesn't have a DLC pack.");

                return this._dlcPath.Value;
            }
        }

        /// <summary>
        /// Path to the 'project/branch/levels/level' asset.
        /// </summary>
        public VaultPath LevelPath
        {
            get
            {
                if (Level == null)
                    throw new InvalidOperationException("Path doesn't have a level.");

                return this._levelPath.Value;
            }
        }
        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Initialises an instance of <see cref="AssetPathParser"/> using the given <see cref="VaultPath"/>.
        /// </summary>
        public AssetPathParser(VaultPath path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            // Only asset and blueprint paths share this layout, although every derived path below
            // is rebuilt with the asset scheme.
            if (path.Scheme != "asset" && path.Scheme != "blueprint")
                throw new ArgumentException("The supplied path isn't an asset or blueprint path.", nameof(path));

            // Each step returns early once the path runs out, leaving the later parts null and
            // their path getters throwing.
            if (path.Segments.Length < ProjectPathSegments)
                return;

            Project = path.Segments[0];
            this._projectPath = new Lazy<VaultPath>(() => path.CreateFromSegments("asset", ProjectPathSegments));

            if (path.Segments.Length < BranchPathSegments)
                return;

            Branch = path.Segments[1];
            this._branchPath = new Lazy<VaultPath>(() => path.CreateFromSegments("asset", BranchPathSegments));

            // When no DLC length is found, DlcPack stays null because the Lazy field is never
            // created; the null-conditional access in DlcPack depends on this.
            if (!TryGetDlcSegmentLength(path, out int dlcSegmentLength))
                return;

            this._dlcPack = new Lazy<string>(() => String.Join(PathSeparator, path.Segments.Skip(DlcPackStartIndex).Take(dlcSegmentLength)));
            this._dlcPath = new Lazy<VaultPath>(() => path.CreateFromSegments("asset", DlcPackStartIndex + dlcSegmentLength));

            if (!TryGetLevelSegmentIndex(path, dlcSegmentLength, out int levelSegmentIndex))
                return;

            Level = path.Segments[levelSegmentIndex];
            this._levelPath = new Lazy<VaultPath>(() => path.CreateFromSegments("asset", levelSegmentIndex + 1));

            if (!TryGetAreaCodeStartIndex(path, dlcSegmentLength, out int areaCodeStartIndex))
                return;

            // The area code path is returned with a leading "//", for example //north/docks.
            this._areaCodePath = new Lazy<string>(() => PathSeparator + PathSeparator + String.Join(PathSeparator, path.Segments.Skip(areaCodeStartIndex)));
        }
        #endregion // Constructor(s)

        #region Static Methods

        [Obsolete("Please use instance methods of AssetPathParser instead.")]
        public static string GetProject(VaultPath path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            var parser = new AssetPathParser(path);
            return parser.Project;
        }

        [Obsolete("Please use instance methods of AssetPathParser instead.")]
        public static string GetBranch(VaultPath path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            var parser = new AssetPathParser(path);
            return parser.Branch;
        }

        [Obsolete("Please use instance methods of AssetPathParser instead.")]
        public static string GetLevel(VaultPath path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            var parser = new AssetPathParser(path);
            return parser.Level;
        }
        #endregion // Static Methods

        #region Static Methods

        /// <summary>
        /// Determines whether the segment at the specified index matches the given segment, ignoring case.
        /// </summary>
        private static bool SegmentAtIndexEquals(VaultPath path, int index, string segmentToMatch)
        {
            return String.Equals(path.Segments[index], segmentToMatch, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Calculates the number of segments that the dlc folder [dlc{name} / core] is made up of.
        ///
        /// This is complicated by the fact that : //[project]/[branch]/[dlc_pack]/levels/[levelname]. So we cant
        /// just rely on how many segments in the path. We need to see if there are dedicated folders for core or not: 'core'.
        /// </summary>
        private static bool TryGetDlcSegmentLength(VaultPath path, out int length)
        {
            if (IsCoreDlcPath(path))
            {
                length = CoreDlcPackLength;
                return true;
            }

            // Any segment that is not core is taken to start a two-segment dlc/name folder, so
            // long enough non-core paths are never rejected here.
            if (path.Segments.Length >= DlcPackStartIndex + NonCoreDlcPackLength)
            {
                length = NonCoreDlcPackLength;
                return true;
            }

            length = -1;

            return false;
        }

        /// <summary>
        /// Checks whether the <see cref="VaultPath"/> specified has a dlc folder between branch and level that is
        /// named 'core'.
        /// </summary>
        private static bool IsCoreDlcPath(VaultPath path)
        {
            // At least project, branch and one more segment are needed before index 2 can be read.
            if (path.Segments.Length < 3)
            {
                return false;
            }

            return SegmentAtIndexEquals(path, DlcPackStartIndex, AssetPathPartConstants.CoreDlcPart);
        }

        /// <summary>
        /// Calculates the index of the level segment within the <see cref="VaultPath"/> specified.
        /// </summary>
        private static bool TryGetLevelSegmentIndex(VaultPath path, int dlcPackLength, out int index)
        {
            int levelsSegmentIndex = DlcPackStartIndex + dlcPackLength;
            // For core, levels is at index 3 and the level name at index 4, so at least 5 segments
            // are needed.
            int minimumExpectedLength = (levelsSegmentIndex + 2); // Need to add 2 for the segment 'levels' and the level name.
            int levelNameSegmentIndex = (levelsSegmentIndex + 1);

            if (path.Segments.Length < minimumExpectedLength)
            {
                index = -1;
                return false;
            }

            if (!SegmentAtIndexEquals(path, levelsSegmentIndex, AssetPathPartConstants.LevelsPartName))
            {
                index = -1;
                return false;
            }

            index = levelNameSegmentIndex;

            return true;
        }

        /// <summary>
        /// Calculates the index of the area code segment within the <see cref="VaultPath"/> specified.
        /// </summary>
        private static bool TryGetAreaCodeStartIndex(VaultPath path, int dlcPackLength, out int index)
        {
            // "+2" skips "levels" and the level name, so for core "area_codes" is expected at
            // index 5.
            int firstNestedLevelSegmentIndex = DlcPackStartIndex + dlcPackLength + 2;
            int minimumExpectedLength = (firstNestedLevelSegmentIndex + 2); // Need to add 2 for the segment 'area_codes' and at least one area code segment.
            int areaCodeSegmentIndex = (firstNestedLevelSegmentIndex + 1);

            if (path.Segments.Length < minimumExpectedLength)
            {
                index = -1;
                return false;
            }

            if (!SegmentAtIndexEquals(path, firstNestedLevelSegmentIndex, AssetPathPartConstants.AreaCodesPartName))
            {
                index = -1;
                return false;
            }

            index = areaCodeSegmentIndex;

            return true;
        }
        #endregion // Static Methods
    } // AssetPathParser
}
