/*
 * Builds weapon records from exported scene XML and measures each weapon's assets. The factory
 * calls ExtractDataFromMetadataElement on each weapon metadata item to get names and a category,
 * then creates LocalWeapon objects inside a LocalWeaponCollection. When stats are requested,
 * LoadStatsFromExportData opens the model's XML file under the collection's export path and walks
 * its object tree. That walk counts polygons, collision polygons, bones, grips, attachments,
 * magazines and LODs, and gathers shaders with their textures. LoadPlatformStatsFromExportData
 * separately sums per-platform resource sizes from pack files that the caller opens and closes
 * around the call.
 */
namespace LORVIVIO.Model.Weapon
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using LORVIVIO.Model.Common;

    /// <summary>
    /// Container struct for extracted metadata information.
    /// </summary>
    internal struct WeaponMetadataInfo
    {
        /// <summary>
        /// In-game name
        /// </summary>
        public String GameName { get; set; }
        
        /// <summary>
        /// Weapon model name
        /// </summary>
        public String ModelName { get; set; }

        /// <summary>
        /// Weapon stat name
        /// </summary>
        public String StatName { get; set; }

        /// <summary>
        /// Weapon human readable name hash. Lowercased.
        /// </summary>
        public String HumanNameHash { get; set; }
        
        /// <summary>
        /// Weapon category
        /// </summary>
        public LORVIVIO.Model.Common.Weapon.WeaponCategory Category { get; set; }
    }

    /// <summary>
    /// Weapon whose stats are read from local scene XML exports and pack files rather than from a
    /// database.
    /// </summary>
    public class LocalWeapon : Weapon
    {
        #region Constants
        /// <summary>
        /// Name of the skeleton root node, matched without regard to case and at any depth by
        /// FindSkeletion.
        /// </summary>
        private const String c_skeletonName = "Gun_Root";
        #endregion // Constants

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public LocalWeapon(String name, String friendlyName, String modelName, String statName, 
            LORVIVIO.Model.Common.Weapon.WeaponCategory category, LORVIVIO.Model.Common.IWeaponCollection parentCollection)
            : base(name, friendlyName, modelName, statName, category, parentCollection)
        {
        }
        #endregion // Constructor

        #region IStreamableObject Methods
        /// <summary>
        /// Load statistics for this asset.
        /// </summary>
        protected override void LoadStatsInternal(IEnumerable<LORVIVIO.Model.Common.StreamableStat> statsToLoad)
        {
            // The cast requires the parent to be a LocalWeaponCollection, which supplies the
            // export path, game view and config used below.
            LocalWeaponCollection weaponCollection = (LocalWeaponCollection)this.ParentCollection;

            // Scene XML stats are checked without PlatformStats, because that one stat comes from
            // pack files instead; if any other requested stat is missing, the whole scene file is
            // parsed again.
            if (!this.AreStatsLoaded(statsToLoad.Where(item => item != LORVIVIO.Model.Common.StreamableWeaponStat.PlatformStats)))
            {
                LoadStatsFromExportData(weaponCollection.ExportDataPath);
            }

            if (statsToLoad.Contains(LORVIVIO.Model.Common.StreamableWeaponStat.PlatformStats))
            {
                if (!this.IsStatLoaded(LORVIVIO.Model.Common.StreamableWeaponStat.PlatformStats))
                {
                    // The first content node named weaponszip, if there is one, gives the archive
                    // path; with none, zipPath stays null and is passed to OpenPackFiles as it is.
                    IList<LORVIVIO.Base.ConfigParser.ContentNode> zipNodes = weaponCollection.GameView.Content.Root.FindAll("weaponszip");
                    String zipPath = null;
                    if (zipNodes.Count > 0)
                    {
                        zipPath = LORVIVIO.Model.Asset.Util.LocalLoadUtil.GeneratePathForNode(zipNodes[0]);
                    }
                    // Here the pack files are opened for this one weapon and closed right after;
                    // the collection's LoadStats instead opens them once for all its weapons.
                    IDictionary<LORVIVIO.Platform.Platform, LORVIVIO.ManagedRage.Packfile> platformPatchFile = LORVIVIO.Model.Asset.Util.LocalLoadUtil.OpenPackFiles(zipPath, weaponCollection.GameView, weaponCollection.Config);
                    this.LoadPlatformStatsFromExportData(platformPatchFile);
                    LORVIVIO.Model.Asset.Util.LocalLoadUtil.ClosePackFiles(platformPatchFile);
                }
            }
        }
        #endregion // IStreamableObject Methods

        #region Internal Methods
        /// <summary>
        /// Extract data from a weapon information file metadata entry, returnig
        /// a data structure containing the values.
        /// </summary>
        internal static WeaponMetadataInfo ExtractDataFromMetadataElement(XElement itemElem)
        {
            // Any field whose element is missing keeps its default: null for the strings and the
            // enum default for Category.
            WeaponMetadataInfo result = new WeaponMetadataInfo();
            XElement elemName = itemElem.Element("Name");
            // Name has no IsEmpty test, so a self-closing Name element yields an empty string
            // rather than null, and the factory still accepts the item.
            if (elemName != null)
            {
                result.GameName = elemName.Value;
            }
            XElement elemGroup = itemElem.Element("Group");
            if (elemGroup != null && !elemGroup.IsEmpty)
            {
                LORVIVIO.Model.Common.Weapon.WeaponCategory category;
                // Category takes whatever value the parser writes to its out parameter; the
                // parser's success flag is not read.
                LORVIVIO.Model.Common.Weapon.WeaponCategoryUtils.TryParseFromRuntimeString(elemGroup.Value, out category);
                result.Category = category;
            }
            XElement elemModel = itemElem.Element("Model");
            if (elemModel != null && !elemModel.IsEmpty)
            {
                result.ModelName = elemModel.Value;
            }
            XElement elemStatName = itemElem.Element("StatName");
            if (elemStatName != null && !elemStatName.IsEmpty)
            {
                result.StatName = elemStatName.Value;
            }
            XElement elemHumanNameHash = itemElem.Element("HumanNameHash");
            if (elemHumanNameHash != null && !elemHumanNameHash.IsEmpty)
            {
                result.HumanNameHash = elemHumanNameHash.Value;
            }
            return result;
        }

        internal void LoadStatsFromExportData(String exportDataPath)
        {
            // The counters are zeroed first because ParseMesh, ParseSkeleton and ParseObjects add
            // to them with += and ++, so a second load would otherwise double them.
            this.PolyCount = 0;
            this.CollisionCount = 0;
            this.BoneCount = 0;
            this.HasLod = false;
            this.LodPolyCount = 0;
            this.GripCount = 0;
            this.MagazineCount = 0;
            this.AttachmentCount = 0;

            bool successful = false;
            if (this.ModelName != null)
            {
                // For example, an export path P and the model gun01 give P\gun01.xml.
                String filepath = Path.Combine(exportDataPath, this.ModelName) + ".xml";
                if (File.Exists(filepath))
                {
                    LORVIVIO.SceneXml.Scene scene = new LORVIVIO.SceneXml.Scene(filepath);
                    this.ParseObjects(scene);
                    successful = true;
                }
            }

            // With no model name or no file, Shaders and PlatformStats are set to empty
            // collections so callers see empty results rather than null; a successful parse leaves
            // PlatformStats as it was.
            if (!successful)
            {
                this.Shaders = new IShader[0];
                this.PlatformStats = new Dictionary<LORVIVIO.Platform.Platform, LORVIVIO.Model.Common.IWeaponPlatformStat>();
            }
        }

        internal void LoadPlatformStatsFromExportData(IDictionary<LORVIVIO.Platform.Platform, LORVIVIO.ManagedRage.Packfile> packFiles)
        {
            // The dictionary is replaced first, so a null packFiles leaves an empty result and no
            // entries from an earlier load survive.
            this.PlatformStats = new Dictionary<LORVIVIO.Platform.Platform, LORVIVIO.Model.Common.IWeaponPlatformStat>();

            if (packFiles == null)
            {
                return;
            }

            foreach (KeyValuePair<LORVIVIO.Platform.Platform, LORVIVIO.ManagedRage.Packfile> packFilePair in packFiles)
            {
                uint physicalSize = 0;
                uint virtualSize = 0;
                // Sizes of every matching entry across both extensions are summed for each
                // platform.
                foreach (String extension in GetExtensionsForPlatform(packFilePair.Key))
                {
                    LORVIVIO.ManagedRage.PackEntry entry = packFilePair.Value.FindEntry(this.ModelName + "." + extension);
                    if (entry != null)
                    {
                        physicalSize += (uint)entry.PhysicalSize;
                        virtualSize += (uint)entry.VirtualSize;
                    }
                }

                // A platform is recorded only when both totals are non-zero: dr sizes 100/0 plus
                // td sizes 50/30 give 150 physical and 30 virtual and are added, while a model
                // with no entries in a platform's pack is left out.
                if (physicalSize != 0 && virtualSize != 0)
                {
                    LORVIVIO.Model.Common.IWeaponPlatformStat stat = new WeaponPlatformStat(packFilePair.Key, physicalSize, virtualSize);
                    this.PlatformStats.Add(packFilePair.Key, stat);
                }
            }
        }

        /// <summary>
        /// Parses all the weapon information from the scene xml
        /// </summary>
        private void ParseObjects(LORVIVIO.SceneXml.Scene scene)
        {
            LORVIVIO.SceneXml.TargetObjectDef skeletonRoot = null;
            LORVIVIO.SceneXml.TargetObjectDef meshRoot = null;
            // The mesh root is the top-level object named like the model, ignoring case; the loop
            // does not break, so if several match, the last one wins, and with none meshRoot stays
            // null and ParseMesh does nothing.
            foreach (LORVIVIO.SceneXml.TargetObjectDef root in scene.Objects)
            {
                if (String.Equals(root.Name, this.ModelName, StringComparison.OrdinalIgnoreCase))
                {
                    meshRoot = root;
                }
            }
            // The skeleton search stops at the first top-level object whose subtree contains
            // Gun_Root, searched depth-first.
            foreach (LORVIVIO.SceneXml.TargetObjectDef root in scene.Objects)
            {
                LORVIVIO.SceneXml.TargetObjectDef result = FindSkeletion(root);
                if (result != null)
                {
                    skeletonRoot = result;
                    break;
                }
            }

            List<IShader> shaders = new List<IShader>();
            this.ParseMesh(scene, meshRoot, ref shaders);
            // Sorting uses the shader type's own comparison.
            shaders.Sort();
            this.Shaders = shaders.ToArray();
            // AssetChildren is rebuilt from Textures, which is read only after Shaders has been
            // assigned.
            this.AssetChildren.Clear();
            this.AssetChildren.AddRange(this.Textures);

            this.ParseSkeleton(skeletonRoot);

            // Only top-level objects are checked here, and those flagged not to export are
            // ignored, so nested objects never count toward LODs or magazines.
            foreach (LORVIVIO.SceneXml.TargetObjectDef root in scene.Objects )
            {
                if (root.DontExport() == true)
                    continue;

                // The _LOD test must come before the plain underscore test, since a name like
                // gun01_LOD1 also starts with gun01_ and would otherwise be counted as a magazine.
                if (root.Name.StartsWith(ModelName + "_LOD", StringComparison.OrdinalIgnoreCase))
                {
                    if (root.IsObject())
                    {
                        this.HasLod = true;
                        this.LodPolyCount += root.PolyCount;
                    }
                }
                else if (root.Name.StartsWith(ModelName + "_", StringComparison.OrdinalIgnoreCase))
                {
                    if (root.IsObject())
                        ++MagazineCount;
                }
            }
        }

        /// <summary>
        /// Returns the skeleton root if found
        /// </summary>
        private LORVIVIO.SceneXml.TargetObjectDef FindSkeletion(LORVIVIO.SceneXml.TargetObjectDef root)
        {
            // The search is pre-order depth-first: a node is checked before its children, the
            // first match in child order is returned, and null comes back when nothing matches.
            if (String.Equals(root.Name, c_skeletonName, StringComparison.OrdinalIgnoreCase))
            {
                return root;
            }
            foreach (LORVIVIO.SceneXml.TargetObjectDef child in root.Children)
            {
                LORVIVIO.SceneXml.TargetObjectDef result = FindSkeletion(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Parse information on the mesh and texture contained in the xml
        /// </summary>
        /// <param name="root">Element to parse</param>
        private void ParseMesh(LORVIVIO.SceneXml.Scene scene, LORVIVIO.SceneXml.TargetObjectDef root, ref List<IShader> shaders)
        {
            // A null root means no mesh was found; a node flagged not to export is skipped
            // together with its whole subtree, because the return comes before the child loop.
            if (root == null)
                return;

            if (root.DontExport() == true)
                return;

            // Because of the else-if, a node counts as geometry or as collision, never both.
            if (root.IsObject())
            {
                this.PolyCount += root.PolyCount;
            }
            else if (root.IsCollision())
            {
               this.CollisionCount += root.PolyCount;
            }
            
            LORVIVIO.SceneXml.Material.MaterialDef material = null;
            // A node whose material id is not in the scene's lookup adds polygons but no shaders.
            if (scene.MaterialLookup.TryGetValue(root.Material, out material))
            {
                this.GetTexturesFromMaterial(material, ref shaders);
            }

            foreach (LORVIVIO.SceneXml.TargetObjectDef child in root.Children)
            {
                ParseMesh(scene, child, ref shaders);
            }
        }

        /// <summary>
        /// Parse information on the skeleton contained in the xml
        /// </summary>
        /// <param name="root">Element to parse</param>
        private void ParseSkeleton(LORVIVIO.SceneXml.TargetObjectDef root)
        {
            // Every node in the subtree is visited, including ones flagged not to export, and
            // bones, attachments and grips are counted separately, so a bone whose name starts
            // with WAP adds to both BoneCount and AttachmentCount.
            if (root == null)
                return;

            if (root.IsBone())
            {
                ++this.BoneCount;
            }
            if (root.Name.StartsWith("WAP", StringComparison.OrdinalIgnoreCase))
            {
                ++this.AttachmentCount;
            }
            else if (root.Name.StartsWith("Gun_Grip", StringComparison.OrdinalIgnoreCase))
            {
                ++this.GripCount;
            }

            foreach (LORVIVIO.SceneXml.TargetObjectDef child in root.Children)
            {
                this.ParseSkeleton(child);
            }
        }

        private void GetTexturesFromMaterial(LORVIVIO.SceneXml.Material.MaterialDef material, ref List<IShader> shaders)
        {
            // A shader is made only for a material that has textures and a non-empty preset; each
            // texture's file path becomes a Texture on it.
            if (material.TextureCount > 0)
            {
                LORVIVIO.Model.Asset.Shader shader = null;
                if (!String.IsNullOrEmpty(material.Preset))
                {
                    shader = new LORVIVIO.Model.Asset.Shader(material.Preset);
                    foreach (LORVIVIO.SceneXml.Material.TextureDef texture in material.Textures)
                    {
                        LORVIVIO.Model.Asset.Texture t = new LORVIVIO.Model.Asset.Texture(texture.FilePath);
                        if (shader != null)
                        {
                            shader.Textures.Add(t);
                        }
                    }

                    // Contains relies on the shader type's equality to skip repeats found across
                    // nodes and sub-materials.
                    if (!shaders.Contains(shader))
                    {
                        shaders.Add(shader);
                    }
                }
            }

            // Sub-materials are searched even when the parent material yields no shader.
            if (material.HasSubMaterials)
            {
                foreach (LORVIVIO.SceneXml.Material.MaterialDef mat in material.SubMaterials)
                {
                    GetTexturesFromMaterial(mat, ref shaders);
                }
            }
        }

        private String[] GetExtensionsForPlatform(LORVIVIO.Platform.Platform platform)
        {
            List<String> inputExtensions = new List<string>();
            // Each extension gets the platform's ragebuilder character as a prefix, so a character
            // c gives c+dr and c+td; these are joined to ModelName with a dot for the pack lookup.
            String[] extensions = { "dr", "td" };

            foreach (String extension in extensions)
            {
                inputExtensions.Add(LORVIVIO.Platform.PlatformUtils.PlatformRagebuilderCharacter(platform) + extension);
            }

            return inputExtensions.ToArray();
        }
        #endregion // Internal Methods
    } // LocalWeapon
}
