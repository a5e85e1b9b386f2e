using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Base.IO
{
    /// <summary>
    /// A class that knows how to build an asset path using project, level and branch input.
    /// </summary>
    public class AssetPathBuilder
    {
        /// <summary>
        /// Stored as given; null is rejected by the constructors, but empty or whitespace names are
        /// not checked here.
        /// </summary>
        private readonly string _projectName;
        private readonly string _branchName;
        /// <summary>
        /// Null only when built with the three-argument constructor, in which case CreatePath falls
        /// back to the core DLC pack.
        /// </summary>
        private readonly string _dlcPack;
        private readonly string _levelName;

        /// <summary>
        /// Built on first use so the constructor never throws from path creation; the same
        /// VaultPath is returned on every later access.
        /// </summary>
        private readonly Lazy<VaultPath> _lazyLevelVaultPath;
        /// <summary>
        /// The parser wraps the level path and is used to recover the DLC folder for material
        /// paths.
        /// </summary>
        private readonly Lazy<AssetPathParser> _assetPathParser;

        #region Constructor

        public AssetPathBuilder(string projectName, string branchName, string levelName)
        {
            this._projectName = projectName ?? throw new ArgumentNullException(nameof(projectName));
            this._branchName = branchName ?? throw new ArgumentNullException(nameof(branchName));
            this._levelName = levelName ?? throw new ArgumentNullException(nameof(levelName));
            this._dlcPack = null;

            // CreatePath with an empty relative path returns the bare
            // project/branch/dlc/levels/level path, so this is the level root.
            this._lazyLevelVaultPath = new Lazy<VaultPath>(() => this.CreatePath(String.Empty));
            this._assetPathParser = new Lazy<AssetPathParser>(() => new AssetPathParser(this.ProjectBranchLevelVaultPath));
        }

        public AssetPathBuilder(string projectName, string branchName, string dlcPack, string levelName)
        {
            this._projectName = projectName ?? throw new ArgumentNullException(nameof(projectName));
            this._branchName = branchName ?? throw new ArgumentNullException(nameof(branchName));
            this._levelName = levelName ?? throw new ArgumentNullException(nameof(levelName));
            this._dlcPack = dlcPack ?? throw new ArgumentNullException(nameof(dlcPack));

            this._lazyLevelVaultPath = new Lazy<VaultPath>(() => this.CreatePath(String.Empty));
            this._assetPathParser = new Lazy<AssetPathParser>(() => new AssetPathParser(this.ProjectBranchLevelVaultPath));
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// Builds up a path for the project branch level based on what was passed in the constructor.
        /// </summary>
        public string ProjectBranchLevelPath
        {
            get { return this.ProjectBranchLevelVaultPath.Path; }
        }

        /// <summary>
        /// Builds up a path for the project branch level based on what was passed in the constructor.
        /// </summary>
        public VaultPath ProjectBranchLevelVaultPath
        {
            get { return this._lazyLevelVaultPath.Value; }
        }

        /// <summary>
        /// Builds up a path for the DLC based on what was passed in the constructor.
        /// </summary>
        public VaultPath DlcPath => this._assetPathParser.Value.DlcPath;

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Builds a path for the project, branch and level ready to use for assets.
        /// <remarks>This function is deprecated and should no longer be used as we need to now start specifying DLCs.</remarks>
        /// </summary>
        [Obsolete("Use overload of CreateLevelsRootPath which specifies the DLC Pack.")]
        public static VaultPath CreateLevelsRootPath(string projectName, string branchName)
        {
            // Old callers always land in the core DLC pack.
            return CreateLevelsRootPath(projectName, branchName, "core");
        }

        /// <summary>
        /// Builds a path for the project, branch and level ready to use for assets.
        /// </summary>
        public static VaultPath CreateLevelsRootPath(string projectName, string branchName, string dlcPack)
        {
            // Passing no level stops CreatePath at the DLC folder, so "levels" is appended here,
            // e.g. //proj/main/core/levels.
            return new VaultPath(CreatePath(projectName, branchName, null, dlcPack), AssetPathPartConstants.LevelsPartName);
        }

        /// <summary>
        /// Creates a vault path for the area code root folder.
        /// </summary>
        public static VaultPath CreateAreaCodeRootPath(string projectName, string branchName, string levelName)
        {
            return new VaultPath(CreatePath(projectName, branchName, levelName, null), AssetPathPartConstants.AreaCodesPartName);
        }

        /// <summary>
        /// Creates a vault path for the area code root folder.
        /// </summary>
        public static VaultPath CreateAreaCodeRootPath(string projectName, string branchName, string dlcPack, string levelName)
        {
            return new VaultPath(CreatePath(projectName, branchName, levelName, dlcPack), AssetPathPartConstants.AreaCodesPartName);
        }

        /// <summary>
        /// Given an optional project, branch, level and DLC pack creates vault path. When no DLC pack
        /// is given the core DLC pack is used.
        /// </summary>
        public static VaultPath CreatePath(string projectName = null, string branchName = null, string levelName = null, string dlcPack = null)
        {
            // Output shape is //project/branch/dlc/levels/level, with each part only present if
            // every part before it was given.
            StringBuilder builder = new StringBuilder();
            builder.Append("//");

            if (projectName != null)
            {
                builder.Append(projectName);
                if (branchName != null)
                {
                    builder.Append("/");
                    builder.Append(branchName);
                    // The DLC folder is always written once a branch is given, defaulting to core,
                    // so no branch path built here lacks a DLC segment.
                    builder.Append("/" + (dlcPack ?? AssetPathPartConstants.CoreDlcPart));
                    if (levelName != null)
                    {
                        builder.Append($"/{AssetPathPartConstants.LevelsPartName}/");
                        builder.Append(levelName);
                    }
                }
                else if (levelName != null)
                {
                    // A level without a branch cannot be placed, because the level sits below the
                    // branch and DLC folders.
                    throw new ArgumentException("You must provide a branch if you are providing a level.");
                }
            }
            else if (branchName != null || levelName != null)
            {
                throw new ArgumentException("You must provide a project if you are providing a branch and/or level.");
            }

            return VaultPath.CreateAssetsPath(builder.ToString());
        }

        /// <summary>
        /// Creates a vault path for the tiles root folder.
        /// </summary>
        public static VaultPath CreateTilesRootPath(string projectName, string branchName, string levelName)
        {
            return new VaultPath(CreatePath(projectName, branchName, levelName, null), AssetPathPartConstants.TilesPartName);
        }

        /// <summary>
        /// Creates a vault path for the tiles root folder.
        /// </summary>
        public static VaultPath CreateTilesRootPath(string projectName, string branchName, string dlcPack, string levelName)
        {
            return new VaultPath(CreatePath(projectName, branchName, levelName, dlcPack), AssetPathPartConstants.TilesPartName);
        }

        /// <summary>
        /// Creates a vault path for an area code asset.
        /// </summary>
        public VaultPath CreateAreaCodeAssetPath(string areaCodePath)
        {
            string areaCodePathString = this.GetAreaCodePath(areaCodePath);

            return this.CreateStrictAssetsPathOrThrow(areaCodePathString);
        }

        /// <summary>
        /// Tries to create a vault path for an area code asset.
        /// </summary>
        public bool TryCreateAreaCodeAssetPath(string areaCodePath, out VaultPath vaultPath)
        {
            return VaultPath.TryParsePathStrict(this.GetAreaCodePath(areaCodePath), out vaultPath);
        }

        /// <summary>
        /// Creates a vault path for a blueprint instance.
        /// </summary>
        public VaultPath CreateBlueprintInstancePath(Guid blueprintInstanceGuid)
        {
            // The trailing arguments are passed to LocalPath.GetGuidPath unchanged; each
            // GUID-based asset below uses the same call with a different folder.
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.BlueprintInstancesPartName}", blueprintInstanceGuid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path for a culling plane.
        /// </summary>
        public VaultPath CreateCullingPlanePath(Guid guid)
        {
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.CullingPlanesPartName}", guid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path for an entity.
        /// </summary>
        public VaultPath CreateEntityPath(Guid entityGuid)
        {
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.EntitiesPartName}", entityGuid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path for an interior archetype.
        /// </summary>
        public VaultPath CreateInteriorArchetypePath(Guid interiorArchetypeGuid)
        {
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.InteriorContentsPartName}/{AssetPathPartConstants.InteriorArchetypesPartName}", interiorArchetypeGuid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Builds a path for the project, branch and level ready to use for assets.
        /// </summary>
        public static VaultPath CreateLevelPath(string projectName, string branchName, string dlcName, string levelName)
        {
            // Whitespace-only names are rejected too, because they would yield empty path
            // segments.
            if (String.IsNullOrWhiteSpace(projectName))
            {
                throw new ArgumentNullException(nameof(projectName));
            }

            if (String.IsNullOrWhiteSpace(branchName))
            {
                throw new ArgumentNullException(nameof(branchName));
            }

            if (String.IsNullOrWhiteSpace(dlcName))
            {
                throw new ArgumentNullException(nameof(dlcName));
            }

            if (String.IsNullOrWhiteSpace(levelName))
            {
                throw new ArgumentNullException(nameof(levelName));
            }

            return new VaultPath(CreateLevelsRootPath(projectName, branchName, dlcName), levelName);
        }

        /// <summary>
        /// Creates a path to the defaults folder for the branch specified
        /// </summary>
        public static VaultPath CreateDefaultsRootPath(string projectName, string branchName, string dlcName)
        {
            if (String.IsNullOrWhiteSpace(projectName))
            {
                throw new ArgumentNullException(nameof(projectName));
            }

            if (String.IsNullOrWhiteSpace(branchName))
            {
                throw new ArgumentNullException(nameof(branchName));
            }

            if (String.IsNullOrWhiteSpace(dlcName))
            {
                throw new ArgumentNullException(nameof(dlcName));
            }

            return new VaultPath(CreatePath(projectName, branchName, null, dlcName), AssetPathPartConstants.DefaultsPartName);
        }

        /// <summary>
        /// Gets the path to the content_packs root folder for the specified project and branch. This folder is located under
        /// the branch folder for the project, not under the core DLC folder.
        /// </summary>
        public static VaultPath CreateContentPacksRootPath(string project, string branch)
        {
            if (String.IsNullOrWhiteSpace(project))
            {
                throw new ArgumentNullException("project");
            }

            if (String.IsNullOrWhiteSpace(branch))
            {
                throw new ArgumentNullException("branch");
            }

            // The DLC segment added by CreatePath is dropped again by taking BranchPath, so
            // content_packs sits directly under the branch.
            return new VaultPath(new AssetPathParser(CreatePath(project, branch, null, null)).BranchPath, "content_packs");
        }

        /// <summary>
        /// Gets the path to the folder representing the content pack with the specified content pack key for the given project and
        /// branch. This folder is located under the branch folder for the project, not under the core DLC folder.
        /// </summary>
        public static VaultPath CreateContentPackPath(string project, string branch, string contentPackKey)
        {
            if (String.IsNullOrWhiteSpace(contentPackKey))
            {
                throw new ArgumentNullException("contentPackKey");
            }

            return new VaultPath(CreateContentPacksRootPath(project, branch), contentPackKey);
        }

        /// <summary>
        /// Creates a path for a milo activation volume asset.
        /// </summary>
        public VaultPath CreateMiloActivationVolumePath(Guid miloActivationVolumeGuid)
        {
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.InteriorContentsPartName}/{AssetPathPartConstants.MiloActivationVolumesPartName}", miloActivationVolumeGuid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path for a milo archetype export directory.
        /// The milo archetype path will be:
        /// project_root/level_name/interiors/milo_archetypes/{relativeExport}/{miloArchetypeName}
        /// </summary>
        public VaultPath CreateMiloArchetypePath(string relativeExportPath, string miloArchetypeName)
        {
            // Both parts are lower-cased, so callers that differ only in case map to the same
            // folder.
            string path = this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.InteriorPartName}/{AssetPathPartConstants.MiloArchetypesPartName}/" + relativeExportPath.ToLower() + "/" + miloArchetypeName.ToLower();

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Returns a milo entity set path based on the guid.
        /// </summary>
        public VaultPath CreateMiloEntitySetPath(Guid miloEntitySetGuid)
        {
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.InteriorContentsPartName}/{AssetPathPartConstants.MiloEntitySetsPartName}", miloEntitySetGuid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path to a milo portal asset.
        /// </summary>
        public VaultPath CreateMiloPortalPath(Guid miloPortalGuid)
        {
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.InteriorContentsPartName}/{AssetPathPartConstants.MiloPortalsPartName}", miloPortalGuid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path to a milo room.
        /// </summary>
        public VaultPath CreateMiloRoomPath(Guid miloRoomGuid)
        {
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.InteriorContentsPartName}/{AssetPathPartConstants.MiloRoomsPartName}", miloRoomGuid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path given the supplied relative path.
        /// </summary>
        public VaultPath CreatePath(string relativePath)
        {
            // Uses the DLC pack given to the constructor, or core when none was given.
            VaultPath commonPath = AssetPathBuilder.CreatePath(this._projectName, this._branchName, this._levelName, this._dlcPack);
            if (String.IsNullOrEmpty(relativePath))
                return commonPath;
            else
                return new VaultPath(commonPath, relativePath);
        }

        /// <summary>
        /// Creates a vault path for a reflection probe.
        /// </summary>
        public VaultPath CreateReflectionProbePath(Guid reflectionProbeGuid)
        {
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.ReflectionProbesPartName}", reflectionProbeGuid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path for a scenario.
        /// </summary>
        public VaultPath CreateScenarioPath(Guid scenarioGuid)
        {
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.ScenariosPartName}", scenarioGuid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path for a spatial archetype asset and all the subdirectories implied by the area code.
        /// </summary>
        public VaultPath CreateSpatialArchetypePath(VaultPath areaCodePath, string archetypeName)
        {
            // Area code paths look like level/area_codes/code/..., so skipping the level segments
            // plus "area_codes" and one more segment keeps only the sub-folders. For example, with
            // a 5-segment level path, segments from index 7 onwards are kept.
            int startAreaCode = (this.ProjectBranchLevelVaultPath.Segments.Length + 2);
            var customSubDirectories = areaCodePath.Segments.Skip(startAreaCode).ToList();

            // Falls back to "unknown" when the area code has no sub-folders, so the path never
            // holds an empty segment.
            string dirName = "unknown";
            if (customSubDirectories.Any())
                dirName = String.Join('/'.ToString(), customSubDirectories);

            string path = this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.SpatialArchetypesPartName}/" + dirName + "/" + archetypeName;

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path for a tile within the specified quadrant.
        /// </summary>
        public VaultPath CreateTilePath(string quadrantName, string tileName)
        {
            // This path is not checked against the strict format, unlike most builders here.
            return new VaultPath(this.ProjectBranchLevelVaultPath, $"tiles/{quadrantName}/{tileName}");
        }

        /// <summary>
        /// Creates a vault path for a time cycle modifier asset.
        /// </summary>
        public VaultPath CreateTimeCycleModifierSpherePath(Guid miloCycleModifierGuid)
        {
            string path = LocalPath.GetGuidPath(this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.InteriorContentsPartName}/{AssetPathPartConstants.TimeCycleModifierSpherePartName}", miloCycleModifierGuid, true, "");

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Creates a vault path for a material asset within the materials folder of the DLC pack.
        /// The relative path is normalised to forward slashes, lower-cased and stripped of all extensions.
        /// </summary>
        public VaultPath CreateMaterialPath(string relativepath)
        {
            string path = relativepath
                .Replace(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                .TrimStart(System.IO.Path.AltDirectorySeparatorChar)
                .ToLower();

            // Loops so that stacked extensions are all removed, e.g. wood.mtl.xml becomes wood.
            while (System.IO.Path.HasExtension(path))
                path = System.IO.Path.ChangeExtension(path, null);

            // Materials belong to the DLC folder, not to the level.
            string materialPath = this.DlcPath.Path + "/" + AssetPathPartConstants.MaterialsPartPath + "/" + path;

            return this.CreateStrictAssetsPathOrThrow(materialPath);
        }

        /// <summary>
        /// Creates a vault path for the instance placement layer which is specified using its tile
        /// group and tile.
        /// </summary>
        public VaultPath CreateInstancePlacementLayerPath(string tileGroup, string tile)
        {
            string tilePath = this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.TilesPartName}/{AssetPathPartConstants.InstancePlacementPartName}/{tileGroup}/{tile}";

            return this.CreateStrictAssetsPathOrThrow(tilePath);
        }

        /// <summary>
        /// Creates a vault path for a visualization.
        /// </summary>
        public VaultPath CreateVisualizationPath(string department, IEnumerable<string> customSubDirectories, string visualizationName)
        {
            // Without sub-directories the join is skipped, so no double slash appears.
            string path = (customSubDirectories.Any() ? this.ProjectBranchLevelPath + "/visualizations/" + department + "/" + String.Join('/'.ToString(), customSubDirectories) + "/" + visualizationName : this.ProjectBranchLevelPath + "/visualizations/" + department + "/" + visualizationName);

            return this.CreateStrictAssetsPathOrThrow(path);
        }

        /// <summary>
        /// Gets the path to the imap groups folder of the level.
        /// </summary>
        public VaultPath GetRootImapGroupsPath()
        {
            return new VaultPath(this.ProjectBranchLevelVaultPath, "imap_groups");
        }

        #region Private Functions

        /// <summary>
        /// Builds a path given the project, branch and supplied relative path.
        /// </summary>
        private VaultPath CreateProjectBranchPath(string relativePath)
        {
            VaultPath commonPath = AssetPathBuilder.CreatePath(this._projectName, this._branchName);
            if (String.IsNullOrEmpty(relativePath))
                return commonPath;
            else
                return new VaultPath(commonPath, relativePath);
        }

        /// <summary>
        /// Creates a full vault path for the assets path with the associated string.
        /// </summary>
        private VaultPath CreateStrictAssetsPathOrThrow(string path)
        {
            // Shared by the instance builders so that any path breaking the strict format raises a
            // FormatException and is never returned.
            if (VaultPath.TryParsePathStrict(path, out VaultPath result))
            {
                return result;
            }

            throw new FormatException($"{path} does not conform to the vault path strict format.");
        }

        private string GetAreaCodePath(string areaCodePath)
        {
            return this.ProjectBranchLevelPath + $"/{AssetPathPartConstants.AreaCodesPartName}/" + areaCodePath;
        }
        #endregion // Private Functions

        #endregion // Methods
    } // AssetPathBuilder

    /// <summary>
    /// Migrates vault paths from the layout without a DLC pack folder to the current layout.
    /// </summary>
    public static class AssetPathMigrator
    {
        #region Constants

        /// <summary>
        /// The character that distinguishes path parts from each other. Used in parsing vault paths.
        /// </summary>
        private static readonly string PathSeparator = '/'.ToString();

        #endregion

        /// <summary>
        /// Transforms obsolete paths //[project]/[branch]/... [pre-DLC] to the new location 
        /// //[project]/[branch]/core/...
        /// </summary>
        public static VaultPath UpdateObsoletePath(VaultPath vaultPath)
        {
            if (vaultPath == null)
                throw new ArgumentNullException(nameof(vaultPath));

            // Paths that already have a DLC folder are returned unchanged, so running the
            // migration twice is harmless.
            if (!vaultPath.IsObsoletePath())
            {
                return vaultPath;
            }

            var obsoleteSegments = vaultPath.Segments.ToList();
            // Index 2 is the slot right after project and branch, e.g. //p/b/levels/x becomes
            // //p/b/core/levels/x.
            obsoleteSegments.Insert(2, AssetPathPartConstants.CoreDlcPart);
            string obsoletePathString = "//" + String.Join(PathSeparator, obsoleteSegments);

            // The original scheme is kept; only the segments change.
            return new VaultPath(vaultPath.Scheme, obsoletePathString);
        }

    }
}
