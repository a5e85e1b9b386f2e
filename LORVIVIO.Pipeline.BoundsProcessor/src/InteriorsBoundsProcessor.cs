using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Math;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.BoundsProcessor.Manifest;
using LORVIVIO.Pipeline.BoundsProcessor.SceneXml;
using LORVIVIO.SceneXml.MapExport;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    internal class InteriorsBoundsProcessor
    {
        internal enum Context
        {
            Normal, // normal processing step
            InSitu, // part of an insitu-dlc build
        }

        private Context context_;
        private IProject project_;
        Dictionary<String, IndexedBounds> interiorStaticBoundsMap_;
        Dictionary<String, IndexedBounds> interiorStaticWeaponBoundsMap_;
        Dictionary<String, List<String>> interiorManifestBoundsMap_;
        Dictionary<String, IndexedBoundsDictionary> interiorBoundsDictionaryMap_;
        private Dictionary<String, Matrix34f> worldToParentTransformMap_;

        /// <summary>
        /// Constructor
        /// </summary>
        internal InteriorsBoundsProcessor(IProject project, Context context)
        {
            this.context_ = context;
            this.project_ = project;
            this.interiorStaticBoundsMap_ = new Dictionary<String, IndexedBounds>();
            this.interiorStaticWeaponBoundsMap_ = new Dictionary<String, IndexedBounds>();
            this.interiorManifestBoundsMap_ = new Dictionary<string, List<string>>();
            this.interiorBoundsDictionaryMap_ = new Dictionary<string, IndexedBoundsDictionary>();
            this.worldToParentTransformMap_ = new Dictionary<string, Matrix34f>();
        }

        /// <summary>
        /// Loads in the high and low detail bounds for a sceneXml export (attempts to handle files that can't be loaded)
        /// </summary>
        internal void LoadSceneBounds(IEnumerable<CollisionObject> collisionObjects, string[] boundsZipPathnames)
        {
            foreach (String boundsZipPathname in boundsZipPathnames)
            {
                // A null or empty path in the list is logged and skipped instead of being passed
                // to the loader.
                if (String.IsNullOrEmpty(boundsZipPathname))
                {
                    Log.Log__Message("There were no bounds files to load");
                    continue;
                }

                Dictionary<String, BoundObject> highDetailBounds = BoundsLoader.LoadAndIndexRawBoundsData(boundsZipPathname);
                foreach (KeyValuePair<String, BoundObject> boundsPair in highDetailBounds)
                {
                    // Node names are matched to scene entries ignoring case under the current
                    // culture. The first match wins if several entries share a name.
                    CollisionObject collisionObject = collisionObjects.FirstOrDefault(co => String.Equals(co.Name, boundsPair.Key, StringComparison.CurrentCultureIgnoreCase));
                    if (collisionObject == null)
                    {
                        Log.Log__Warning("Unable to look up scene xml entry for node '{0}'.  This means the exported data and scene xml are out of sync.  Collision data exported from max will not appear in game.", boundsPair.Key);
                        continue;
                    }
                    else if (String.IsNullOrEmpty(collisionObject.MILOParentName))
                    {
                        // Warn only in the normal context to reduce noise during iterative scene changes.
                        if (context_ == Context.Normal)
                        {
                            Log.Log__Warning("Unable to look up MILO for node '{0}'.  This means this collision object doesn't have a MILO above it in the object hierarchy.", boundsPair.Key);
                        }
                        continue;
                    }

                    // Objects whose DLC status differs from the project are skipped unless the
                    // project forces all content to count as new. The only other exception is this
                    // named project together with this scene file.
                    if (collisionObject.IsNewDLC != this.project_.IsDLC && this.project_.ForceFlags.AllNewContent == false)
                    {
                        // Check if this is MP patch Vinewood content
                        if (!(this.project_.Name.Equals("patchday3NG", StringComparison.OrdinalIgnoreCase) && collisionObject.SceneFilename.EndsWith("v_int_44.xml")))
                        {
                            continue;
                        }
                    }
                        
                    // Only new DLC content carries the map prefix. Every key built below
                    // (manifest, bounds maps, transform map) uses the prefixed name, so later
                    // lookups must apply the same rule.
                    string mapPrefix = collisionObject.IsNewDLC ? this.project_.AssetPrefix.MapPrefix : "";
                    string prefixedMiloParentName = mapPrefix + collisionObject.MILOParentName;
                    string prefixedParentName = prefixedMiloParentName;
                    IndexedBounds.SerialisationOptions serOption = IndexedBounds.SerialisationOptions.AsBVH;
                    
                    if (collisionObject.ParentIsDynamic || collisionObject.ParentIsInAnEntitySet)
                    {
                        string prefixedObjParentName = mapPrefix + collisionObject.ParentName;
                        prefixedParentName = prefixedObjParentName;

                        // Record the parent name and the matrix that transforms it wrt the MILO, if the parent is instanced
                        if (!worldToParentTransformMap_.ContainsKey(prefixedObjParentName))
                        {
                            worldToParentTransformMap_.Add(prefixedObjParentName, collisionObject.WorldToParentTransformMatrix);
                        }

                        // If the current bound belongs to a prop group / dynamic prop,
                        // serialise it in the dedicated discrete bounds section
                        if (collisionObject.ParentIsDynamic)
                        {
                            // Entity-set parents that are not dynamic keep the BVH option and get
                            // only the parent transform.
                            serOption = IndexedBounds.SerialisationOptions.AsDiscretePrimitives;
                        }
                    }

                    // Look up patching data from Max to see if this is a special type of bound
                    bool parentIsDrawable = (prefixedParentName == prefixedMiloParentName);
                    string boundsName = prefixedMiloParentName;
                    BNDFile.CollisionType patchedCollisionType = CollisionTypePatcher.PatchCollisionType(collisionObject.CollisionType);
                    Dictionary<string, IndexedBounds> boundsMap = interiorStaticBoundsMap_;

                    if (parentIsDrawable)
                    {
                        if (!interiorManifestBoundsMap_.ContainsKey(prefixedMiloParentName))
                        {
                            interiorManifestBoundsMap_.Add(prefixedMiloParentName, new List<string>());
                        }

                        if (patchedCollisionType == BNDFile.CollisionType.Weapons)
                        {
                            // Weapon collision goes into a separate map and file. The "hi@" prefix
                            // keeps its key, and so its .bnd filename, distinct from the
                            // non-weapon file of the same MILO.
                            boundsName = "hi@" + boundsName;
                            boundsMap = interiorStaticWeaponBoundsMap_;
                        }
                        else if (patchedCollisionType == BNDFile.CollisionType.MaterialOnly)
                        {
                            Log.StaticLog.ErrorCtx("InteriorsBoundsProcessor", "Bound File with MaterialOnly collision flag found in {0} interior. This is not supported.", boundsName);
                        }

                        // Each bounds name is listed in the manifest only once, when its
                        // IndexedBounds is first created, so repeated nodes never duplicate
                        // manifest entries.
                        if (!boundsMap.ContainsKey(boundsName))
                        {
                            // A new entry is created with the BVH option even when serOption
                            // differs. The per-file maps never use the discrete option.
                            boundsMap.Add(boundsName, new IndexedBounds(IndexedBounds.SerialisationOptions.AsBVH));
                            interiorManifestBoundsMap_[prefixedMiloParentName].Add(boundsName);
                        }
                    }

                    if (!interiorBoundsDictionaryMap_.ContainsKey(prefixedMiloParentName))
                    {
                        interiorBoundsDictionaryMap_.Add(prefixedMiloParentName, new IndexedBoundsDictionary());
                    }
                    IEnumerable<Tuple<BNDFile.CollisionType, BVH>> highDetailBVHList = BoundsLoader.ConvertBoundObjectToBVHPairCollection(boundsPair.Key, boundsPair.Value, patchedCollisionType);
                    // One node can yield several BVHs, one per collision type. All of them go into
                    // the same interior dictionary and, for drawable parents, into the same
                    // per-drawable bounds.
                    foreach (Tuple<BNDFile.CollisionType, BVH> bvhPair in highDetailBVHList)
                    {
                        interiorBoundsDictionaryMap_[prefixedMiloParentName].AddBVH(prefixedParentName, bvhPair.Item1, bvhPair.Item2, serOption);
                        if (parentIsDrawable)
                        {
                            boundsMap[boundsName].AddBVH(bvhPair.Item1, bvhPair.Item2);
                        }
                    }
                }
                Log.Log__Message("Loaded {0} bounds files from '{1}'.", highDetailBounds.Count, boundsZipPathname);
            }
        }

        /// <summary>
        /// Loads in the high and low detail bounds for the specified dynamic ref objects (attempts to handle files that can't be loaded)
        /// </summary>
        internal void LoadRefBounds(IEnumerable<RefObject> rsRefObjectsToBake)
        {
            Dictionary<RefObject, Dictionary<BNDFile.CollisionType, List<BVH>>> collisionTypeToHighDetailBVHsDictionaryPerObj = BoundsLoader.LoadAndIndexRefBoundsData(rsRefObjectsToBake);

            foreach (KeyValuePair<RefObject, Dictionary<BNDFile.CollisionType, List<BVH>>> kvp in collisionTypeToHighDetailBVHsDictionaryPerObj)
            {
                RefObject refObj = kvp.Key;

                // If no MILO parent, skip the raw bounds
                if (refObj.MiloParentName == null)
                {
                    continue;
                }

                // This is the same DLC filter as in LoadSceneBounds, except that the exception
                // here is keyed on the collision group name prefix instead of the scene file.
                if (refObj.IsNewDLC != this.project_.IsDLC && this.project_.ForceFlags.AllNewContent == false)
                {
                    // Check if this is MP patch Michael Vinewood content
                    if (!(this.project_.Name.Equals("patchday3NG", StringComparison.OrdinalIgnoreCase) &&
                        refObj.CollisionGroupName.StartsWith("v_res_michael", StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                }

                string mapPrefix = refObj.IsNewDLC ? this.project_.AssetPrefix.MapPrefix : "";

                string prefixedMiloParentName = mapPrefix + refObj.MiloParentName;

                Dictionary<BNDFile.CollisionType, List<BVH>> highDetailBVHList = kvp.Value;

                if (!interiorManifestBoundsMap_.ContainsKey(prefixedMiloParentName))
                {
                    interiorManifestBoundsMap_.Add(prefixedMiloParentName, new List<string>());
                }
                if (!interiorBoundsDictionaryMap_.ContainsKey(prefixedMiloParentName))
                {
                    interiorBoundsDictionaryMap_.Add(prefixedMiloParentName, new IndexedBoundsDictionary());
                }

                foreach (KeyValuePair<BNDFile.CollisionType, List<BVH>> bvhPair in highDetailBVHList)
                {
                    string prefixedParentName = prefixedMiloParentName;

                    // Look up patching data from Max to see if this is a special type of bound
                    BNDFile.CollisionType patchedCollisionType = CollisionTypePatcher.PatchCollisionType(bvhPair.Key);
                    Dictionary<string, IndexedBounds> boundsMap = interiorStaticBoundsMap_;
                    if (patchedCollisionType == BNDFile.CollisionType.Weapons)
                    {
                        prefixedParentName = "hi@" + prefixedParentName;
                        boundsMap = interiorStaticWeaponBoundsMap_;
                    }
                    else if (patchedCollisionType == BNDFile.CollisionType.MaterialOnly)
                    {
                        Log.StaticLog.ErrorCtx("InteriorsBoundsProcessor", "Bound File with MaterialOnly collision flag found in {0} interior. This is not supported.", prefixedParentName);
                    }

                    if (!boundsMap.ContainsKey(prefixedParentName))
                    {
                        boundsMap.Add(prefixedParentName, new IndexedBounds(IndexedBounds.SerialisationOptions.AsBVH));
                        // This indexes the manifest entry by the MILO name. The entry is created
                        // above when LoadSceneBounds has not already added that MILO's manifest list.
                        interiorManifestBoundsMap_[prefixedMiloParentName].Add(prefixedParentName);
                    }

                    foreach (BVH bvh in bvhPair.Value)
                    {
                        // Scale is applied before the world transform so that it acts about the
                        // prop's own origin. Reversing the two would also scale the translation.
                        bvh.ScaleContents(refObj.Scale);
                        bvh.TransformVerts(refObj.LocalToWorldTransform);

                        // Every BVH is filed under the MILO name with the BVH option, so baked
                        // props always join the interior's own static bounds and never get a
                        // dynamic parent transform.
                        interiorBoundsDictionaryMap_[prefixedMiloParentName].AddBVH(prefixedMiloParentName, patchedCollisionType, bvh, IndexedBounds.SerialisationOptions.AsBVH);
                        boundsMap[prefixedParentName].AddBVH(patchedCollisionType, bvh);
                    }
                }
            }
            Log.Log__Message("Baking {0} prop instances into the bounds.", collisionTypeToHighDetailBVHsDictionaryPerObj.Count);
        }

        /// <summary>
        /// Processes the loaded in bounds turning the BVH's into their LORVIVIO.Bounds.Bound&lt;T&gt; counterparts and then serialising all the data
        /// </summary>
        internal void ProcessAndSerialise(String outputDirectory, String inputDirectory, IEnumerable<MiloObject> miloObjects)
        {
            // Transform bounds into MILO's space
            foreach (var FilenameAndBndDictionaryPair in interiorBoundsDictionaryMap_)
            {
                // Get current MILO's node
                string miloName = FilenameAndBndDictionaryPair.Key;
                // MILO names are compared with the map prefix applied exactly as during loading,
                // so a DLC MILO "x" matches the key MapPrefix + "x". The comparison is
                // case-sensitive, unlike the node lookup in LoadSceneBounds.
                MiloObject milo = miloObjects.FirstOrDefault(
                    miloObj => (miloObj.IsNewDLC ? this.project_.AssetPrefix.MapPrefix : "") + miloObj.Name == miloName);

                // World to local MILO space transform
                Matrix34f MiloWorldToMiloLocalMatrix = milo.WorldToMiloTransformMatrix;

                // All bounds are transformed into to their parent drawable's local space unless it is dynamic.
                // Dynamic means that its intial transform is maintained as it can move in game.
                foreach (string filename in FilenameAndBndDictionaryPair.Value.Keys)
                {
                    if (worldToParentTransformMap_.ContainsKey(filename))
                    {
                        Matrix34f worldToRefTransform = worldToParentTransformMap_[filename];
                        FilenameAndBndDictionaryPair.Value[filename].Transform(worldToRefTransform);
                    }
                    else
                    {
                        FilenameAndBndDictionaryPair.Value[filename].Transform(MiloWorldToMiloLocalMatrix);
                    }
                }
            }

            String secondaryBoundsDirectory = null;
            // The literal string "null" is treated the same as no input directory, since callers
            // may pass it as text.
            if (!String.IsNullOrEmpty(inputDirectory) && inputDirectory != "null")
            {
                // Drawables with processed bounds are kept in a separate directory
                // rather than overwriting the originals
                secondaryBoundsDirectory = Path.Combine(inputDirectory, "transformed_drawables");

                // A missing directory is logged but not fatal. Its path is still passed on to
                // serialisation.
                if (!Directory.Exists(secondaryBoundsDirectory))
                {
                    Log.Log__Error("Missing secondary bounds directory {0}", secondaryBoundsDirectory);
                }
            }

            // Serialise out each file
            Log.Log__Message("Processing bounds for {0} Interiors", interiorBoundsDictionaryMap_.Count);
            // Each interior gets its own subdirectory named after its prefixed MILO name.
            foreach (KeyValuePair<String, IndexedBoundsDictionary> FilenameAndBndDictionaryPair in interiorBoundsDictionaryMap_)
            {
                Log.Log__Message("Processing bounds for interior '{0}'", FilenameAndBndDictionaryPair.Key);
                String currentDirectory = Path.Combine(outputDirectory, FilenameAndBndDictionaryPair.Key);
                Directory.CreateDirectory(currentDirectory);
                FilenameAndBndDictionaryPair.Value.ProcessAndSerialise(this.project_, currentDirectory, secondaryBoundsDirectory);
            }

            foreach (KeyValuePair<String, IndexedBounds> CollisionIndexAndBVHPair in interiorStaticBoundsMap_)
            {
                BoundObject bounds = CollisionIndexAndBVHPair.Value.Process();
                // Per-drawable files are written flat into outputDirectory as <key>.bnd. Weapon
                // files have "hi@" at the start of the key.
                String boundsFilename = Path.Combine(outputDirectory, CollisionIndexAndBVHPair.Key + ".bnd");
                bounds.Save(boundsFilename);
            }

            foreach (KeyValuePair<String, IndexedBounds> CollisionIndexAndBVHPair in interiorStaticWeaponBoundsMap_)
            {
                BoundObject bounds = CollisionIndexAndBVHPair.Value.Process();
                String boundsFilename = Path.Combine(outputDirectory, CollisionIndexAndBVHPair.Key + ".bnd");
                bounds.Save(boundsFilename);
            }
        }

        /// <summary>
        /// Packs the serialised bounds into the drawable zip files
        /// </summary>
        internal void PackDrawableBounds(string outputDirectory, string inputDirectory, string drawableListString)
        {
            // Either argument set to the string "null" means there is nothing to pack.
            if (inputDirectory == "null" || drawableListString == "null")
            {
                return;
            }

            // An empty input or one made only of separators gives an empty list, and then nothing
            // is packed or deleted.
            String[] drawableList = drawableListString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToArray();

            // Create the folder that will hold the processed drawables and their updated bounds
            string transformedDrawablesDirectory = Path.Combine(inputDirectory, "transformed_drawables");
            if (!Directory.Exists(transformedDrawablesDirectory))
            {
                Directory.CreateDirectory(transformedDrawablesDirectory);
            }

            if (drawableList.Count() > 0)
            {
                foreach (String drawablePath in drawableList)
                {
                    String drawableName = null;

                    // Only names ending in ".idr.zip" have that suffix removed. For any other path
                    // drawableName stays null before the prefix step.
                    if (drawablePath.EndsWith(".idr.zip"))
                    {
                        drawableName = drawablePath.Replace(".idr.zip", "");
                    }

                    // Input folder contains the raw drawable zips (no bounds yet)
                    String rawDrawableTemplate = Path.Combine(inputDirectory, drawablePath);

                    // Transformed drawables folder will contain the drawable zips with the processed bounds inside
                    String transformedDrawableTemplate = Path.Combine(transformedDrawablesDirectory, drawablePath);

                    // bounds from processor uses the prefix version of the name, do the same to find it
                    drawableName = MapAsset.AppendMapPrefixIfRequired(this.project_, drawableName);

                    // The serialised bounds will be in the transformed drawables folder
                    String boundTemplate = Path.Combine(transformedDrawablesDirectory, String.Format("{0}.bnd", drawableName));

                    if (File.Exists(rawDrawableTemplate))
                    {
                        if (!File.Exists(boundTemplate))
                        {
                            Log.Log__Message("Drawable doesn't have a bound to pack '{0}'", rawDrawableTemplate);
                            // A drawable with no bound is still copied, overwriting any earlier
                            // copy, so the transformed folder always holds every drawable that
                            // exists.
                            File.Copy(rawDrawableTemplate, transformedDrawableTemplate, true);
                            continue;
                        }
                        // Pack the bound into the raw drawable zip and save to transform folder
                        PackDrawableBound(rawDrawableTemplate, transformedDrawableTemplate, boundTemplate);
                    }
                    else
                    {
                        Log.Log__Warning("Couldn't find drawable to pack bounds '{0}' in path '{1}'", drawablePath, rawDrawableTemplate);
                    }
                }

                // Delete the pre-packed bounds in the transform directory; they shouldn't be there
                DirectoryInfo dirInfo = new DirectoryInfo(transformedDrawablesDirectory);
                foreach (FileInfo file in dirInfo.GetFiles("*.bnd"))
                {
                    if (file.Exists)
                        file.Delete();
                }
            }
        }

        /// <summary>
        /// Packs a bound file inside a zip file containing the drawable
        /// </summary>
        internal void PackDrawableBound(string drawablePath, string transformedDrawablePath, string boundPath)
        {
            Log.Log__Message("Packing bounds for '{0}' with bound file {1}", transformedDrawablePath, boundPath);
            using (ZipFile drawableZip = ZipFile.Read(drawablePath))
            {
                try
                {
                    // An empty directory path puts the bound at the root of the archive.
                    drawableZip.AddFile(boundPath, "");
                    // Saving to a new path leaves the raw drawable zip unchanged.
                    drawableZip.Save(transformedDrawablePath);
                }
                catch (Exception e)
                {
                    Log.Log__Error("Error packing bounds for '{0}' with {1}\nException: {2}", drawablePath, boundPath, e.Message);
                }
            }
        }

        /// <summary>
        /// Reports each drawable MILO with the per-drawable bounds names recorded for it, including
        /// the weapon variants.
        /// </summary>
        internal void GetManifestData(ManifestDataBuilder manifestDataBuilder)
        {
            // List of Drawables Files for the resource header only
            foreach (var drawableFilenameAndBoundList in interiorManifestBoundsMap_)
            {
                manifestDataBuilder.Add(new InteriorBoundsMapping(drawableFilenameAndBoundList.Key, drawableFilenameAndBoundList.Value));
            }
        }
    }
}
