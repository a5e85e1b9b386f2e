/*
 * Gathers one map section's collision bounds from exported scene zips and from prop instances to
 * bake. It sorts them into standard, high-detail, material, per-IMAP-group or
 * per-physics-dictionary dynamic sets and writes them as .bnd files. LoadSceneBounds and
 * LoadRefBounds fill these shared sets. ProcessAndSerialise then splits the static sets into
 * primitive blocks, turns them into composites (in parallel through ParallelCompositeGenerator
 * when configured) and saves them. GetManifestData reads IMAP file names recorded by
 * ProcessAndSerialise, so it must run after it. PackDrawableBounds separately adds matching .bnd
 * files into drawable zip archives and then deletes the loose bounds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using Directory = System.IO.Directory;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.BoundsProcessor.Manifest;
using LORVIVIO.Pipeline.BoundsProcessor.OrphanedData;
using LORVIVIO.Pipeline.BoundsProcessor.SceneXml;
using LORVIVIO.Pipeline.Content;
using System.Threading.Tasks;
using Ionic.Zip;
using LORVIVIO.Base.Profiling;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    /// <summary>
    /// Bounds processor that compiles all of the bounds for a single game map section.
    /// </summary>
    internal class MapSectionBoundsProcessor
    {
        /// <summary>
        /// Bytes per primitive, used only for the size estimate logged after the composites are
        /// built.
        /// </summary>
        private static readonly int expectedFinalPrimitiveSize_ = 16;
        /// <summary>
        /// Bytes per vertex, used for the same logged estimate.
        /// </summary>
        private static readonly int expectedFinalVertexSize_ = 6;

        #region Member Data

        private String mapSectionName_;
        private IProject project_;
        /// <summary>
        /// Static map bounds for every patched collision type except Weapons and MaterialOnly;
        /// filled by AddBVH.
        /// </summary>
        private IndexedBounds standardBounds_;
        /// <summary>
        /// Static bounds whose patched collision type is Weapons; these are written with the "hi@"
        /// file prefix.
        /// </summary>
        private IndexedBounds highDetailBounds_;
        /// <summary>
        /// Static bounds whose patched collision type is MaterialOnly; these are written with the
        /// "ma@" file prefix.
        /// </summary>
        private IndexedBounds materialBounds_;
        /// <summary>
        /// Sorted set of every IMAP group name seen, so groups are processed and their files named
        /// in a stable order.
        /// </summary>
        private SortedSet<String> imapGroups_;
        /// <summary>
        /// Per-IMAP-group bounds for every collision type other than Weapons, keyed by group name.
        /// </summary>
        private Dictionary<String, IndexedBounds> imapStandardBoundsMap_;
        /// <summary>
        /// Per-IMAP-group bounds for Weapons collision, keyed by group name.
        /// </summary>
        private Dictionary<String, IndexedBounds> imapHighDetailBoundsMap_;
        /// <summary>
        /// Filled by ProcessAndSerialise: for each IMAP group, its .bnd file names without
        /// directory or extension, in block order; read by GetManifestData.
        /// </summary>
        private Dictionary<String, String[]> imapBoundsFilenameMap_;
        /// <summary>
        /// Bounds of objects whose parent is dynamic, keyed by collision group name or else by the
        /// map section name; each key becomes an output subdirectory.
        /// </summary>
        private Dictionary<String, IndexedBoundsDictionary> dynamicBoundsMap_;

        #endregion // Member Data

        #region Constructors

        /// <summary>
        /// Constructs a new instance of <see cref="MapSectionBoundsProcessor"/>.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="mapSectionName"></param>
        internal MapSectionBoundsProcessor(IProject project, String mapSectionName)
        {
            this.mapSectionName_ = mapSectionName;
            this.project_ = project;
            // All three static sets serialise as BVH, whereas dynamic bounds are added as discrete
            // primitives.
            this.standardBounds_ = new IndexedBounds(IndexedBounds.SerialisationOptions.AsBVH);
            this.highDetailBounds_ = new IndexedBounds(IndexedBounds.SerialisationOptions.AsBVH);
            this.materialBounds_ = new IndexedBounds(IndexedBounds.SerialisationOptions.AsBVH);
            this.imapGroups_ = new SortedSet<String>();
            this.imapStandardBoundsMap_ = new Dictionary<String, IndexedBounds>();
            this.imapHighDetailBoundsMap_ = new Dictionary<String, IndexedBounds>();
            this.imapBoundsFilenameMap_ = new Dictionary<String, String[]>();
            this.dynamicBoundsMap_ = new Dictionary<String, IndexedBoundsDictionary>();
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Loads and indexes scene bounds which includes any box bounds.
        /// </summary>
        /// <param name="collisionObjects"></param>
        /// <param name="boundsZipPathnames"></param>
        /// <param name="sceneFilenames"></param>
        internal void LoadSceneBounds(IEnumerable<CollisionObject> collisionObjects, string[] boundsZipPathnames, string[] sceneFilenames)
        {
            // Process all of the zip paths
            for (int i = 0; i < boundsZipPathnames.Length; i++)
            {
                // sceneFilenames is indexed in step with boundsZipPathnames, so it must be at
                // least as long; entry i names the scene that zip i came from.
                string boundsZipPathname = boundsZipPathnames[i];
                string sceneFilename = sceneFilenames[i];

                // A null or empty zip path is skipped with a message rather than stopping the
                // whole load.
                if (string.IsNullOrEmpty(boundsZipPathname))
                {
                    Log.Log__Message("There were no bounds files to load");
                    continue;
                }

                // Load and index all raw bounds data.
                Dictionary<String, BoundObject> rawBoundsMap = BoundsLoader.LoadAndIndexRawBoundsData(boundsZipPathname);

                // Now we process each bounds node in order!
                foreach (var boundsPair in rawBoundsMap)
                {
                    // Linear search for each bounds node. The collision object must match both the
                    // node name and this zip's scene file, compared case-insensitively, so
                    // same-named nodes from different scenes stay apart.
                    var collisionObject = collisionObjects.FirstOrDefault(
                        co => string.Equals(co.Name, boundsPair.Key, StringComparison.CurrentCultureIgnoreCase) && string.Equals(co.SceneFilename, sceneFilename, StringComparison.CurrentCultureIgnoreCase));
                    if (collisionObject == null)
                    {
                        Log.Log__Warning("Unable to look up scene xml entry for node '{0}'.  This means the exported data and scene xml are out of sync.  Collision data exported from max will not appear in game.", boundsPair.Key);
                        continue;
                    }

                    // Nodes that have a MILO parent are skipped without any log entry.
                    if (collisionObject.MILOParentName != null)
                        continue;

                    IEnumerable<Tuple<BNDFile.CollisionType, BVH>> collisionTypeBVHPairs =
                        BoundsLoader.ConvertBoundObjectToBVHPairCollection(boundsPair.Key, boundsPair.Value, collisionObject.CollisionType);

                    // The fragment check is reached only when the parent is dynamic; objects whose
                    // parent is not dynamic go to the static sets even if ParentIsFragment is set.
                    if (!collisionObject.ParentIsDynamic)
                    {
                        foreach (Tuple<BNDFile.CollisionType, BVH> collisionTypeBVHPair in collisionTypeBVHPairs)
                        {
                            // Objects without an IPL group go to the section-wide sets; grouped
                            // ones go to per-group sets.
                            if (String.IsNullOrEmpty(collisionObject.IPLGroupName))
                                AddBVH(collisionTypeBVHPair.Item1, collisionTypeBVHPair.Item2);
                            else
                            {
                                // Grouped bounds are kept only when the object's new-DLC flag
                                // matches whether the project is DLC, or when all content is
                                // forced new. For example, a flagged object in a non-DLC project
                                // is dropped unless that force flag is set.
                                bool isNewFlagValid = (collisionObject.IsNewDLC == this.project_.IsDLC || this.project_.ForceFlags.AllNewContent);
                                if (isNewFlagValid)
                                {
                                    this.AddIPLGroupBVH(collisionObject.IPLGroupName, collisionTypeBVHPair.Item1, collisionTypeBVHPair.Item2);
                                }
                            }
                        }
                    }
                    else if (collisionObject.ParentIsFragment)
                    {
                        // We're going to skip fragments for now, the collision is embedded within the drawable.
                        Log.Log__Message("Skipping collision for node '{0}'.  This node's parent is a fragment.", boundsPair.Key);
                        continue;
                    }
                    else
                    {
                        // The physics dictionary name defaults to the map section name and is
                        // replaced by the object's collision group name when it has one.
                        string physicsName = mapSectionName_;
                        if (!(String.IsNullOrEmpty(collisionObject.CollisionGroupName)))
                            physicsName = collisionObject.CollisionGroupName;

                        if (!dynamicBoundsMap_.ContainsKey(physicsName))
                        {
                            dynamicBoundsMap_.Add(physicsName, new IndexedBoundsDictionary());
                        }

                        foreach (Tuple<BNDFile.CollisionType, BVH> collisionTypeBVHPair in collisionTypeBVHPairs)
                        {
                            // Moves the vertices from world space into the parent's space,
                            // changing the BVH in place; the parent name then keys it inside the
                            // dictionary.
                            collisionTypeBVHPair.Item2.TransformVerts(collisionObject.WorldToParentTransformMatrix);
                            dynamicBoundsMap_[physicsName].AddBVH(collisionObject.ParentName, 
                                                                  collisionTypeBVHPair.Item1, 
                                                                  collisionTypeBVHPair.Item2, 
                                                                  IndexedBounds.SerialisationOptions.AsDiscretePrimitives);
                        }
                    }
                }
                // The count covers every bounds node in the zip, including the ones skipped above.
                Log.Log__Message("Loaded {0} bounds files from '{1}'.", rawBoundsMap.Count, boundsZipPathname);
            }
        }

        /// <summary>
        /// Loads and indexes ref bounds that is to be baked into the map.
        /// </summary>
        /// <param name="rsRefObjectsToBake"></param>
        internal void LoadRefBounds(IEnumerable<RefObject> rsRefObjectsToBake)
        {
            // Yields, for each ref object, a map from collision type to the BVHs loaded for it.
            var rawRefBoundsMap = BoundsLoader.LoadAndIndexRefBoundsData(rsRefObjectsToBake);

            foreach (var kvp in rawRefBoundsMap)
            {
                RefObject rsRefObject = kvp.Key;
                var collisionType2BVHsMap = kvp.Value;

                foreach (var collisionType2BVHsPair in collisionType2BVHsMap)
                {
                    var collisionType = collisionType2BVHsPair.Key;
                    foreach (var bvh in collisionType2BVHsPair.Value)
                    {
                        // Scale is applied before the local-to-world transform, so the BVH is
                        // scaled in the object's local space and then placed in the world.
                        bvh.ScaleContents(rsRefObject.Scale);
                        bvh.TransformVerts(rsRefObject.RuntimeLocalToWorldTransform);

                        // Same routing and new-DLC filter as for scene bounds.
                        if (String.IsNullOrEmpty(rsRefObject.IPLGroupName))
                            AddBVH(collisionType, bvh);
                        else
                        {
                            bool isNewFlagValid = (rsRefObject.IsNewDLC == this.project_.IsDLC || this.project_.ForceFlags.AllNewContent);
                            if (isNewFlagValid)
                            {
                                this.AddIPLGroupBVH(rsRefObject.IPLGroupName, collisionType, bvh);
                            }
                        }
                    }
                }
            }

            // The count is of ref objects, not of BVHs.
            Log.Log__Message("Baking {0} prop instances into the bounds.", rawRefBoundsMap.Count);
        }

        /// <summary>
        /// Routes one static BVH by its patched collision type: Weapons goes to the high-detail
        /// set, MaterialOnly to the material set, and anything else to the standard set. The patch
        /// runs first, so the patched type decides the set and is the type stored.
        /// </summary>
        private void AddBVH(BNDFile.CollisionType collisionType, BVH bvh)
        {
            // Patch the collision type
            collisionType = CollisionTypePatcher.PatchCollisionType(collisionType);

            // High detail, static boundsType for large bvh objects in boundsMap.
            if (collisionType == BNDFile.CollisionType.Weapons)
            {
                highDetailBounds_.AddBVH(collisionType, bvh);
            }
            // Material boundsType for large bvh objects in boundsMap.
            else if (collisionType == BNDFile.CollisionType.MaterialOnly)
            {
                materialBounds_.AddBVH(collisionType, bvh);
            }
            // Standard boundsType for large bvh objects in boundsMap.
            else
            {
                standardBounds_.AddBVH(collisionType, bvh);
            }
        }

        /// <summary>
        /// Records the group name and adds the BVH to that group's bounds, creating the entry on
        /// first use. Unlike AddBVH there is no material set here: only Weapons goes to the
        /// high-detail map, and MaterialOnly lands with the standard bounds.
        /// </summary>
        private void AddIPLGroupBVH(String imapGroupName, BNDFile.CollisionType collisionType, BVH bvh)
        {
            // Patch the collision type
            collisionType = CollisionTypePatcher.PatchCollisionType(collisionType);

            this.imapGroups_.Add(imapGroupName);

            // Determine which list we are to use.
            Dictionary<String, IndexedBounds> targetBoundsMap = 
                (collisionType == BNDFile.CollisionType.Weapons ? imapHighDetailBoundsMap_ : imapStandardBoundsMap_);

            if (!targetBoundsMap.ContainsKey(imapGroupName))
            {
                targetBoundsMap.Add(imapGroupName, new IndexedBounds(IndexedBounds.SerialisationOptions.AsBVH));
            }

            // Add the data to the correct bvh list
            targetBoundsMap[imapGroupName].AddBVH(collisionType, bvh);
        }

        private void PopulatePrimitiveBlockPathnameMap(String boundPrefix,
            PrimitiveCollection[] primitiveBlocks, 
            Dictionary<PrimitiveCollection, String> primitiveBlockPathnameMap,
            string outputDirectory,
            String dlcPrefix = "")
        {
            for (int i = 0; i < primitiveBlocks.Length; i++)
            {
                String outputPathname = Path.Combine(outputDirectory, String.Format(boundPrefix + dlcPrefix + "{0}_{1}.bnd", this.mapSectionName_, i));
                primitiveBlockPathnameMap.Add(primitiveBlocks[i], outputPathname);
            }
        }

        /// <summary>
        /// Final step in building process.  Processes the dynamic bounds, splits the static bounds into
        /// primitive blocks, converts them to composites and serialises them out to bounds files.
        /// </summary>
        /// <param name="outputDirectory"></param>
        /// <param name="inputDirectory"></param>
        internal void ProcessAndSerialise(string outputDirectory, String inputDirectory)
        {
            Log.Log__Message("Processing bounds for {0} physics dictionaries", dynamicBoundsMap_.Count);
            ITask processDynamicBoundsTask = Profiling.TheProfiler.StartTask("Processing dynamic bounds");

            string secondaryBoundsDirectory = null;
            // The literal string "null" counts as no input directory and leaves the secondary
            // directory null. A missing directory is logged as an error, but processing still
            // continues with that path.
            if (!String.IsNullOrEmpty(inputDirectory) && String.Compare(inputDirectory, "null") != 0)
            {
                secondaryBoundsDirectory = Path.Combine(inputDirectory, "transformed_drawables");
                if (!Directory.Exists(secondaryBoundsDirectory))
                {
                    Log.Log__Error("Missing secondary bounds directory {0}", secondaryBoundsDirectory);
                }
            }

            foreach (var kvp in dynamicBoundsMap_)
            {
                Log.Log__Message("Processing bounds for physics dictionary '{0}'", kvp.Key);

                // Each physics dictionary writes into its own subdirectory, created if absent, and
                // is given the secondary transformed_drawables directory, which may be null.
                string subDirectory = Path.Combine(outputDirectory, kvp.Key);
                Directory.CreateDirectory(subDirectory);

                kvp.Value.ProcessAndSerialise(this.project_, subDirectory, secondaryBoundsDirectory);
            }

            Profiling.TheProfiler.StopTask(processDynamicBoundsTask);

            Log.Log__Message("Building primitive soup");
            ITask buildingPrimitiveSoup = Profiling.TheProfiler.StartTask("Building primitive soup");

            // Maps every primitive block, from the three static sets and all IMAP groups, to its
            // output .bnd path; its keys become the work list for composite conversion.
            var primitiveToPathnameMap = new Dictionary<PrimitiveCollection, String>();

            // DLC projects insert the asset map prefix after the type prefix in each static block
            // file name.
            string dlcPathPrefix = "";
            if (this.project_.IsDLC)
            {
                dlcPathPrefix = this.project_.AssetPrefix.MapPrefix;
            }

            // Standard
            PrimitiveCollection[] primitiveBlocks = standardBounds_.ToPrimitiveCollection(Config.TheConfig.Options.MaxStandardBoundsXY,
                Config.TheConfig.Options.MaxStandardMapCompositeDataSize);

            // Standard blocks get no type prefix, only the DLC prefix when there is one.
            this.PopulatePrimitiveBlockPathnameMap("", primitiveBlocks, primitiveToPathnameMap, outputDirectory, dlcPathPrefix);

            // High detail
            primitiveBlocks = highDetailBounds_.ToPrimitiveCollection(Config.TheConfig.Options.MaxHighDetailBoundsXY,
                Config.TheConfig.Options.MaxHighDetailMapCompositeDataSize);
            this.PopulatePrimitiveBlockPathnameMap("hi@", primitiveBlocks, primitiveToPathnameMap, outputDirectory, dlcPathPrefix);

            // Material
            primitiveBlocks = materialBounds_.ToPrimitiveCollection(Config.TheConfig.Options.MaxHighDetailBoundsXY,
                Config.TheConfig.Options.MaxHighDetailMapCompositeDataSize);
            this.PopulatePrimitiveBlockPathnameMap("ma@", primitiveBlocks, primitiveToPathnameMap, outputDirectory, dlcPathPrefix);

            Log.Log__Message("Processing bounds for {0} IMAP groups", this.imapGroups_.Count);
            foreach (String imapGroupName in this.imapGroups_)
            {
                Log.Log__Message("Processing bounds for IMAP group '{0}'", imapGroupName);
                // Standard blocks are added before high-detail blocks, so group file numbering
                // runs through the standard ones first.
                List<PrimitiveCollection> allPrimitiveBlocks = new List<PrimitiveCollection>();
                
                if (this.imapStandardBoundsMap_.ContainsKey(imapGroupName))
                {
                    primitiveBlocks = this.imapStandardBoundsMap_[imapGroupName].ToPrimitiveCollection(Config.TheConfig.Options.MaxStandardBoundsXY,
                        Config.TheConfig.Options.MaxStandardMapCompositeDataSize);
                    allPrimitiveBlocks.AddRange(primitiveBlocks);
                }

                if (this.imapHighDetailBoundsMap_.ContainsKey(imapGroupName))
                {
                    primitiveBlocks = this.imapHighDetailBoundsMap_[imapGroupName].ToPrimitiveCollection(Config.TheConfig.Options.MaxHighDetailBoundsXY,
                        Config.TheConfig.Options.MaxHighDetailMapCompositeDataSize);
                    allPrimitiveBlocks.AddRange(primitiveBlocks);
                }

                // Adding the group key here means ProcessAndSerialise can run only once per
                // instance; a second run would find the key already present and throw.
                this.imapBoundsFilenameMap_.Add(imapGroupName, new String[allPrimitiveBlocks.Count]);
                for (int i = 0; i < allPrimitiveBlocks.Count; i++)
                {
                    // Group files are numbered from 1 and carry no DLC or type prefix. For
                    // example, group "grp" with two standard blocks and one high-detail block
                    // gives grp_1, grp_2 and grp_3.
                    String partialPathname = String.Format("{0}_{1}", imapGroupName, i + 1);
                    this.imapBoundsFilenameMap_[imapGroupName][i] = partialPathname;

                    String outputPathname = Path.Combine(outputDirectory, String.Format("{0}.bnd", partialPathname));
                    primitiveToPathnameMap.Add(allPrimitiveBlocks[i], outputPathname);
                }
            }

            Profiling.TheProfiler.StopTask(buildingPrimitiveSoup);

            Dictionary<Composite, String> compositeBlockPathnameMap = new Dictionary<Composite, string>();

            Log.Log__Message("Converting primitive blocks to composites");
            ITask convertingToCompositeTask = Profiling.TheProfiler.StartTask("Converting to composite");
            // Order by descending prim counts, so harder tasks start sooner
            var allPrimitiveBlocksAsArray = primitiveToPathnameMap.Keys.OrderByDescending(pc => pc.CountPrimitives()).ToArray();
            Composite[] allComposites = null;
            // With no blocks at all, nothing is converted or saved and only a warning is logged.
            if (allPrimitiveBlocksAsArray.Length > 0)
            {
                if (Config.TheConfig.Options.Parallelise)
                {
                    // The generator is a static class so that no outer scope variables are captured by the parallel loop.
                    ParallelCompositeGenerator.DataIn = allPrimitiveBlocksAsArray;
                    ParallelCompositeGenerator.SerialisationOptions = IndexedBounds.SerialisationOptions.AsBVH;
                    // DataOut is sized to match DataIn, so each loop index writes its own slot
                    // without locking.
                    ParallelCompositeGenerator.DataOut = new Composite[allPrimitiveBlocksAsArray.Length];

                    var parallelOptions = new ParallelOptions();
                    // The degree of parallelism is capped only by the block count, leaving the
                    // scheduler to choose how many conversions run at once.
                    parallelOptions.MaxDegreeOfParallelism = allPrimitiveBlocksAsArray.Length;
                    // Generate the composites in parallel
                    Parallel.For(0, allPrimitiveBlocksAsArray.Length, parallelOptions, ParallelCompositeGenerator.Generate);
                    allComposites = ParallelCompositeGenerator.DataOut;
                }
                else
                {
                    // Generate the composites sequentially
                    allComposites = new Composite[allPrimitiveBlocksAsArray.Length];
                    for (int i = 0; i < allPrimitiveBlocksAsArray.Length; i++)
                    {
                        // Same size choice as ParallelCompositeGenerator.Generate: high-detail
                        // blocks use the high-detail BVH data limit, others the standard limit.
                        if (allPrimitiveBlocksAsArray[i].IsHighDetail)
                        {
                            allComposites[i] =
                                allPrimitiveBlocksAsArray[i].ToComposite(
                                    IndexedBounds.SerialisationOptions.AsBVH, 
                                    Config.TheConfig.Options.MaxHighDetailMapBVHDataSize);
                        }
                        else
                        {
                            allComposites[i] =
                                allPrimitiveBlocksAsArray[i].ToComposite(
                                    IndexedBounds.SerialisationOptions.AsBVH, 
                                    Config.TheConfig.Options.MaxStandardMapBVHDataSize);
                        }
                    }
                }

                for (int i = 0; i < allPrimitiveBlocksAsArray.Length; i++)
                {
                    // allComposites is index-aligned with the sorted block array, so each
                    // composite takes the path chosen for the block it came from.
                    compositeBlockPathnameMap.Add(allComposites[i], primitiveToPathnameMap[allPrimitiveBlocksAsArray[i]]);
                }
            }
            else
            {
                Log.Log__Warning("No static map bounds to convert");
            }

            Profiling.TheProfiler.StopTask(convertingToCompositeTask);

            foreach (var kvp in compositeBlockPathnameMap)
            {
                // Only children whose bound object is a BVH are measured; other kinds of child are
                // not logged.
                foreach (CompositeChild child in kvp.Key.Children)
                {
                    if (child.BoundObject is BVH)
                    {
                        BVH bvh = (BVH)child.BoundObject;
                        // This is an estimate only, built from the two size constants. For
                        // example, 1,000 primitives and 2,000 vertices give 16,000 + 12,000 =
                        // 28,000 bytes, logged as 27.34 KB.
                        int estPacked = expectedFinalPrimitiveSize_ * bvh.Primitives.Length + expectedFinalVertexSize_ * bvh.Verts.Length;
                        double estPackedData = (estPacked / 1024.0);
                        Log.Log__Message("Produced BVH in '{0}' that is estimated to be {1} KB", kvp.Value, estPackedData.ToString("0.00"));
                    }
                }
            }

            Log.Log__Message("Saving composites");
            ITask savingCompositesTask = Profiling.TheProfiler.StartTask("Saving composites");

            foreach (var kvp in compositeBlockPathnameMap)
            {
                Log.Log__Message("Composite: {0}", kvp.Value);
                // Each composite is saved to the path assigned earlier; because this is a separate
                // loop, estimates for all files are logged before any file is written.
                kvp.Key.Save(kvp.Value);
            }

            Profiling.TheProfiler.StopTask(savingCompositesTask);
        }

        /// <summary>
        /// Pairs each listed drawable zip with a .bnd of the same base name, prefixed as the map
        /// requires, in inputDirectory/transformed_drawables. The packed or copied drawable is
        /// written into that same directory.
        /// </summary>
        internal void PackDrawableBounds(string outputDirectory, String inputDirectory, string drawableListString)
        {
            // The literal string "null" for either argument means there is nothing to pack.
            if (inputDirectory == "null" || drawableListString == "null")
            {
                return;
            }

            // The list is semicolon-separated; empty entries from doubled or trailing separators
            // are dropped.
            IList<string> drawableList = drawableListString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            string drawablesDir = Path.Combine(inputDirectory, "transformed_drawables");
            if (!Directory.Exists(drawablesDir))
            {
                Directory.CreateDirectory(drawablesDir);
            }

            if (drawableList.Count > 0)
            {
                foreach (string drawable in drawableList)
                {
                    string processedDrawable = null;
                    // Only the ".idr.zip" extension is stripped to get the base name used to look
                    // up the bound.
                    if (drawable.EndsWith(".idr.zip"))
                    {
                        processedDrawable = drawable.Replace(".idr.zip", "");
                    }

                    string drawableInDir = Path.Combine(inputDirectory, drawable);
                    string drawableOutDir = Path.Combine(drawablesDir, drawable);

                    processedDrawable = LORVIVIO.SceneXml.MapExport.MapAsset.AppendMapPrefixIfRequired(this.project_, processedDrawable);
                    string boundsFilename = Path.Combine(drawablesDir, String.Format("{0}.bnd", processedDrawable));

                    if (File.Exists(drawableInDir))
                    {
                        // A drawable without a matching bound is copied unchanged, overwriting any
                        // earlier copy, so the output directory still holds every drawable that
                        // was found.
                        if (!File.Exists(boundsFilename))
                        {
                            Log.Log__Message("Drawable doesn't have a bound to pack '{0}'", drawableInDir);
                            File.Copy(drawableInDir, drawableOutDir, true);
                            continue;
                        }

                        PackDrawableBound(drawableInDir, drawableOutDir, boundsFilename);
                    }
                    else
                    {
                        Log.Log__Warning("Couldn't find drawable to pack bounds '{0}'", drawable);
                    }
                }

                // Clean up any left over bounds in the transformed drawable
                DirectoryInfo di = new DirectoryInfo(drawablesDir);
                // Runs only when the list had entries, and deletes every .bnd in the directory,
                // packed or not, after all drawables are handled.
                di.GetFiles("*.bnd").ToList().ForEach(file => file.Delete());
            }
        }

        /// <summary>
        /// Packs bounds into the drawable and saves the transformed drawable to transformedDrawablePath
        /// </summary>
        /// <param name="drawablePath"></param>
        /// <param name="transformedDrawablePath"></param>
        /// <param name="boundPath"></param>
        internal void PackDrawableBound(
            String drawablePath,
            String transformedDrawablePath,
            String boundPath)
        {
            Log.Log__Message("Packing bounds for '{0}' with bound file {1}", transformedDrawablePath, boundPath);

            // Reads the drawable zip, adds the bound file and writes the result to
            // transformedDrawablePath; the archive is disposed even when packing fails.
            using (ZipFile zip = ZipFile.Read(drawablePath))
            {
                try
                {
                    // The bound is added at the archive root. A failure is logged as an error, so
                    // the run fails, and the remaining drawables are still packed.
                    zip.AddFile(boundPath, "");
                    zip.Save(transformedDrawablePath);

                }
                catch (Exception ex)
                {
                    // Only the exception message is logged, not the stack trace.
                    Log.Log__Error("Error packing bounds for '{0}' with {1}\nException: {2}", drawablePath, boundPath, ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds one MapDataGroup per IMAP group with the file names recorded by
        /// ProcessAndSerialise; before that call the map is empty and nothing is added.
        /// </summary>
        internal void GetManifestData(ManifestDataBuilder manifestDataBuilder)
        {
            foreach (var kvp in this.imapBoundsFilenameMap_)
            {
                manifestDataBuilder.Add(new MapDataGroup(kvp.Key, kvp.Value));
            }
        }

        #endregion // Methods
    } // MapSectionBoundsProcessor
} // LORVIVIO.Pipeline.BoundsProcessor
