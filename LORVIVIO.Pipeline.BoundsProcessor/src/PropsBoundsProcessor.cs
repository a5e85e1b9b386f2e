/*
 * Turns collision from a props scene into per-group bounds dictionaries, writes each dictionary to
 * its own subdirectory, and packs per-drawable bound files into copies of the drawable zips.
 * LoadSceneBounds fills propsBoundsMap_ and staticPropObjectNames_ from the raw bounds zip.
 * ProcessAndSerialise then reads both, switching large static props to BVH before serialising.
 * PackDrawableBounds works on the input directory's transformed_drawables folder. The steps are
 * called in that order on one instance, since later steps read the state that earlier ones build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.BoundsProcessor.SceneXml;
using LORVIVIO.SceneXml.MapExport;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    internal class PropsBoundsProcessor
    {
        #region Members

        /// <summary>
        /// Name of the scene currently being processed.
        /// </summary>
        private string sceneName_;

        /// <summary>
        /// Current project we're processing for.
        /// </summary>
        private IProject project_;

        /// <summary>
        /// Dictionary of all prop group bounds (prop group name => BoundsDictionary)
        /// </summary>
        private Dictionary<string, IndexedBoundsDictionary> propsBoundsMap_;

        /// <summary>
        /// Set of all static prop object names
        /// </summary>
        private SortedSet<string> staticPropObjectNames_;

        #endregion

        #region Constructors

        internal PropsBoundsProcessor(IProject project, String sceneName)
        {
            this.sceneName_ = sceneName;
            this.propsBoundsMap_ = new Dictionary<string, IndexedBoundsDictionary>();
            this.staticPropObjectNames_ = new SortedSet<string>();
            this.project_ = project;
        }

        #endregion

        #region Internal Methods

        internal void LoadSceneBounds(IEnumerable<CollisionObject> collisionObjects, String boundsZipPathname)
        {
            // A null or empty pathname leaves both collections empty, so the later steps have no
            // dictionaries to serialise.
            if (String.IsNullOrEmpty(boundsZipPathname))
            {
                Log.Log__Message("There were no bounds files to load");
                return;
            }

            Dictionary<string, BoundObject> boundObjects = BoundsLoader.LoadAndIndexRawBoundsData(boundsZipPathname);

            //
            // Process gathered data
            // - loop through all collision objects found in the drawable hierarchy
            //   for each find matching imported bounds (by case-insensitive name comparison)
            //   sort and add to finished dictionary alongside mapping to drawable name
            foreach (CollisionObject collisionObject in collisionObjects)
            {
                // Linear case-insensitive scan over the raw bounds; with no match, FirstOrDefault
                // returns a default pair whose null Key is caught below.
                KeyValuePair<String, BoundObject> kvp = boundObjects.FirstOrDefault(
                    pair => string.Equals(collisionObject.Name, pair.Key, StringComparison.CurrentCultureIgnoreCase));

                if (String.IsNullOrEmpty(kvp.Key))
	            {
                    Log.Log__Warning("Unable to look up bounds for node '{0}'.  This means the exported data and scene XML are out of sync.  Collision data exported from max will not appear in game.", collisionObject.Name);
                    continue;
                }

                // The checks run in this order, and a node is reported only under the first one it
                // fails: its parent must be an object, must have a name, and must be neither a
                // fragment nor part of an LOD hierarchy.
                if (!collisionObject.ParentIsObject)
	            {
                    Log.Log__Message("Skipping collision for node '{0}'.  This node's parent is not an object.", collisionObject.Name);
                    continue;
                }

                if (String.IsNullOrEmpty(collisionObject.ParentName))
                {
                    Log.Log__Message("Skipping collision for node '{0}'.  This node's parent is invalid.", collisionObject.Name);
                    continue;
                }

                if (collisionObject.ParentIsFragment)
                {
                    Log.Log__Message("Skipping collision for node '{0}'.  This node's parent is a fragment.", collisionObject.Name);
                    continue;
                }

                if (collisionObject.ParentIsPartOfLOD)
                {
                    Log.Log__Message("Skipping collision for node '{0}'. This node's parent is part of an LOD hierarchy.", collisionObject.Name);
                    continue;
                }

                // Prop group names can come from an attribute of the export container (i.e. the collision group)
                // or from the scene name if the attribute is not present for this object.
                String parentName = sceneName_;
                // Example: a node with CollisionGroupName v_seating goes into the v_seating
                // dictionary; with no group name it goes into the dictionary named after the
                // scene.
                if (!String.IsNullOrEmpty(collisionObject.CollisionGroupName))
                    parentName = collisionObject.CollisionGroupName;

                if (!propsBoundsMap_.ContainsKey(parentName))
                    propsBoundsMap_.Add(parentName, new IndexedBoundsDictionary());

                // Extract relevant BVH and add/transform into new dictionary
                IEnumerable<Tuple<LORVIVIO.Bounds.BNDFile.CollisionType, BVH>> bvhs = BoundsLoader.ConvertBoundObjectToBVHPairCollection(kvp.Key, kvp.Value, collisionObject.CollisionType);
                foreach (Tuple<LORVIVIO.Bounds.BNDFile.CollisionType, BVH> t in bvhs)
                {
                    // Vertices are moved into the parent's space and stored under the parent's
                    // name, so all collision nodes of one prop share a single key.
                    t.Item2.TransformVerts(collisionObject.WorldToParentTransformMatrix);
                    // Every entry starts as discrete primitives; ProcessAndSerialise may later
                    // switch static ones to BVH.
                    propsBoundsMap_[parentName].AddBVH(collisionObject.ParentName, 
                        t.Item1, t.Item2, IndexedBounds.SerialisationOptions.AsDiscretePrimitives);
                }

                // The set drops duplicate names, so a static prop with several collision nodes is
                // listed once.
                if (!collisionObject.ParentIsDynamic)
                    staticPropObjectNames_.Add(collisionObject.ParentName);
            }

            // The count is the number of raw bounds in the zip, not the number of matched
            // collision objects.
            Log.Log__Message("Loaded {0} bounds files from '{1}'.", boundObjects.Count, boundsZipPathname);
        }
        
        internal void ProcessAndSerialise(String outputDirectory, String inputDirectory)
        {
            Log.Log__Message(
                "Processing bounds for {0} physics dictionaries", 
                this.propsBoundsMap_.Count);

            foreach (KeyValuePair<String, IndexedBoundsDictionary> bounds in this.propsBoundsMap_)
            {
                IndexedBoundsDictionary dictionary = bounds.Value;
                // Setting SerialisationOption changes the stored value, not the dictionary, so
                // enumerating Keys is not disturbed.
                foreach (String key in dictionary.Keys)
                {
                    if (this.staticPropObjectNames_.Contains(key))
                    {
                        IndexedBounds ib = dictionary[key];
                        // Both limits must be exceeded. Example: with limits of 100 volume and 500
                        // primitives, a static prop of volume 150 with 400 primitives stays
                        // discrete, while 150 with 600 becomes BVH. Dynamic props never switch.
                        if (ib.Volume > Config.TheConfig.Options.MaxNonBVHPropVolume &&
                            ib.NumPrimitives > Config.TheConfig.Options.MaxNonBVHPropPrimitiveCount)
                        {
                            ib.SerialisationOption = IndexedBounds.SerialisationOptions.AsBVH;
                        }
                    }
                }
            }

            // Serialise all processed bounds (in format localDictionaryOutput_ + drawable)
            String inputTransformedDrawablesDirectory = null;
            // The literal string null is treated like an absent input directory, leaving the
            // secondary directory null.
            if (!String.IsNullOrEmpty(inputDirectory) && String.Compare(inputDirectory, "null") != 0)
            {
                inputTransformedDrawablesDirectory = Path.Combine(inputDirectory, "transformed_drawables");
                if (!Directory.Exists(inputTransformedDrawablesDirectory))
                {
                    // A missing folder is only logged, and its path is still passed on to
                    // serialisation.
                    Log.Log__Error("Missing secondary bounds directory {0}", inputTransformedDrawablesDirectory);
                }
            }
            
            foreach (KeyValuePair<String, IndexedBoundsDictionary> bounds in this.propsBoundsMap_)
            {
                Log.Log__Message("Processing bounds for physics dictionary '{0}'", bounds.Key);

                // Each group gets a subdirectory named after it, which ProcessMap later archives
                // as one .ibd.zip when archiving is on.
                String dictionaryOutputDirectory = Path.Combine(outputDirectory, bounds.Key);
                Directory.CreateDirectory(dictionaryOutputDirectory);
                bounds.Value.ProcessAndSerialise(this.project_, 
                    dictionaryOutputDirectory, inputTransformedDrawablesDirectory);
            }
        }

        internal void PackDrawableBounds(String outputDirectory, String inputDirectory, String drawableListString)
        {
            // Either argument equal to the string null turns this into a no-op, matching the
            // sentinel used in ProcessAndSerialise.
            if (String.Equals(inputDirectory, "null") || String.Equals(drawableListString, "null"))
            {
                return;
            }

            // Example: a.idr.zip;;b.idr.zip gives two entries, because RemoveEmptyEntries drops
            // the empty one.
            IList<String> drawableList = drawableListString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            String transformedDrawablesDirectory = Path.Combine(inputDirectory, "transformed_drawables");
            if (!Directory.Exists(transformedDrawablesDirectory))
            {
                // Created up front so that both the plain copy and the packed save below have a
                // target folder.
                Directory.CreateDirectory(transformedDrawablesDirectory);
            }

            if (drawableList.Count > 0)
            {
                foreach (String file in drawableList)
                {
                    String drawableName = null;
                    // Only names ending in .idr.zip lose that suffix; any other name leaves
                    // drawableName null before prefixing.
                    if (file.EndsWith(".idr.zip"))
                    {
                        drawableName = file.Replace(".idr.zip", "");
                    }

                    String drawablePath = Path.Combine(inputDirectory, file);
                    String transformedDrawablePath = Path.Combine(transformedDrawablesDirectory, file);

                    // If we apply a map section prefix then we may "correct" the
                    // name to match the .zip file.
                    drawableName = LORVIVIO.SceneXml.MapExport.MapAsset.AppendMapPrefixIfRequired(project_, drawableName);
                    // The bound is looked up as the prefixed drawable name plus .bnd, so a.idr.zip
                    // is paired with a.bnd after any map prefix is applied.
                    String boundPath = Path.Combine(transformedDrawablesDirectory, String.Format("{0}.bnd", drawableName));
                    if (File.Exists(drawablePath))
                    {
                        if (!File.Exists(boundPath))
                        {
                            // no bounds to pack, just copy from input to output
                            Log.Log__Message("Drawable doesn't have a bound to pack '{0}'", drawablePath);
                            // Without a bound, the drawable is copied unchanged, overwriting any
                            // earlier copy.
                            File.Copy(drawablePath, transformedDrawablePath, true);
                        }
                        else
                        {
                            PackDrawableBound(drawablePath, transformedDrawablePath, boundPath);
                        }
                    }
                    else
                    {
                        Log.Log__Warning("Couldn't find drawable to pack bounds '{0}'", file);
                    }
                }
                // Delete leftover bounds from transformed drawable directory
                DirectoryInfo info = new DirectoryInfo(transformedDrawablesDirectory);
                // Every .bnd is removed afterwards, leaving only drawables in the folder; this
                // runs only when the list has entries.
                info.GetFiles("*.bnd").ToList().ForEach(file => file.Delete());
            }
        }

        internal void PackDrawableBound(String drawablePath, String transformedDrawablePath, String boundPath)
        {
            Log.Log__Message("Packing bounds for '{0}' with bound file {1}", 
                transformedDrawablePath, boundPath);
            // The source zip is read and the bound is added to it in memory. Saving to
            // transformedDrawablePath writes the packed copy there, with the bound at the archive
            // root.
            using (ZipFile file = ZipFile.Read(drawablePath))
            {
                try
                {
                    file.AddFile(boundPath, "");
                    file.Save(transformedDrawablePath);
                }
                catch (Exception ex)
                {
                    // Failures are logged as errors, so a failed pack fails the run.
                    Log.Log__Error("Error packing bounds for '{0}' with {1}\nException: {2}",
                        drawablePath, boundPath, ex.Message);
                }
            }
        }
        #endregion
    }
}
