/*
 * Computes character statistics from local export data. Geometry comes from the character's
 * SceneXml file. ParseInternal zeroes the counters, then ParseObjects finds the top-level object
 * named after the character and the first SKEL_ROOT node, and walks each tree recursively to sum
 * polygons, cloth, bones and collision and to collect shaders. Platform sizes come from
 * per-platform pack files for the streamed, component and cutscene ped folders, and the
 * character's category decides which set is read and which entry names are summed.
 * LoadStatsInternal opens the pack files for a single character, while LocalCharacterCollection
 * opens them once and calls LoadPlatformStatsFromExportData for every character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Platform;
using LORVIVIO.Base.Logging;
using LORVIVIO.ManagedRage;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Asset.Util;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.Material;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Asset;


namespace LORVIVIO.Model.Character
{
    public class LocalCharacter : Character
    {
        #region Constants
        /// <summary>
        /// Name of the root node whose subtree is counted for bones and collision.
        /// </summary>
        private static readonly string SkeletonName = "SKEL_ROOT";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the LORVIVIO.Model.Character.LocalCharacter class.
        /// </summary>
        public LocalCharacter(string name, CharacterCategory category, ICharacterCollection parentCollection)
            : base(name, category, parentCollection)
        {
        }
		
		#endregion // Constructor(s)
		
		#region Private Methods

        /// <summary>
        /// Loads the actual character data for this character asset
        /// </summary>
        protected override void LoadStatsInternal(IEnumerable<StreamableStat> statsToLoad)
        {            
            // The parent must be a LocalCharacterCollection, which supplies the export path, game
            // view and config.
            LocalCharacterCollection localCharacters = (LocalCharacterCollection)this.ParentCollection;
            // PlatformStats is left out of this check because the SceneXml does not provide it. If
            // any other requested stat is missing, the whole file is reparsed and every geometry
            // counter is reset.
            if (!this.AreStatsLoaded(statsToLoad.Where(item => item != StreamableCharacterStat.PlatformStats)))
            {
                this.LoadStatsFromExportData(localCharacters.ExportDataPath);
            }

            // Platform stats load only when requested and not already loaded. All three folders
            // are opened even though the category uses only one of them.
            if (statsToLoad.Contains(StreamableCharacterStat.PlatformStats) && 
                !this.IsStatLoaded(StreamableCharacterStat.PlatformStats))
            {
                // Work out the folders we are checking
                List<ContentNode> streamedPedNodes = localCharacters.GameView.Content.Root.FindAll("streamedpeds", "directory");
                // When no folder path can be built, an empty map stands in, so the loaders below
                // simply find no platforms.
                string streamedPedFolder = LocalLoadUtil.GeneratePathForNodes(streamedPedNodes);
                IDictionary<Platform.Platform, Packfile> streamedPackFiles = null;
                if (!String.IsNullOrEmpty(streamedPedFolder))
                {
                    streamedPackFiles = LocalLoadUtil.OpenPackFiles(streamedPedFolder, localCharacters.GameView, localCharacters.Config);
                }
                else
                {
                    streamedPackFiles = new Dictionary<Platform.Platform, Packfile>();
                }

                List<ContentNode> componentPedNodes = localCharacters.GameView.Content.Root.FindAll("componentpeds", "directory");
                string componentPedFolder = LocalLoadUtil.GeneratePathForNodes(componentPedNodes);
                IDictionary<Platform.Platform, Packfile> componentPackFiles = null;
                if (!String.IsNullOrEmpty(componentPedFolder))
                {
                    componentPackFiles = LocalLoadUtil.OpenPackFiles(componentPedFolder, localCharacters.GameView, localCharacters.Config);
                }
                else
                {
                    componentPackFiles = new Dictionary<Platform.Platform, Packfile>();
                }

                List<ContentNode> cutscenePedNodes = localCharacters.GameView.Content.Root.FindAll("cutspeds", "directory");
                string cutscenePedFolder = LocalLoadUtil.GeneratePathForNodes(cutscenePedNodes);
                IDictionary<Platform.Platform, Packfile> cutscenePackFiles = null;
                if (!String.IsNullOrEmpty(cutscenePedFolder))
                {
                    cutscenePackFiles = LocalLoadUtil.OpenPackFiles(cutscenePedFolder, localCharacters.GameView, localCharacters.Config);
                }
                else
                {
                    cutscenePackFiles = new Dictionary<Platform.Platform, Packfile>();
                }

                // All three maps are passed in, the category picks one, and the pack files are
                // closed once the sizes have been read.
                this.LoadPlatformStatsFromExportData(componentPackFiles, cutscenePackFiles, streamedPackFiles);
                LocalLoadUtil.ClosePackFiles(streamedPackFiles);
                LocalLoadUtil.ClosePackFiles(componentPackFiles);
                LocalLoadUtil.ClosePackFiles(cutscenePackFiles);
            }
        }

        #endregion // Private Methods

        #region Internal Methods
        /// <summary>
        /// Loads the actual character data for this character asset
        /// </summary>
        internal void LoadStatsFromExportData(string exportDataPath)
        {
            // Construct the path for the scenexml
            string path = Path.Combine(exportDataPath, Category.GetDescriptionValue());
            // For export path E, category description D and name N, this gives E\D\N.xml.
            string sceneXmlPath = Path.Combine(path, Name) + ".xml";

            // Parse the SceneXml file
            this.ParseInternal(sceneXmlPath);
        }

        /// <summary>
        /// Loads the actual character data for this character asset
        /// </summary>
        internal void LoadPlatformStatsFromExportData(IDictionary<Platform.Platform, Packfile> componentPackFiles, IDictionary<Platform.Platform, Packfile> cutscenePackFiles, IDictionary<Platform.Platform, Packfile> streamedPackFiles)
        {
            // The platform map is replaced on every call. A category other than the three handled
            // below ends with an empty map.
            this.PlatformStats = new Dictionary<Platform.Platform, ICharacterPlatformStat>();

            // Logic based on the way CharacterExport processes it
            if (this.Category == CharacterCategory.ComponentPeds)
            {
                this.LoadComponentPlatformStats(componentPackFiles);
            }
            else if (this.Category == CharacterCategory.CutscenePeds)
            {
                this.LoadCutsceneOrStreamedPlatformStats(cutscenePackFiles);
            }
            else if (this.Category == CharacterCategory.StreamedPeds)
            {
                this.LoadCutsceneOrStreamedPlatformStats(streamedPackFiles);
            }
        }
        #endregion

        #region Logic functions
        /// <summary>
        /// For each platform, adds up the sizes of the three component entries named
        /// Name.&lt;platform prefix&gt;&lt;suffix&gt;. For example, with a prefix "x" it looks up
        /// N.xft, N.xtd and N.xdd, and entries that are not found add nothing.
        /// </summary>
        private void LoadComponentPlatformStats(IDictionary<Platform.Platform, Packfile> packFiles)
        {
            foreach (KeyValuePair<Platform.Platform, Packfile> packfilePair in packFiles)
            {
                // Pack files that report no entries are skipped.
                if (packfilePair.Value.Entries != null)
                {
                    UInt32 physicalSize = 0;
                    UInt32 virtualSize = 0;
                    foreach (string extension in GetComponentExtensionsForPlatform(packfilePair.Key))
                    {
                        PackEntry packEntry = packfilePair.Value.FindEntry(this.Name + "." + extension, true);
                        if (packEntry != null)
                        {
                            // Sizes are cast to UInt32 and summed with unchecked arithmetic, so a
                            // very large total wraps around.
                            physicalSize += (UInt32)packEntry.PhysicalSize;
                            virtualSize += (UInt32)packEntry.VirtualSize;
                        }
                    }

                    // A platform is recorded only when both totals are non-zero, so a character
                    // found in no pack file for a platform has no entry for it.
                    if (physicalSize != 0 && virtualSize != 0)
                    {
                        // Create the platform stat and add it to the asset
                        CharacterPlatformStat platformStat = new CharacterPlatformStat(packfilePair.Key, physicalSize, virtualSize);
                        // Keys come from the pack file map, so each platform is added at most
                        // once.
                        this.PlatformStats.Add(packfilePair.Key, platformStat);
                    }
                }
            }
        }

        /// <summary>
        /// For each platform, sums the character's fragment entry plus every pack entry whose path
        /// equals the character name, ignoring case.
        /// </summary>
        private void LoadCutsceneOrStreamedPlatformStats(IDictionary<Platform.Platform, Packfile> packFiles)
        {
            foreach (KeyValuePair<Platform.Platform, Packfile> packfilePair in packFiles)
            {
                if (packfilePair.Value.Entries != null)
                {
                    UInt32 physicalSize = 0;
                    UInt32 virtualSize = 0;

                    PackEntry packEntry = packfilePair.Value.FindEntry(this.Name + "." + GetFragmentExtensionsForPlatform(packfilePair.Key), true);
                    if (packEntry != null)
                    {
                        physicalSize += (UInt32)packEntry.PhysicalSize;
                        virtualSize += (UInt32)packEntry.VirtualSize;
                    }

                    foreach (PackEntry entry in packfilePair.Value.Entries)
                    {
                        // An exact full-path match: an entry path that merely contains the name,
                        // for example a folder prefix, does not count.
                        if (entry.Path.ToLower() == this.Name.ToLower())
                        {
                            physicalSize += (UInt32)entry.PhysicalSize;
                            virtualSize += (UInt32)entry.VirtualSize;
                        }
                    }

                    if (physicalSize != 0 && virtualSize != 0)
                    {
                        // Create the platform stat and add it to the asset
                        CharacterPlatformStat platformStat = new CharacterPlatformStat(packfilePair.Key, physicalSize, virtualSize);
                        this.PlatformStats.Add(packfilePair.Key, platformStat);
                    }
                }
            }
        }

        private string[] GetComponentExtensionsForPlatform(Platform.Platform platform)
        {
            List<string> extensions = new List<string>();
            string[] componentCheckStrings = new string[3]
            {
                "ft",
                "td",
                "dd"
            };

            foreach (string item in componentCheckStrings)
            {
                // Each suffix gets the platform-specific prefix returned by PlatformUtils.
                extensions.Add(PlatformUtils.PlatformRagebuilderCharacter(platform) + item);
            }

            return extensions.ToArray();
        }
        
        private string GetFragmentExtensionsForPlatform(Platform.Platform platform)
        {
            return PlatformUtils.PlatformRagebuilderCharacter(platform) + "ft";
        }
        #endregion // Logic functions

        #region Scene XMl Parsing Functions
        /// <summary>
        /// Parses a scenexml file and gets all char stats out of it
        /// </summary>
        private void ParseInternal(string sceneXmlFilename)
        {
            // Setup default values
            Shaders = new IShader[0];
            // Resetting first means a missing SceneXml file leaves zero counts and no shaders, not
            // values from an earlier load.
            PolyCount = 0;
            CollisionCount = 0;
            BoneCount = 0;
            ClothCount = 0;
            ClothPolyCount = 0;

            // Parse the xml file if it exists.
            if (File.Exists(sceneXmlFilename))
            {
                Scene scene = new Scene(sceneXmlFilename, null, LoadOptions.All, false);
                this.ParseObjects(scene);
            }
        }

        /// <summary>
        /// Adds one shader per material that has textures and a preset, filling it with one Texture
        /// per texture path. Shaders for which Contains returns true are not added again.
        /// Sub-materials are always visited, even when the parent material produced no shader.
        /// </summary>
        private void GetTexturesFromMaterial(MaterialDef material, ref List<IShader> shaders)
        {
            if (material.TextureCount > 0)
            {
                Model.Asset.Shader shader = null;
                if (!String.IsNullOrEmpty(material.Preset))
                {
                    shader = new Shader(material.Preset);
                    foreach (TextureDef textureDef in material.Textures)
                    {
                        LORVIVIO.Model.Asset.Texture texture = new Model.Asset.Texture(textureDef.FilePath);
                        if (shader != null)
                        {
                            shader.Textures.Add(texture);
                        }
                    }

                    if (!shaders.Contains(shader))
                    {
                        shaders.Add(shader);
                    }
                }
            }

            // Deal with sub materials if we have any
            if (material.HasSubMaterials)
            {
                foreach (MaterialDef subMaterial in material.SubMaterials)
                {
                    this.GetTexturesFromMaterial(subMaterial, ref shaders);
                }
            }
        }

        private void ParseObjects(Scene scene)
        {
            // Find the mesh object
            TargetObjectDef skeletonObject = null;
            TargetObjectDef meshObject = null;
            // Only top-level objects are compared, case-sensitively. The loop does not break, so
            // the last match wins.
            foreach (TargetObjectDef child in scene.Objects)
            {
                if (child.Name == this.Name)
                {
                    meshObject = child;
                }
            }

            // Recursively find the skeleton object
            foreach (TargetObjectDef child in scene.Objects)
            {
                // Depth-first search in object order. The first SKEL_ROOT found is used and the
                // rest are ignored.
                TargetObjectDef skeleton = this.FindSkeleton(child);
                if (skeleton != null)
                {
                    skeletonObject = skeleton;
                    break;
                }
            }

            // Deal with poly counts and shaders
            List<IShader> shaders = new List<IShader>();
            // If no object matched the name, ParseMesh returns at once and the character ends up
            // with no shaders and zero polygon counts.
            ParseMesh(scene, meshObject, ref shaders);
            shaders.Sort();
            Shaders = shaders.ToArray();

            // Reset all the children to the textures
            this.AssetChildren.Clear();
            // Clearing first stops repeated parses from duplicating children.
            this.AssetChildren.AddRange(this.Textures);

            // Deal with collision count and bone count
            ParseSkeleton(skeletonObject);
        }

        private TargetObjectDef FindSkeleton(TargetObjectDef root)
        {
            if (root.Name == SkeletonName)
            {
                return root;
            }

            foreach (TargetObjectDef child in root.Children)
            {
                TargetObjectDef skeleton = FindSkeleton(child);
                if (skeleton != null)
                {
                    return skeleton;
                }
            }

            return null;
        }

        /// <summary>
        /// Counts one per bone in the skeleton subtree. For collision nodes it adds their polygon
        /// count, so CollisionCount is a polygon total, not a number of nodes.
        /// </summary>
        private void ParseSkeleton(TargetObjectDef root)
        {
            if (root == null)
            {
                return;
            }

            if (root.IsBone())
            {
                BoneCount += 1;
            }

            if (root.IsCollision())
            {
                CollisionCount += root.PolyCount;
            }

            foreach (LORVIVIO.SceneXml.TargetObjectDef child in root.Children)
            {
                ParseSkeleton(child);
            }
        }

        private void ParseMesh(Scene scene, TargetObjectDef root, ref List<IShader> shaders)
        {
            if (root == null)
            {
                return;
            }

            // Returning here prunes the whole subtree, so children of a non-exported node are not
            // counted either.
            if (root.DontExport())
            {
                return;
            }

            // Cloth polygons go into ClothPolyCount only and are not added to PolyCount.
            if (root.IsCloth())
            {
                ClothCount += 1;
                ClothPolyCount += root.PolyCount;
            }
            else if (root.IsObject())
            {
                PolyCount += root.PolyCount;
            }

            MaterialDef material = null;
            // Nodes whose material id is not in the scene's lookup add no shaders, but their
            // children are still visited.
            if (scene.MaterialLookup.TryGetValue(root.Material, out material))
            {
                this.GetTexturesFromMaterial(material, ref shaders);
            }

            foreach (LORVIVIO.SceneXml.TargetObjectDef child in root.Children)
            {
                ParseMesh(scene, child, ref shaders);
            }
        }
        #endregion // Scene XMl Parsing Functions
    } // LocalCharacter
} // LORVIVIO.Model.Character
