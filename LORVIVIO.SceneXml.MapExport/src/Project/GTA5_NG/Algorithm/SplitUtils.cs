using System;
using System.Collections.Generic;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;
using LORVIVIO.SceneXml.MapExport.Framework;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;
using Ionic.Zip;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Algorithm
{
    /// <summary>
    /// Helpers that reshape a container before splitting.
    /// </summary>
    internal static class SplitUtils
    {
        /// <summary>
        /// Modifies a Imap.Container in to a flat list of targetobjdefs objects
        /// </summary>
        /// <param name="inputContainer"></param>
        /// <param name="outputContainer"></param>
        internal static void RepackageIMAPContainerEntities(IMAPContainer inputContainer, out List<TargetObjectDef> outputContainer)
        {
            // Only the object definitions are kept; the entity wrappers are not part of the output
            // list.
            outputContainer = new List<TargetObjectDef>();
            foreach (Entity obj in inputContainer.Entities)
            {
                outputContainer.Add(obj.Object);
            }
        }

        /// <summary>
        /// Modifies a Imap.Container to a new Container which will flatten each entity in to a single
        /// root entity. Common practice is to run this just before passing to the quadtree, so the
        /// we just operate on a single entity at the root level and can decide after the splitting 
        /// whether it needs its children or not depending on whether or not its in the same stream
        /// container as its children. If we didn't use this aproach we would have to choose whether
        /// all the children of a entity in the same inst file should be in the same stream container
        /// which would lead the the intance limit being reached sometimes prematurely
        /// </summary>
        /// <param name="inputContainer"></param>
        /// <param name="outputContainer"></param>
        internal static void RepackageContainer(IMAPContainer inputContainer, out IMAPContainer outputContainer)
        {
            // The output is a new container; the input's entities are added to it, not copied.
            outputContainer = new IMAPContainer();
            fwEntityDef_eLodTypes lodtype;
            foreach (Entity e in inputContainer.Entities)
            {
                lodtype = LodLevel.Get(e);
                switch (lodtype)
                {
                    case fwEntityDef_eLodTypes.LODTYPES_DEPTH_HD:
                        // Each HD child with a parent is replaced by that parent, added once
                        // however many HD siblings share it.
                        if (e.Parent != null) //ignore root objects with no parent
                        {
                            if (!outputContainer.ContainsEntity(e.Parent)) // if its the first HD child of the lodlevel add it
                            {
                                outputContainer.AddEntity(e.Parent);
                            }
                        }
                        else if (!outputContainer.ContainsEntity(e)) // else if there is no parent it has to be the root update
                        {
                            outputContainer.AddEntity(e);
                        }
                        break;
                    // Only HD and orphan HD types contribute; every other LOD type is dropped by
                    // the switch.
                    case fwEntityDef_eLodTypes.LODTYPES_DEPTH_ORPHANHD: // ignore any other lods
                        // Orphans are added without a duplicate check, so a repeated orphan in the
                        // input appears twice.
                        outputContainer.AddEntity(e);
                        break;
                }
            }
        }
    }
}
