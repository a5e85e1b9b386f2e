namespace LORVIVIO.Model.Vehicle
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using LORVIVIO.Base.Collections;
    using LORVIVIO.Configuration;
    using LORVIVIO.Base.ConfigParser;
    using LORVIVIO.Base.Extensions;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Base.Math;
    using LORVIVIO.Model.Common;
    using LORVIVIO.Model.Asset;
    using LORVIVIO.Model.Asset.Util;
    using LORVIVIO.ManagedRage;
    using LORVIVIO.Platform;
    using LORVIVIO.SceneXml;
    using Material = LORVIVIO.SceneXml.Material;
    using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
    using LORVIVIO.Statistics.Client.ServiceClients;
    using LORVIVIO.Statistics.Client;
    using LORVIVIO.Statistics.Common.Dto.GameAssets;
    using System.Text.RegularExpressions;
    using LORVIVIO.Base.Attributes;

    /// <summary>
    /// Provides access to a vehicle that is not part of a build.
    /// </summary>
    public class LocalVehicle : Vehicle
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="LocalVehicle"/> class.
        /// </summary>
        public LocalVehicle(string modelName, string friendlyName, string gameName, VehicleCategory category, IVehicleCollection parentCollection)
            : base(modelName, friendlyName, gameName, category, parentCollection)
        {
        }
        #endregion // Constructor(s)

        #region Base Class Overrides
        /// <summary>
        /// Loads statistics for the properties specified.
        /// </summary>
        /// <param name="statsToLoad">
        /// The statistics to load.
        /// </param>
        protected override void LoadStatsInternal(IEnumerable<StreamableStat> statsToLoad)
        {
            // The cast is unchecked: a vehicle whose parent is not a LocalVehicleCollection gets
            // null here and fails on the first member access below.
            LocalVehicleCollection parentCollection = this.ParentCollection as LocalVehicleCollection;
            // Platform stats are split off because they come from pack files, not the scene file.
            // Any other missing stat triggers a full reparse, which resets and recounts every
            // scene-derived stat at once.
            if (!this.AreStatsLoaded(statsToLoad.Where(item => item != StreamableVehicleStat.PlatformStats)))
            {
                this.LoadStatsFromExportData(parentCollection.ExportDataPath);
            }

            // Platform stats are loaded only on request and only once. Pack files are opened just
            // for this vehicle and closed right after.
            if (statsToLoad.Contains(StreamableVehicleStat.PlatformStats) && !this.IsStatLoaded(StreamableVehicleStat.PlatformStats))
            {
                // Only the first "vehiclesdirectory" content node is used. With none, the
                // directory stays null and that value is what OpenPackFiles receives.
                List<ContentNode> nodes = parentCollection.GameView.Content.Root.FindAll("vehiclesdirectory");
                string platformPackFileDirectory = null;
                if (nodes.Count > 0)
                {
                    platformPackFileDirectory = LocalLoadUtil.GeneratePathForNode(nodes[0]);
                }

                IDictionary<LORVIVIO.Platform.Platform, Packfile> packFiles = LocalLoadUtil.OpenPackFiles(platformPackFileDirectory, parentCollection.GameView, parentCollection.Config);
                this.LoadPlatformStatsFromExportData(packFiles);
                // If loading throws, this close is skipped and the pack files stay open.
                LocalLoadUtil.ClosePackFiles(packFiles);
            }
        }
        #endregion // Base Class Overrides

        #region Private Methods
        /// <summary>
        /// Extracts the various pieces of data from a metadata packfile.
        /// </summary>
        /// <param name="itemElem">
        /// The root element that represents the vehicle in the metadata packfile.
        /// </param>
        /// <returns>
        /// A struct that holds the game name, model name and vehicle type.
        /// </returns>
        internal static VehicleMetadataInfo ExtractDataFromMetadataElement(XElement itemElem)
        {
            VehicleMetadataInfo metadataInfo = new VehicleMetadataInfo();
            
            // Attempt to retrieve the vehicle game name from the metadata packfile
            XElement guidNode = itemElem.Element("gameName");
            if (guidNode != null)
            {
                metadataInfo.GameName = guidNode.Value;
            }

            // Attempt to retrieve the vehicle model name from the metadata packfile
            XElement modelNameNode = itemElem.Element("modelName");
            if (modelNameNode != null)
            {
                metadataInfo.ModelName = modelNameNode.Value;
            }
            
            // Attempt to retrieve the vehicle type from the metadata packfile
            XElement typeNode = itemElem.Element("type");
            if (typeNode != null)
            {
                metadataInfo.VehicleType = typeNode.Value;
            }

            return metadataInfo;
        }

        /// <summary>
        /// Loads the stats from the definition data folder names.
        /// </summary>
        /// <param name="exportDataPath">
        /// The path to the export data folder.
        /// </param>
        internal void LoadStatsFromExportData(string exportDataPath)
        {
            // Combine the parameters into one director
            string fullFilename = Path.Combine(exportDataPath, this.Name + ".xml");
            this.Parse(fullFilename);
        }

        /// <summary>
        /// Loads the platform specific stats for this vehicles that have already been loaded.
        /// </summary>
        /// <param name="packFiles">
        /// The set of opened pack files containing the metadata for the vehicle.
        /// </param>
        internal void LoadPlatformStatsFromExportData(IDictionary<LORVIVIO.Platform.Platform, Packfile> packFiles)
        {
            // The dictionary is replaced, not merged, so a reload drops platforms that no longer
            // have entries.
            this.PlatformStats = new Dictionary<Platform, IVehiclePlatformStat>();
            foreach (KeyValuePair<Platform, Packfile> kvp in packFiles)
            {
                // Each platform gets its own totals, summed over the fragment, texture dictionary
                // and collision extensions, for both the base name and the "_hi" variant.
                uint solvitraPhysicalSize = 0;
                uint solvitraVirtualSize = 0;
                uint solvitraPhysicalSizeHigh = 0;
                uint solvitraVirtualSizeHigh = 0;
                foreach (string extension in this.GetExtensionsForPlatform(kvp.Key))
                {
                    PackEntry entry = kvp.Value.FindEntry(this.Name + "." + extension);
                    if (entry != null)
                    {
                        // The sizes are narrowed to uint and summed unchecked. A total above
                        // uint.MaxValue wraps around instead of failing.
                        solvitraPhysicalSize += (uint)entry.PhysicalSize;
                        solvitraVirtualSize += (uint)entry.VirtualSize;
                    }

                    entry = kvp.Value.FindEntry(this.Name + "_hi." + extension);
                    if (entry != null)
                    {
                        solvitraPhysicalSizeHigh += (uint)entry.PhysicalSize;
                        solvitraVirtualSizeHigh += (uint)entry.VirtualSize;
                    }
                }

                // A platform is recorded only when both base sizes are nonzero. A vehicle that has
                // only "_hi" entries gets no stat for that platform.
                if (solvitraPhysicalSize != 0 && solvitraVirtualSize != 0)
                {
                    IVehiclePlatformStat stat = new VehiclePlatformStat(
                        kvp.Key, solvitraPhysicalSize, solvitraVirtualSize, solvitraPhysicalSizeHigh, solvitraVirtualSizeHigh);

                    this.PlatformStats.Add(kvp.Key, stat);
                }
            }
        }

        /// <summary>
        /// Returns the platform extensions for the specified platform.
        /// </summary>
        /// <param name="platform">
        /// The platform to return the extensions for.
        /// </param>
        /// <returns>
        /// The list of file extensions associated with the specified platform.
        /// </returns>
        private string[] GetExtensionsForPlatform(Platform platform)
        {
            List<string> fileExtensions = new List<string>();
            string[] extensions = new string[] { "ft", "td", "cd" };
            foreach (string extension in extensions)
            {
                // Each extension is prefixed with the platform's ragebuilder character. For
                // example, "ft" becomes that character followed by "ft".
                fileExtensions.Add(PlatformUtils.PlatformRagebuilderCharacter(platform) + extension);
            }
            
            return fileExtensions.ToArray();
        }

        /// <summary>
        /// Parses the vehicle scene.xml file to populate this LocalVehicle object.
        /// </summary>
        /// <param name="filename">
        /// Filename for scene.xml.
        /// </param>
        /// <returns>
        /// True if the file exists and was parsed; otherwise, false.
        /// </returns>
        private bool Parse(String filename)
        {
            // Check to see that the file exists in the filesystem
            if (!File.Exists(filename))
            {
                // A missing scene file leaves every stat exactly as it was, rather than reset to
                // zero. The bool result is ignored by LoadStatsFromExportData.
                return false;
            }

            ParseInternal(filename);
            return true;
        }

        /// <summary>
        /// Builds up all the stats from the specified scene.xml file.
        /// </summary>
        /// <param name="sceneXmlFilename">
        /// Filename for scene.xml.
        /// </param>
        private void ParseInternal(string sceneXmlFilename)
        {
            // All counters are reset before parsing because ParseSkeleton only ever adds to them.
            // Without the reset, a second parse would double every count.
            this.Shaders = new IShader[0];
            this.PolyCount = 0;
            this.CollisionCount = 0;
            this.BoneCount = 0;
            this.HasLod1 = false;
            this.HasLod2 = false;
            this.HasLod3 = false;
            this.WheelCount = 0;
            this.SeatCount = 0;
            this.DoorCount = 0;
            this.LightCount = 0;
            this.ExtraCount = 0;
            this.RudderCount = 0;
            this.RotorCount = 0;
            this.PropellerCount = 0;
            this.ElevatorCount = 0;
            this.HandlebarCount = 0;

            // The scene is loaded with no content node map and every load option.
            Scene scene = new Scene(sceneXmlFilename, (ContentNodeMap)null, LORVIVIO.SceneXml.LoadOptions.All, false);
            TargetObjectDef vehicleMesh = this.ParseObjects(scene);
            this.ParseMaterials(scene, vehicleMesh);
        }

        /// <summary>
        /// Loop over all the materials in the scenefile and populate the given list with any
        /// textures found within these materials.
        /// </summary>
        /// <param name="scene">
        /// The scene containing the material lookup.
        /// </param>
        /// <param name="vehicleMesh">
        /// The vehicle mesh whose material is used.
        /// </param>
        private void ParseMaterials(Scene scene, TargetObjectDef vehicleMesh)
        {
            List<IShader> shaders = new List<IShader>();
            if (vehicleMesh != null)
            {
                // Find the material associated with the vehicle mesh and get all the textures associated with it.
                Material.MaterialDef matDef = null;
                if (scene.MaterialLookup.TryGetValue(vehicleMesh.Material, out matDef))
                {
                    this.GetTexturesFromMaterial(matDef, ref shaders);
                }
            }
            // Sorting relies on the shader's own comparison, so the order is stable across loads
            // for display.
            shaders.Sort();
            
            // Iterate over the array of shaders and set the assets for this model object
            this.Shaders = shaders.ToArray();
            // The asset children are rebuilt from Textures, which is derived from the shaders just
            // assigned. It must therefore follow the Shaders assignment.
            this.AssetChildren.Clear();
            this.AssetChildren.AddRange(Textures);
        }

        /// <summary>
        /// Loops over the textures of the specified material and its sub materials and adds
        /// a shader for each material preset to the given list.
        /// </summary>
        /// <param name="material">
        /// The material to read the textures from.
        /// </param>
        /// <param name="shaders">
        /// The list the shaders are added to.
        /// </param>
        private void GetTexturesFromMaterial(Material.MaterialDef material, ref List<IShader> shaders)
        {
            // Make sure it has streams
            if (material.TextureCount > 0)
            {
                Shader shader = null;
                // A material with textures but no preset adds no shader, though its sub materials
                // are still visited.
                if (!String.IsNullOrEmpty(material.Preset))
                {
                    shader = new Shader(material.Preset);
                    Texture texture;
                    foreach (Material.TextureDef texDef in material.Textures)
                    {
                        texture = new Texture(texDef.FilePath);
                        shader.Textures.Add(texture);
                    }

                    // Duplicate presets are skipped using the shader's equality. How many
                    // duplicates collapse depends on whether that equality also compares the
                    // textures.
                    if (!shaders.Contains(shader))
                    {
                        shaders.Add(shader);
                    }
                }
            }

            // Check to see whether it has any submaterials, if so call this method for those.
            if (material.HasSubMaterials)
            {
                foreach (Material.MaterialDef subMatDef in material.SubMaterials)
                {
                    // The recursion has no depth guard. A material graph that refers back to
                    // itself would overflow the stack.
                    GetTexturesFromMaterial(subMatDef, ref shaders);
                }
            }
        }

        /// <summary>
        /// Finds the vehicle mesh and its skeleton, determines which LODs exist and parses
        /// the skeleton.
        /// </summary>
        /// <param name="scene">
        /// The scene to parse.
        /// </param>
        /// <returns>
        /// The vehicle mesh, or null if none was found.
        /// </returns>
        private TargetObjectDef ParseObjects(Scene scene)
        {
            TargetObjectDef skeletonRoot = null;
            TargetObjectDef lod1Mesh = null;
            TargetObjectDef lod2Mesh = null;
            TargetObjectDef lod3Mesh = null;
            TargetObjectDef foundMesh = null;

            string baseName = string.Empty;
            foreach (TargetObjectDef def in scene.Objects)
            {
                // Only the first mesh that has a skeleton root is taken as the vehicle body. Its
                // poly count becomes PolyCount, and the skeleton's name without "_skel" becomes
                // the prefix used for LOD lookup.
                if (def.IsObject() && skeletonRoot == null && def.SkeletonRoot != null)
                {
                    skeletonRoot = def.SkeletonRoot;
                    baseName = skeletonRoot.Name.Replace("_skel", "");
                    this.PolyCount = def.PolyCount;
                    foundMesh = def;
                }
            }

            // Without a skeleton, no LODs are searched, all LOD flags end false, and ParseSkeleton
            // returns at once.
            if (skeletonRoot != null)
            {
                foreach (TargetObjectDef def in scene.Objects)
                {
                    if (def.DontExport())
                    {
                        continue;
                    }

                    // This is a prefix match, so any object named like "<base>_l1..." counts as
                    // LOD1. The else-if chain means a name can match only one level.
                    if (def.Name.StartsWith(baseName + "_l1"))
                    {
                        // Check for the case where we are already a LOD object.
                        if (def.IsObject())
                        {
                            lod1Mesh = def;
                        }
                        else
                        {
                            // Assign the first mesh child to the LOD mesh field.
                            foreach (TargetObjectDef child in def.Children)
                            {
                                if (child.IsObject())
                                {
                                    lod1Mesh = child;
                                    break;
                                }
                            }
                        }
                    }
                    else if (def.Name.StartsWith(baseName + "_l2"))
                    {
                        // Check for the case where we are already a LOD object.
                        if (def.IsObject())
                        {
                            lod2Mesh = def;
                        }
                        else
                        {
                            // Assign the first mesh child to the LOD mesh field.
                            foreach (TargetObjectDef child in def.Children)
                            {
                                if (child.IsObject())
                                {
                                    lod2Mesh = child;
                                    break;
                                }
                            }
                        }
                    }
                    else if (def.Name.StartsWith(baseName + "_l3"))
                    {
                        // Check for the case where we are already a LOD object.
                        if (def.IsObject())
                        {
                            lod3Mesh = def;
                        }
                        else
                        {
                            // Assign the first mesh child to the LOD mesh field.
                            foreach (TargetObjectDef child in def.Children)
                            {
                                if (child.IsObject())
                                {
                                    lod3Mesh = child;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            this.HasLod1 = !(lod1Mesh == null);
            this.HasLod2 = !(lod2Mesh == null);
            this.HasLod3 = !(lod3Mesh == null);

            // The skeleton is walked after the LOD pass. It only adds to counters that
            // ParseInternal has already zeroed.
            this.ParseSkeleton(skeletonRoot);
            return foundMesh;
        }

        private void ParseSkeleton(TargetObjectDef root)
        {
            if (root == null)
            {
                return;
            }

            // Only dummy nodes count as bones, including the root if it is a dummy. Mesh nodes
            // under the skeleton are walked but not counted.
            if (root.IsDummy())
            {
                this.BoneCount += 1;
            }

            foreach (TargetObjectDef child in root.Children)
            {
                switch (this.GetDummyType(child))
                {
                    case ObjectDefType.Collision:
                        // Collision adds the child's polygon count rather than 1, so
                        // CollisionCount is a polygon total.
                        this.CollisionCount += child.PolyCount;
                        break;
                    case ObjectDefType.Door:
                        this.DoorCount += 1;
                        break;
                    case ObjectDefType.Light:
                        this.LightCount += 1;
                        break;
                    case ObjectDefType.ExtraPoint:
                        this.ExtraCount += 1;
                        break;
                    case ObjectDefType.Seat:
                        this.SeatCount += 1;
                        break;
                    case ObjectDefType.Wheel:
                        this.WheelCount += 1;
                        break;
                    case ObjectDefType.Rudder:
                        this.RudderCount += 1;
                        break;
                    case ObjectDefType.Rotor:
                        this.RotorCount += 1;
                        break;
                    case ObjectDefType.Propeller:
                        this.PropellerCount += 1;
                        break;
                    case ObjectDefType.Elevator:
                        this.ElevatorCount += 1;
                        break;
                    case ObjectDefType.Handlebars:
                        this.HandlebarCount += 1;
                        break;
                    default:
                        // Do nothing for every other type (chassis, trailer etc.).
                        break;
                }

                // The recursion goes into every child regardless of its type, so parts nested
                // under other parts are still counted.
                this.ParseSkeleton(child);
            }
        }

        private ObjectDefType GetDummyType(TargetObjectDef obj)
        {
            if (obj.IsDummy())
            {
                // Types are tried in enum declaration order and the first regex match wins.
                // Reordering the enum can change how a name is classified.
                foreach (ObjectDefType type in Enum.GetValues(typeof(ObjectDefType)))
                {
                    Regex regex = type.GetRegexValue();
                    // Collision and Unknown have no regex attribute, so the null check skips them
                    // during name matching.
                    if (regex != null && regex.IsMatch(obj.Name))
                    {
                        return type;
                    }
                }
            }
            else if (obj.IsCollision())
            {
                return ObjectDefType.Collision;
            }

            return ObjectDefType.Unknown;
        }
        #endregion // Private Methods

        #region Nested Types
        /// <summary>
        /// The different types of objects that are found in a vehicles scene file.
        /// </summary>
        private enum ObjectDefType
        {
            /// <summary>
            /// Matches all dummy type objects that relate to a vehicles chassis.
            /// </summary>
            [RegexAttribute(@"\Achassis\z")]
            Chassis,

            /// <summary>
            /// Matches all dummy type objects that relate to vehicle doors.
            /// </summary>
            [RegexAttribute(@"\Adoor_(p|d)side_.+\z")]
            Door,

            /// <summary>
            /// Matches all dummy type objects that relate to vehicle seats.
            /// </summary>
            [RegexAttribute(@"\Aseat_(p|d)side_.+\z")]
            Seat,

            /// <summary>
            /// Matches all dummy type objects that relate to vehicle wheels.
            /// </summary>
            [RegexAttribute(@"\Awheel_.+\z")]
            Wheel,

            /// <summary>
            /// Matches all dummy type objects that relate to vehicle lights.
            /// </summary>
            [RegexAttribute(@"\A.+light_.+\z")]
            Light,

            /// <summary>
            /// Matches all dummy type objects that relate to vehicle extra points.
            /// </summary>
            [RegexAttribute(@"\Aextra_.+\z")]
            ExtraPoint,

            /// <summary>
            /// Matches all dummy type objects that relate to motorbike handlebars.
            /// </summary>
            [RegexAttribute(@"\Ahandlebars\z")]
            Handlebars,

            /// <summary>
            /// Matches all dummy type objects that relate to trailer attach points.
            /// </summary>
            [RegexAttribute(@"\Aattach_male\z")]
            TrailerPart,

            /// <summary>
            /// Matches all dummy type objects that relate to vehicle rudders.
            /// </summary>
            [RegexAttribute(@"\Arudder2?\z")]
            Rudder,

            /// <summary>
            /// Matches all dummy type objects that relate to rotating helicopter parts.
            /// </summary>
            [RegexAttribute(@"\Arotor_(rear|main)(_slow|_fast)\z")]
            Rotor,

            /// <summary>
            /// Matches all dummy type objects that relate to vehicle propeller parts for planes etc.
            /// </summary>
            [RegexAttribute(@"\A(((static_|moving)prop)|(prop(_1_slow|_1_fast|_2_slow|_2_fast)))\z")]
            Propeller,

            /// <summary>
            /// Matches all dummy type objects that relate to vehicle elevators on planes etc.
            /// </summary>
            [RegexAttribute(@"\Aelevator_(l|r)\z")]
            Elevator,

            /// <summary>
            /// Matches all mesh type objects that relate to vehicle collision.
            /// </summary>
            Collision,

            /// <summary>
            /// Used to indicate for an unknown object type.
            /// </summary>
            Unknown
        }
        #endregion // Nested Types
    }

    /// <summary>
    /// Represents a collection of vehicles.
    /// </summary>
    public abstract class VehicleCollectionBase : AssetBase, IVehicleCollection
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="VehicleCollectionBase"/> class.
        /// </summary>
        public VehicleCollectionBase()
            : base("Vehicles")
        {
            this.Vehicles = new ObservableCollection<IVehicle>();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Loads statistics for the properties specified.
        /// </summary>
        /// <param name="statsToLoad">
        /// The statistics to load.
        /// </param>
        public abstract void LoadStats(IEnumerable<StreamableStat> statsToLoad);

        /// <summary>
        /// Loads all the statistics that are currently attached to the
        /// object.
        /// </summary>
        public void LoadAllStats()
        {
            // Every stat declared on Vehicle's properties is requested, including PlatformStats.
            this.LoadStats(
                StreamableStatUtils.GetValuesAssignedToProperties(typeof(Vehicle)));
        }

        /// <summary>
        /// Returns a enumerator that can be used to iterate through all the items in the collection.
        /// </summary>
        /// <returns>
        /// Uses the backing collection member to retreive this enumerator.
        /// </returns>
        IEnumerator<IVehicle> IEnumerable<IVehicle>.GetEnumerator()
        {
            // The enumeration is lazy over the live collection. Changing Vehicles while iterating
            // throws from the underlying enumerator.
            foreach (IVehicle item in Vehicles)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Returns a enumerator that can be used to iterate through all the items in the collection.
        /// </summary>
        /// <returns>
        /// Uses the backing collection member to retreive this enumerator.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (IVehicle item in Vehicles)
            {
                yield return item;
            }
        }
        #endregion // Methods

        #region IModelCollection<IVehicles> Interface
        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        /// <returns>
        /// Always false to indicate the collection can be modified.
        /// </returns>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Counts the number of known items within the collection.
        /// </summary>
        /// <returns>
        /// The count of items by querying the backing collection member.
        /// </returns>
        public int Count
        {
            get { return this.Vehicles.Count; }
        }

        /// <summary>
        /// Adds a item to the collection.
        /// </summary>
        /// <param name="item">
        /// The item to add to the collection.
        /// </param>
        public void Add(IVehicle item)
        {
            this.Vehicles.Add(item);
        }

        /// <summary>
        /// Clears the collection of all items.
        /// </summary>
        public void Clear()
        {
            this.Vehicles.Clear();
        }

        /// <summary>
        /// Determines whether the specified item is contained within the
        /// collection.
        /// </summary>
        /// <param name="item">
        /// The item to check for.
        /// </param>
        /// <returns>
        /// Uses the backing collection member to determine this.
        /// </returns>
        public bool Contains(IVehicle item)
        {
            return this.Vehicles.Contains(item);
        }

        /// <summary>
        /// Copies the whole collection to the specified array starting at a given index.
        /// </summary>
        /// <param name="output">
        /// The array to copy the data to.
        /// </param>
        /// <param name="index">
        /// The index to start copying data into the array from.
        /// </param>
        /// <returns>
        /// Uses the backing collection member to perform the copy.
        /// </returns>
        public void CopyTo(IVehicle[] output, int index)
        {
            this.Vehicles.CopyTo(output, index);
        }

        /// <summary>
        /// Removes a specific item from the collection.
        /// </summary>
        /// <param name="item">
        /// The item to remove.
        /// </param>
        /// <returns>
        /// Uses the backing collection member for this.
        /// </returns>
        public bool Remove(IVehicle item)
        {
            return this.Vehicles.Remove(item);
        }

        /// <summary>
        /// Clears up any resources that were allocated by this collection.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion // IModelCollection<IVehicles> Interface

        #region Properties
        /// <summary>
        /// Gets the backing collection.
        /// </summary>
        public ObservableCollection<IVehicle> Vehicles { get; protected set; }
        #endregion // Properties
    }

    /// <summary>
    /// Represents a collection of vehicles with the vehicle definition data stored on the local disk.
    /// </summary>
    public class LocalVehicleCollection : VehicleCollectionBase
    {
        #region Fields
        /// <summary>
        /// Private field for the <see cref="GameView"/> property.
        /// </summary>
        private ConfigGameView m_gv;

        /// <summary>
        /// Private field for the <see cref="Config"/> property.
        /// </summary>
        private IConfig m_config;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets the config game view object that this collection will use for
        /// loading vehicle and statistics data from and to.
        /// </summary>
        public ConfigGameView GameView
        {
            get
            {
                // The game view is created on first access and kept. Dispose releases it only if
                // it was ever created.
                if (this.m_gv == null)
                {
                    this.m_gv = new ConfigGameView();
                }

                return this.m_gv;
            }
        }

        /// <summary>
        /// Gets the config object that this collection will use for loading
        /// vehicle and statistics data from and to.
        /// </summary>
        public IConfig Config
        {
            get
            {
                if (this.m_config == null)
                {
                    this.m_config = ConfigFactory.CreateConfig();
                }

                return this.m_config;
            }
        }

        /// <summary>
        /// Gets the path to the vehicle export data. This path is used to retrieve
        /// additional stat details about vehicles.
        /// </summary>
        public string ExportDataPath { get; protected set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalVehicleCollection"/> class.
        /// </summary>
        /// <param name="exportDataPath">
        /// The path to the vehicle export data that this collection will use for loading
        /// additional statistic details for vehicle.
        /// </param>
        public LocalVehicleCollection(string exportDataPath)
        {
            this.ExportDataPath = exportDataPath;
        }
        #endregion // Constructor

        #region Collection Method Overrides
        /// <summary>
        /// Loads statistics for the properties specified.
        /// </summary>
        /// <param name="statsToLoad">
        /// The statistics to load.
        /// </param>
        public override void LoadStats(IEnumerable<StreamableStat> statsToLoad)
        {
            // Per-vehicle loads exclude platform stats so that each vehicle does not open the pack
            // files itself. They are opened once below for the whole collection.
            IEnumerable<StreamableStat> loadableStats = statsToLoad.Where(item => item != StreamableVehicleStat.PlatformStats);
            foreach (IVehicle vehicle in this.Vehicles)
            {
                // Each vehicle is asked only for the loadable stats. A vehicle with any stat
                // missing reparses its whole scene file.
                if (!vehicle.AreStatsLoaded(loadableStats))
                {
                    vehicle.LoadStats(loadableStats);
                }
            }

            // If any vehicle lacks platform stats, all vehicles are reloaded from the pack files,
            // replacing stats that were already loaded.
            if (statsToLoad.Contains(StreamableVehicleStat.PlatformStats) && !this.ArePlatformStatsLoaded())
            {
                List<ContentNode> nodes = this.GameView.Content.Root.FindAll("vehiclesdirectory");
                string platformPackFileDirectory = null;
                if (nodes.Count > 0)
                {
                    platformPackFileDirectory = LocalLoadUtil.GeneratePathForNode(nodes[0]);
                }

                // One set of pack files is shared by all vehicles. Every vehicle must be a
                // LocalVehicle, or the cast yields null and the call throws.
                IDictionary<LORVIVIO.Platform.Platform, Packfile> packFiles = LocalLoadUtil.OpenPackFiles(platformPackFileDirectory, this.GameView, this.Config);
                foreach (IVehicle vehicle in this.Vehicles)
                {
                    (vehicle as LocalVehicle).LoadPlatformStatsFromExportData(packFiles);
                }

                // The pack files are not closed if any vehicle's load throws.
                LocalLoadUtil.ClosePackFiles(packFiles);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Asserts whether the platform stats for this collection have already been loaded.
        /// </summary>
        /// <returns>
        /// True if the platform stats for all the vehicles in this collection are loaded; 
        /// otherwise, false.
        /// </returns>
        private bool ArePlatformStatsLoaded()
        {
            // An empty collection counts as loaded, so no pack files are opened.
            bool loaded = true;
            foreach (IVehicle vehicle in this.Vehicles)
            {
                if (!vehicle.IsStatLoaded(StreamableVehicleStat.PlatformStats))
                {
                    loaded = false;
                    break;
                }
            }

            return loaded;
        }
        #endregion // Private Methods

        #region IDisposable Interface
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            // Clear up all the managed disposable resources
            base.Dispose();
            if (this.m_gv != null)
            {
                this.m_gv.Dispose();
            }
        }
        #endregion
    }

    /// <summary>
    /// Represents a collection of vehicle where all the data is loaded from the database.
    /// </summary>
    public class SingleBuildVehicleCollection : VehicleCollectionBase
    {
        #region Properties
        /// <summary>
        /// Gets the identifier that should be used when requesting a specific build to query the database with.
        /// If the build identifier is Incorrect vehicle data for a specific build will not be retrieved from the database.
        /// </summary>
        public string BuildIdentifier { get; protected set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleBuildVehicleCollection"/> class.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The build identifier that will be used when requesting a specific build to query the database
        /// with.
        /// </param>
        public SingleBuildVehicleCollection(string buildIdentifier)
        {
            this.BuildIdentifier = buildIdentifier;
        }
        #endregion // Constructor

        #region Collection Method Overrides
        /// <summary>
        /// Loads statistics for the properties specified.
        /// </summary>
        /// <param name="statsToLoad">
        /// The statistics to load.
        /// </param>
        public override void LoadStats(IEnumerable<StreamableStat> statsToLoad)
        {
            try
            {
                using (BuildClient client = new BuildClient())
                {
                    foreach (IVehicle vehicle in Vehicles)
                    {
                        if (!vehicle.AreStatsLoaded(statsToLoad))
                        {
                            // One service request is made per vehicle that still lacks stats. The
                            // vehicle's hash, as a string, is the key used with the build
                            // identifier.
                            VehicleStatBundleDto bundle = client.GetVehicleStat(this.BuildIdentifier, vehicle.Hash.ToString());
                            (vehicle as DbVehicle).LoadStatsFromDatabase(bundle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                 // Any failure, including a failed cast, ends loading for all remaining vehicles.
                 // It is logged, not rethrown, so stats loaded before the failure stay in place.
                 Log.Log__Exception(ex, "Unhandled exception while retrieving stats from the database.");
            }
        }
        #endregion // Collection Method Overrides
    }
}
