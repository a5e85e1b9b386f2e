/*
 * Reads collision bounds out of zip archives for the bounds processor. LoadAndIndexRawBoundsData
 * loads every .bnd entry of one zip into a BoundObject keyed by its lowercased name.
 * LoadAndIndexRefBoundsData works through an outer map zip and an inner .ibd.zip for each
 * referenced prop, and returns BVH lists grouped by collision type. Branch must be assigned before
 * the ref path runs. SceneCollection is consulted when a non-composite prop needs its collision
 * type, and those lookups are cached across calls in a static map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.Content;
using System.IO;
using File = System.IO.File;
using LORVIVIO.Configuration;
using Ionic.Zip;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    internal static class BoundsLoader
    {
        #region Static Properties

        /// <summary>
        /// Used only by LoadAndIndexRefBoundsData, to read the default branch assets path and to
        /// add map prefixes; if it is left unset, that method throws NullReferenceException as soon
        /// as it opens an existing zip.
        /// </summary>
        internal static LORVIVIO.Configuration.IBranch Branch
        {
            get;
            set;
        }

        #endregion

        #region Static Member Data

        /// <summary>
        /// Cache from prop RefName to the collision type read from scene XML; it lives for the
        /// whole process, so a repeated RefName skips the scene search. Only successful lookups are
        /// stored, so a RefName that fails is searched and warned about again on each call.
        /// </summary>
        static Dictionary<string, BNDFile.CollisionType> refNameCollisionTypeMap_ = new Dictionary<string, BNDFile.CollisionType>();

        #endregion

        #region Static Controller Methods

        /// <summary>
        /// Keys are the entry's file name without folders or extension, lowercased, e.g.
        /// 'Props/Chair_01.bnd' becomes 'chair_01'. Two entries that reduce to the same key make
        /// Dictionary.Add throw ArgumentException, which none of the catches here handle.
        /// </summary>
        internal static Dictionary<string, BoundObject> LoadAndIndexRawBoundsData(string boundsZipPathname)
        {
            Dictionary<string, BoundObject> indexedBoundsData = new Dictionary<string, BoundObject>();

            using (ZipFile zipFile = ZipFile.Read(boundsZipPathname))
            {
                // EndsWith here is case-sensitive, so an entry ending in '.BND' is not loaded.
                var bndFiles = zipFile.Entries.Where(zfe => zfe.FileName.EndsWith(".bnd"));
                foreach (ZipEntry bndFile in bndFiles)
                {
                    // The stream is sized to the entry's uncompressed length, so Extract fills it
                    // without having to grow it.
                    using (MemoryStream stream = new MemoryStream((int)bndFile.UncompressedSize))
                    {
                        // Each caught failure is logged and skips only that entry; other exception
                        // types escape and abort the whole load.
                        try
                        {
                            bndFile.Extract(stream);
                            // Extract leaves the position at the end of the data; without the
                            // rewind, Load would start reading past everything just written.
                            stream.Seek(0, SeekOrigin.Begin);
                            BNDFile bnd = BNDFile.Load(stream);
                            string bndName = Path.GetFileNameWithoutExtension(bndFile.FileName).ToLower();
                            indexedBoundsData.Add(bndName, bnd.BoundObject);
                        }
                        catch (InvalidDataVersionException ex)
                        {
                            LORVIVIO.Base.Logging.Log.Log__Error("The static bounds data for '{0}' was in an unexpected version ({1}).  Collision data exported from max will not appear in game.", bndFile.FileName, ex.Message);
                        }
                        catch (InvalidDataFormatException ex)
                        {
                            LORVIVIO.Base.Logging.Log.Log__Error("The static bounds data for '{0}' was in an unexpected format ({1}).  Collision data exported from max will not appear in game.", bndFile.FileName, ex.Message);
                        }
                        catch (InvalidCastException ex)
                        {
                            LORVIVIO.Base.Logging.Log.Log__Error("The static bounds data for '{0}' was not in BVH format ({1}).  Collision data exported from max will not appear in game.", bndFile.FileName, ex.Message);
                        }
                    }
                }
            }

            return indexedBoundsData;
        }

        /// <summary>
        /// For each ref object the path is: choose the processed zip, or the export zip if there is
        /// none; open the stream zip named after the map or the collision group; then load the
        /// inner '&lt;RefName&gt;.bnd' and convert it to BVHs grouped by collision type. A missing
        /// outer zip is warned about. A missing stream zip or .bnd entry skips the object without
        /// any log, so it is simply absent from the result.
        /// </summary>
        internal static Dictionary<SceneXml.RefObject, Dictionary<BNDFile.CollisionType, List<BVH>>> LoadAndIndexRefBoundsData(IEnumerable<SceneXml.RefObject> refObjects)
        {
            Dictionary<SceneXml.RefObject, Dictionary<BNDFile.CollisionType, List<BVH>>> refObjectBounds = new Dictionary<SceneXml.RefObject, Dictionary<BNDFile.CollisionType, List<BVH>>>();

            foreach (SceneXml.RefObject refObject in refObjects)
            {
                string mapContainingBoundsPathname;
                // A non-empty processed zip takes priority over the export zip.
                if (string.IsNullOrEmpty(refObject.ProcessedZipPathname))
                {
                    mapContainingBoundsPathname = refObject.ExportZipPathname;
                }
                else
                {
                    mapContainingBoundsPathname = refObject.ProcessedZipPathname;
                }

                if (!File.Exists(mapContainingBoundsPathname))
                {
                    LORVIVIO.Base.Logging.Log.Log__Warning("Unable to bake '{0}' because the zip containing its bounds '{1}' doesn't exist locally.  This means that dependencies have " +
                        "not been grabbed correctly.  This prop may be rendered but will have no collision.", refObject.Name, mapContainingBoundsPathname);
                    continue;
                }

                using (ZipFile outerZip = ZipFile.Read(mapContainingBoundsPathname))
                {
                    // The default stream zip is named after the map zip, e.g. 'x/map01.zip' gives
                    // 'map01.ibd.zip'. A collision group replaces it only when the outer zip
                    // really contains '<group>.ibd.zip'.
                    string streamZipFilename = System.IO.Path.GetFileNameWithoutExtension(mapContainingBoundsPathname) + ".ibd.zip";
                    if(refObject.CollisionGroupName != null)
                    {
                        string collisionGroupStreamZipFilename = refObject.CollisionGroupName + ".ibd.zip";
                        if (outerZip.ContainsEntry(collisionGroupStreamZipFilename))
                        {
                            streamZipFilename = collisionGroupStreamZipFilename;
                        }
                    }

                    // Zips outside the default branch's assets folder (checked case-insensitively
                    // as a path prefix) get the project's map prefix. This runs after the
                    // collision-group choice, so the prefix is applied to whichever name was
                    // chosen.
                    if (!outerZip.Name.StartsWith(Branch.Project.Config.CoreProject.DefaultBranch.Assets, StringComparison.OrdinalIgnoreCase))
                    {
                        streamZipFilename = LORVIVIO.SceneXml.MapExport.MapAsset.AppendMapPrefixIfRequired(Branch.Project, streamZipFilename);
                    }

                    // An absent entry comes back null and the object is skipped; continue still
                    // disposes the open zip through its using block.
                    ZipEntry streamZipEntry = outerZip[streamZipFilename];
                    if (streamZipEntry == null) continue;
                    using (MemoryStream streamZipData = new MemoryStream((int)streamZipEntry.UncompressedSize))
                    {
                        streamZipEntry.Extract(streamZipData);
                        streamZipData.Seek(0, SeekOrigin.Begin);
                        // The inner zip is read straight from memory, so nothing is written to
                        // disk.
                        using (ZipFile innerZip = ZipFile.Read(streamZipData))
                        {
                            string bndFilename = refObject.RefName + ".bnd";
                            ZipEntry bndEntry = innerZip[bndFilename];
                            if (bndEntry == null) continue;
                            using (MemoryStream bndData = new MemoryStream((int)bndEntry.UncompressedSize))
                            {
                                bndEntry.Extract(bndData);
                                bndData.Seek(0, SeekOrigin.Begin);
                                // Only format and version errors are caught here; an
                                // InvalidCastException, which the raw loader handles, would
                                // propagate out of this method.
                                try
                                {
                                    BNDFile bnd = BNDFile.Load(bndData);
                                    // A composite keeps the per-child collision types stored in
                                    // the file; any other bound becomes one BVH filed under the
                                    // type read from scene XML.
                                    if (bnd.BoundObject is Composite)
                                    {
                                        Dictionary<BNDFile.CollisionType, List<BVH>> bvhMap = BoundObjectConverter.CompositeToBVHMap(bnd.BoundObject as Composite);
                                        // Add throws ArgumentException if refObjects yields the
                                        // same RefObject twice.
                                        refObjectBounds.Add(refObject, bvhMap);
                                    }
                                    else
                                    {
                                        BVH bvh = BoundObjectConverter.ToBVH(bnd.BoundObject);
                                        Dictionary<BNDFile.CollisionType, List<BVH>> bvhMap = new Dictionary<BNDFile.CollisionType, List<BVH>>();
                                        BNDFile.CollisionType collisionType = GetCollisionTypeForPropFromSceneXml(refObject);
                                        bvhMap.Add(collisionType, new List<BVH>());
                                        bvhMap[collisionType].Add(bvh);
                                        refObjectBounds.Add(refObject, bvhMap);
                                    }
                                }
                                catch (InvalidDataFormatException ex)
                                {
                                    LORVIVIO.Base.Logging.Log.Log__Warning("Unable to load BND data at '{0}'/'{1}'/'{2}' because of data format error '{3}'.", mapContainingBoundsPathname, streamZipFilename, bndFilename, ex.Message);
                                }
                                catch (InvalidDataVersionException ex)
                                {
                                    LORVIVIO.Base.Logging.Log.Log__Warning("Unable to load BND data at '{0}'/'{1}'/'{2}' because of data version error '{3}'.", mapContainingBoundsPathname, streamZipFilename, bndFilename, ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            return refObjectBounds;
        }

        /// <summary>
        /// Flattens a bound into (collision type, BVH) pairs. A plain BVH gets
        /// objectDefCollisionType; composite children use their own types, and
        /// objectDefCollisionType is then ignored. Non-BVH children and other bound kinds are
        /// warned about and dropped, so the result can be empty.
        /// </summary>
        internal static IEnumerable<Tuple<BNDFile.CollisionType, BVH>> ConvertBoundObjectToBVHPairCollection(string objectName, BoundObject boundObject, BNDFile.CollisionType objectDefCollisionType)
        {
            List<Tuple<BNDFile.CollisionType, BVH>> bvhTuples = new List<Tuple<BNDFile.CollisionType, BVH>>();

            if (boundObject is BVH)
            {
                bvhTuples.Add(new Tuple<BNDFile.CollisionType, BVH>(objectDefCollisionType, (BVH)boundObject));
            }
            else if (boundObject is Composite)
            {
                Composite composite = (Composite)boundObject;
                foreach (CompositeChild composLeaf in composite.Children)
                {
                    if (composLeaf.BoundObject is BVH)
                    {
                        BVH bvh = (BVH)composLeaf.BoundObject;
                        // Moves the child's vertices in place into the parent's space, so the
                        // caller's composite is altered; a second call on the same object would
                        // apply the transform twice.
                        bvh.TransformVerts(composLeaf.BoundToParentTransform);
                        bvhTuples.Add(new Tuple<BNDFile.CollisionType, BVH>(composLeaf.CollisionType, bvh));
                    }
                    else
                    {
                        LORVIVIO.Base.Logging.Log.Log__Warning("Composite bounds for object {0} contains a child that isn't a BVH.  This child will be ignored.", objectName);
                    }
                }
            }
            else
            {
                LORVIVIO.Base.Logging.Log.Log__Warning("Bounds for object {0} is neither BVH nor composite.  These bounds will be ignored.", objectName);
            }
            return bvhTuples.ToArray();
        }

        /// <summary>
        /// Scene data used to look up prop collision types; if it is unset, the resulting
        /// NullReferenceException is caught by the lookup and the fallback type is used.
        /// </summary>
        internal static LORVIVIO.SceneXml.SceneCollection SceneCollection
        {
            get;
            set;
        }
        /// <summary>
        /// Reads the collision type from the first child of the prop's scene object whose attribute
        /// class is 'gta collision'. The scene is chosen by the export zip's name, even when a
        /// processed zip supplied the bounds.
        /// </summary>
        static BNDFile.CollisionType GetCollisionTypeForPropFromSceneXml(SceneXml.RefObject refObject)
        {
            if (refNameCollisionTypeMap_.ContainsKey(refObject.RefName))
            {
                return refNameCollisionTypeMap_[refObject.RefName];
            }

            // Any failure lands in the catch, for example a scene or object that cannot be found,
            // or First finding no collision child.
            try
            {
                string mapName = Path.GetFileNameWithoutExtension(refObject.ExportZipPathname);
                LORVIVIO.SceneXml.Scene mapScene = SceneCollection.GetScene(mapName);
                LORVIVIO.SceneXml.TargetObjectDef propObjectDef = mapScene.FindObject(refObject.RefName);
                LORVIVIO.SceneXml.TargetObjectDef collisionChildObjectDef = propObjectDef.Children.First(childObjectDef => childObjectDef.AttributeClass == "gta collision");
                BNDFile.CollisionType collisionType = SceneXml.SceneXmlUtilities.GetObjectRefCollisionType(collisionChildObjectDef);
                refNameCollisionTypeMap_.Add(refObject.RefName, collisionType);
                return collisionType;
            }
            catch(Exception)
            {
                LORVIVIO.Base.Logging.Log.Log__Warning("Unable to look up collision type for {0}.  Assuming default collision type.", refObject.Name);
                // The fallback is logged but not cached.
                return (BNDFile.CollisionType)227;
            }
        }

        #endregion
    }
}
