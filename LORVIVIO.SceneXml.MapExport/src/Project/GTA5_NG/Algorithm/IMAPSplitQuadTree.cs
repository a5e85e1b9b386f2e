/*
 * Splits an IMAP container into several streamable containers by position, using a quad tree over
 * the 2D footprint of its entities. Entities are first collapsed to their LOD roots by
 * SplitUtils.RepackageContainer, and those roots are inserted into the tree. The tree splits any
 * node whose weighted count exceeds the upper limit, then merges low-count nodes against the 280
 * to 520 target range. Each non-empty node becomes a container named prefix_n, filled by expanding
 * its roots back into the descendants whose stream mode matches the requested one. Car generators
 * from the input container then go to the first output container whose streaming box holds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.XPath;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using LORVIVIO.Model.Map;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport.Algorithm;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Algorithm
{
    /// <summary>
    /// Split algorithm using a quad tree over the container's entity extents.
    /// </summary>
    public class IMAPSplitQuadTree :
        IIMAPSplitAlgorithm<IMAPContainer>
    {
        /// <summary>
        /// Target range for the weighted entity count of one output container. SplitCallback splits
        /// nodes above the upper limit, and both limits are passed to the tree's merge step.
        /// </summary>
        private static readonly int targetImapEntityCountLowerLimit_ = 280;
        private static readonly int targetImapEntityCountUpperLimit_ = 520;

        static readonly string invalidCarGenErrorDevstarLink_ =
            "https://wiki.example/index.php/Map_Export_Errors#Car_Generator_invalid_IMAP_Container";

        #region Implementation of IIMAPSplitAlgorithm
        public void Split(String prefix, IMAPContainer container,
                          out List<IMAPContainer> containers,
                          bool warnMissingCarGens, Entity.StreamModeType streamMode)
        {
            IMAPContainer repackContainer;
            // Works on a flattened copy whose entities are LOD roots, so a root and its
            // descendants fall into one tree node together and are only expanded after splitting.
            SplitUtils.RepackageContainer(container, out repackContainer);

            // The tree covers the 2D extent of the repacked container's entity bounding box, and
            // SplitCallback decides whether a node splits.
            QuadTree<EntityNode> qt = new QuadTree<EntityNode>(new BoundingBox2f(repackContainer.EntityBoundingBox),
                SplitCallback);
            foreach (Entity e in repackContainer.Entities)
            {
                switch (e.Object.LODLevel)
                {
                    case ObjectDef.LodLevel.HD:
                    case ObjectDef.LodLevel.LOD:
                    case ObjectDef.LodLevel.SLOD1:
                    case ObjectDef.LodLevel.ORPHANHD:
                        qt.Insert(new EntityNode(e), 0);
                        break;
                    // SLOD2, SLOD3 and any other level are logged and kept out of the tree, so
                    // their entities reach no output container.
                    case ObjectDef.LodLevel.SLOD2:
                    case ObjectDef.LodLevel.SLOD3:
                    default:
                        Log.Log__Error("Internal error; entity {0} (lodlevel: {1}) should not be in lodObjects.",
                            e.Object.Name, e.Object.LODLevel);
                        break;
                }
            }

            // Merging is weighed with the subtree count, so a node counts everything below it
            // rather than only its own contents.
            qt.MergeLowValueNodes(GetNodeEntityCountRecursive, targetImapEntityCountLowerLimit_, targetImapEntityCountUpperLimit_);

            //iterate over each node in the quadtree finding streamable nodes
            List<IMAPContainer> streamableContainers = new List<IMAPContainer>();
            // Increments only for non-empty nodes, so names run prefix_0, prefix_1 and so on
            // without gaps.
            uint n = 0;
            qt.ForEach(node =>
            {
                if (node.Contents.Count > 0)
                {
                    Log.Log__Message("Stream entity container: {0}_{1} containing {2} entities.", prefix, n, node.Contents.Count);
                    IMAPContainer imap = new IMAPContainer(String.Format("{0}_{1}", prefix, n));
                    foreach (EntityNode en in node.Contents)
                    {
                        switch (en.Entity.Object.LODLevel)
                        {
                            case ObjectDef.LodLevel.SLOD1:
                                foreach (Entity e in en.Entity.Children)
                                {

                                    // An SLOD1 entry expands two levels: LOD children with their
                                    // own children add those grandchildren that match the requested
                                    // stream mode.
                                    if (e.Children.Count > 0) // Add the HD children of each LOD, if they exist.
                                        foreach (Entity c in e.Children)
                                        {
                                            if (streamMode == c.StreamMode)
                                                imap.AddEntity(c);
                                        }
                                    else if (e.Object.LODLevel == ObjectDef.LodLevel.HD) // Otherwise add the entity only if its HD.
                                    {
                                        if (streamMode == e.StreamMode)
                                            imap.AddEntity(e);
                                    }
                                }
                                break;
                            // LOD roots, and SLOD3 or SLOD4 ones, contribute only their direct
                            // children that match the stream mode. The root itself is not added.
                            case ObjectDef.LodLevel.LOD:
                            case ObjectDef.LodLevel.SLOD3:
                            case ObjectDef.LodLevel.SLOD4:
                                foreach (Entity e in en.Entity.Children)
                                {
                                    if (streamMode == e.StreamMode)
                                    {
                                        imap.AddEntity(e);
                                    }
                                }
                                break;
                            // An orphan HD has no LOD parent, so the root itself is the streamable
                            // entity.
                            case ObjectDef.LodLevel.ORPHANHD:
                                if (streamMode == en.Entity.StreamMode)
                                {
                                    imap.AddEntity(en.Entity);
                                }
                                break;
                            // HD roots come from repacking HD entities that have no parent, and
                            // they add nothing to the container.
                            case ObjectDef.LodLevel.HD:
                                break;
                            default:
                                //ignore, this is an error and if they are not added it will show up
                                //in the next step.
                                break;
                        }
                    }

                    // The container is kept even when the stream-mode filter left it with no
                    // entities.
                    streamableContainers.Add(imap);
                    n++;
                }
            });

            // Car generators come from the original container, not the repacked one.
            List<CarGen> CarGens = new List<CarGen>(container.CarGens);
            foreach (CarGen cargen in CarGens)
            {
                // The break gives each generator to at most one container: the first, in tree
                // order, whose streaming box contains its position.
                foreach (IMAPContainer imap in streamableContainers)
                {
                    if (imap.StreamingBoundingBox.Contains(cargen.Object.NodeTransform.Translation, true))
                    {
                        imap.AddCarGen(cargen);
                        cargen.HasContainer = true;
                        break;
                    }
                }

                // Unplaced generators end up in no output container, and the warning is logged
                // only when the caller asks for it.
                if (!cargen.HasContainer)
                {
                    if (warnMissingCarGens)
                    {
                        Log.Log__WarningCtx(cargen.Object.Name,
                            "CarGen {0} at {1} does not have a valid IMAP container.  " +
                            "Is it near any existing instances?  " +
                            "See {2} for more information.",
                            cargen.Object.Name,
                            cargen.Object.NodeTransform.Translation,
                            invalidCarGenErrorDevstarLink_);
                    }
                }
            }

            containers = streamableContainers;
        }

        #endregion // Implementation of IIMAPSplitAlgorithm

        #region Quad Tree Callback Methods
        /// <summary>
        /// Split a node while its entity count is above the upper limit.
        /// </summary>
        private QuadTree<EntityNode>.Operation SplitCallback(QuadTreeNode<EntityNode> node)
        {
            // Uses this node's own contents, not its subtree. For example, a weighted count of 600
            // returns Split, while 520 returns Children.
            int entityCount = GetNodeEntityCount(node);
            if (entityCount > targetImapEntityCountUpperLimit_)
                return (QuadTree<EntityNode>.Operation.Split);
            else
                return (QuadTree<EntityNode>.Operation.Children);
        }
        #endregion // QuadTree Callback methods

        #region Private Methods
        /// <summary>
        /// Gets the entity count for the contents of the provided node.
        /// </summary>
        internal int GetNodeEntityCount(QuadTreeNode<EntityNode> node)
        {
            int cnt = 0;
            foreach (EntityNode en in node.Contents)
            {
                // A root with LOD children weighs its number of LOD children instead of 1. For
                // example, an SLOD1 with 3 LOD children plus one orphan HD gives 4.
                if (en.Entity.Object.HasLODChildren())
                {
                    cnt += en.Entity.Object.LOD.Children.Length;
                }
                else
                {
                    cnt++;
                }
            }
            return (cnt);
        }

        /// <summary>
        /// Gets the entity count for the subtree of the provided node.
        /// </summary>
        internal int GetNodeEntityCountRecursive(QuadTreeNode<EntityNode> node)
        {
            int cnt = 0;
            // Same weighting as GetNodeEntityCount, but over the contents of the node and all of
            // its descendants.
            foreach (EntityNode en in node.SubTreeContents)
            {
                if (en.Entity.Object.HasLODChildren())
                {
                    cnt += en.Entity.Object.LOD.Children.Length;
                }
                else
                {
                    cnt++;
                }
            }
            return (cnt);
        }
        #endregion // Private 
    }

} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Algorithm namespace
