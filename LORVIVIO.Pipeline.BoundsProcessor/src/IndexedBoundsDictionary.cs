/*
 * Keeps one IndexedBounds per output bound name, routes incoming BVHs to it, and writes each entry
 * out as a .bnd file. Transform affects the written files only if it is called before
 * ProcessAndSerialise.
 */
using System;
using System.Collections.Generic;

using LORVIVIO.Configuration;
using LORVIVIO.Bounds;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    internal class IndexedBoundsDictionary
    {
        #region Member Data

        Dictionary<string, IndexedBounds> boundsMap_;

        #endregion

        #region Constructor

        internal IndexedBoundsDictionary()
        {
            boundsMap_ = new Dictionary<string, IndexedBounds>();
        }

        #endregion

        #region Properties

        internal IEnumerable<string> Keys
        {
            get { return boundsMap_.Keys; }
        }

        internal IEnumerable<IndexedBounds> Values
        {
            get { return boundsMap_.Values; }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name that was never added.
        /// </summary>
        internal IndexedBounds this[string entryName]
        {
            get { return boundsMap_[entryName]; }
        }

        #endregion

        #region Controller Methods

        /// <summary>
        /// The serialisation option counts only when the entry is first created; later calls for
        /// the same name keep the original option. Each entry gets a BVH as soon as it exists, so
        /// Process never sees an empty entry here.
        /// </summary>
        internal void AddBVH(string entryName, BNDFile.CollisionType collisionType, BVH bvh, IndexedBounds.SerialisationOptions serialisationOptions)
        {
            if (!boundsMap_.ContainsKey(entryName))
            {
                boundsMap_.Add(entryName, new IndexedBounds(serialisationOptions));
            }

            boundsMap_[entryName].AddBVH(collisionType, bvh);
        }

        /// <summary>
        /// Each entry is written as '&lt;key&gt;.bnd' in outputDirectory. With a non-empty
        /// secondaryPath, the same bound is also saved there under the key, with the project's map
        /// prefix added where required. Process runs once per entry, and both files come from that
        /// one result.
        /// </summary>
        internal void ProcessAndSerialise(IProject project, string outputDirectory, string secondaryPath = null)
        {
            foreach (var boundsTuple in boundsMap_)
            {
                BoundObject boundObject = boundsTuple.Value.Process();
                string outBndFilename = System.IO.Path.Combine(outputDirectory, String.Format("{0}.bnd", boundsTuple.Key));
                boundObject.Save(outBndFilename);

                if (!String.IsNullOrEmpty(secondaryPath))
                {
                    string pathAdjustedForMapPrefix = LORVIVIO.SceneXml.MapExport.MapAsset.AppendMapPrefixIfRequired(project, boundsTuple.Key);
                    outBndFilename = System.IO.Path.Combine(secondaryPath, String.Format("{0}.bnd", pathAdjustedForMapPrefix));
                    boundObject.Save(outBndFilename);
                }
            }
        }

        internal void Transform(Matrix34f transformationMatrix)
        {
            foreach (KeyValuePair<string, IndexedBounds> kvp in boundsMap_)
            {
                kvp.Value.Transform(transformationMatrix);
            }
        }

        #endregion
    }
}
