using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml.MapExport.Algorithm;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Algorithm;
using LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5.Algorithm
{
    /// <summary>
    /// GTA V naive IMAP splitting algorithm.
    /// </summary>
    /// <remarks>
    /// This algorithm does not split; a non-empty container is returned as it is.
    /// </remarks>
    /// 
    public class IMAPSplitNaive : IIMAPSplitAlgorithm< IMAPContainer >
    {
        #region External References



        #endregion // External References

        #region Constants and Statics
        /// <summary>
        /// Neither limit is used by this algorithm.
        /// </summary>
        private const int MAXIMUM_ENTITIES_PER_FILE = 450;
        private const int MINIMUM_ENTITIES_PER_FILE = 50;

        #endregion

        #region Members


        #endregion // Members

        #region Shared Methods

        #endregion // Shared Methods

        #region Interface IIMAPSplitAlgorithm Implementation 

        /// <summary>
        /// Split an IMAP container into containers with streamable content.
        /// </summary>
        /// <param name="prefix">prefix that new containers are created with</param>
        /// <param name="container">container to split</param>
        /// <param name="containers">resulting split containers</param>
        public void Split(string prefix, IMAPContainer container, out List<IMAPContainer> containers, bool warnMissingCarGens, Entity.StreamModeType streamMode )
        {
            containers = new List<IMAPContainer>();

            // An empty input yields an empty list; otherwise the input container itself is
            // returned unchanged.
            if (container.Entities.Count == 0) return;

            containers.Add(container);
        }
        #endregion // Interface IIMAPSplitAlgorithm Implementation

        #region Internal Methods

        #endregion // Internal Methods

        #region Helper Methods
        #endregion // Helper Methods

    } // IMAPSplitNaive class

    /// <summary>
    /// GTA IV IMAP splitting algorithm.
    /// </summary>
    /// <remarks>
    /// This IMAP splitting algorithm is based on a simple quad tree.
    /// </remarks>
    public class IMAPSplitQuadTree :
        IIMAPSplitAlgorithm<IMAPContainer>
    {
        #region Private Constants

        private static readonly int targetImapEntityCountLowerLimit_ = 280;
        private static readonly int targetImapEntityCountUpperLimit_ = 520;
        private static readonly String invalidCarGenErrorDevstarLink_ = "https://wiki.example/index.php/Map_Export_Errors#Car_Generator_invalid_IMAP_Container";

        #endregion

        #region Interface IIMAPSplitAlgorithm Implementation 

        /// <summary>
        /// Split an IMAP container into containers with streamable content.
        /// </summary>
        /// <param name="prefix">prefix that new containers are created with</param>
        /// <param name="container">container to split</param>
        /// <param name="containers">resulting split containers</param>
        public void Split( String prefix, 
                            IMAPContainer container, 
                            out List<IMAPContainer> containers, 
                            bool warnMissingCarGens,
                            Entity.StreamModeType streamMode )
        {
            
            // Never used after this point. With 1000 entities it would be ceil(1000/520) = 3.
            int numberOfSplits = (int)Math.Ceiling((float)container.Entities.Count / (float)targetImapEntityCountUpperLimit_);
            List<IMAPContainer> streamableContainers = new List<IMAPContainer>();
            IMAPContainer repackagedContainer;
         // The tree is built from the repackaged container, where each HD child is replaced by its
         // LOD parent. The output containers are later filled with the children of those parents.
         SplitUtils.RepackageContainer(container, out repackagedContainer);
            // Create our quad tree with our string named root bounding box
            QuadTree<EntityNode> quadTree =
                new QuadTree<EntityNode>(new LORVIVIO.Base.Math.BoundingBox2f(repackagedContainer.EntityBoundingBox), SplitCallback);
            foreach (Entity entity in repackagedContainer.Entities)
            {
                switch (entity.Object.LODLevel)
                {
                    case ObjectDef.LodLevel.HD:
                    case ObjectDef.LodLevel.LOD:
                    case ObjectDef.LodLevel.SLOD1:
                    case ObjectDef.LodLevel.ORPHANHD:
                        // Insert a new static entity node; this is our leaf node 
                        quadTree.Insert(new EntityNode(entity), 0);
                        break;

                    case ObjectDef.LodLevel.SLOD2:
                    case ObjectDef.LodLevel.SLOD3:
                    default:
                        // SLOD2 and SLOD3 entities are not expected after repackaging; they are
                        // logged and left out of the tree.
                        Log.Log__Error("Internal error; entity {0} (lodlevel: {1}) should not be in lodObjects.", entity.Object.Name, entity.Object.LODLevel);
                        break;

                }
            }
            
            // Run our merging code to balance the quad tree contents
           quadTree.MergeLowValueNodes(
              GetNodeEntityCountRecursive, 
              targetImapEntityCountLowerLimit_, 
               targetImapEntityCountUpperLimit_
            );

            // Callback function used to process a node in the quad tree
            Int32 n = 0;
            // n only advances for non-empty nodes, so container names run _0, _1 and so on without
            // gaps.
            quadTree.ForEach(node =>
            {
                // Skip the empty nodes as we don't want to do anything with those
                if (node.Contents.Count == 0)
                    return;

                // Create our new LOD container
                Log.Log__Message("Stream entity container: {0}_{1} containing {2} entities.", prefix, n, node.Contents.Count);
                IMAPContainer lodContainer = new IMAPContainer(String.Format("{0}_{1}", prefix, n));

                // Add the nodes LOD instance to the LOD container
                foreach (EntityNode node2 in node.Contents)
                {
                    switch (node2.Entity.Object.LODLevel)
                    {
                        case ObjectDef.LodLevel.SLOD1:
                            foreach (Entity child in node2.Entity.Children)
                            {
                                // A child that has children of its own adds those that match the
                                // requested stream mode, with no check on LOD level. A child with
                                // no children is added only if it is HD and matches the requested
                                // stream mode.
                                if (child.Children.Count > 0)
                                {
                                    foreach (Entity child2 in child.Children)
                                    {
                                        if (streamMode == child2.StreamMode)
                                            lodContainer.AddEntity(child2);
                                    }
                                }
                                else if (child.Object.LODLevel == ObjectDef.LodLevel.HD && streamMode == child.StreamMode)
                                {
                                    lodContainer.AddEntity(child);
                                }
                            }
                            break;

                        case ObjectDef.LodLevel.LOD:
                        case ObjectDef.LodLevel.SLOD3:
                        case ObjectDef.LodLevel.SLOD4:
                            foreach (Entity child in node2.Entity.Children)
                            {
                                if (streamMode == child.StreamMode)
                                {
                                    lodContainer.AddEntity(child);
                                }
                            }
                            break;

                        // HD entities placed in the tree are matched by no case here, so they add
                        // nothing.
                        case ObjectDef.LodLevel.ORPHANHD:
                            if (streamMode == node2.Entity.StreamMode)
                            {
                                lodContainer.AddEntity(node2.Entity);
                            }
                            break;
                    }
                }

                // Add our container to our queue so we can return it later
                streamableContainers.Add(lodContainer);
                ++n;
            });

            //Add car gen entities to the imap container associated with the node they are contained in

            List<CarGen> carGens = new List<CarGen>(container.CarGens);
            int numCarGensAdded = 0;
                foreach (CarGen cargen in carGens)
                {
                    foreach (IMAPContainer imapContainer in streamableContainers)
                    {
                        // Each car generator goes to the first container whose streaming box holds
                        // its position. HasContainer is set on the shared CarGen object, so it
                        // also counts for later calls.
                        if (imapContainer.StreamingBoundingBox.Contains(cargen.Object.NodeTransform.Translation, false))
                        {
                            imapContainer.AddCarGen(cargen);
                            cargen.HasContainer = true;
                             ++numCarGensAdded;
                             break;
                         }
                    }

                    // A car generator left without a container is dropped from the output; it is
                    // only warned about, and only when warnMissingCarGens is set.
                    if (!cargen.HasContainer)
                    {
                        if (warnMissingCarGens)
                        {
                            Log.Log__WarningCtx(cargen.Object.Name, "CarGen {0} at {1} does not have a valid IMAP container.  Is it near any existing instances?  See {2} for more information.",
                                cargen.Object.Name, cargen.Object.NodeTransform.Translation, invalidCarGenErrorDevstarLink_);
                        }
                    }
                }

            // The summed count is never read.
            int numberOfEntitiesAfterQuadTreeSplit = 0;
            foreach (IMAPContainer container2 in streamableContainers)
            {
                numberOfEntitiesAfterQuadTreeSplit += container2.Entities.Count;
            }

          
            // Return output containers
            containers = streamableContainers;

           
        }
        #endregion // Interface IIMAPSplitAlgorithm Implementation

        #region Callback Methods

        /// <summary>
        /// Split Filter Callback
        /// </summary>
        /// <param name="node">Node to test for split ability.</param>
        /// <returns>True iff node is split-able</returns>
        /// <remarks>
        /// At each node within the tree we evaluate the number of entities it is
        /// made up of and split it when that is over the upper limit.
        /// </remarks>
        /// 
        private LORVIVIO.Base.Collections.QuadTree<EntityNode>.Operation SplitCallback(QuadTreeNode<EntityNode> node)
        {
            // A node splits only when its own entity count, with LOD parents counted by their
            // children, passes the upper limit of 520.
            if (GetNodeEntityCount(node) > targetImapEntityCountUpperLimit_)
                return QuadTree<EntityNode>.Operation.Split;

            return QuadTree<EntityNode>.Operation.Children;
        }

        /// <summary>
        /// Calculates the number of entities in this node.  This takes LOD children
        /// into account.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        internal int GetNodeEntityCount(QuadTreeNode<EntityNode> node)
        {
            int nodeEntityCount = 0;
            foreach (EntityNode entityNode in node.Contents)
            {
                // A LOD parent counts as the number of its LOD children, so a parent with 12
                // children adds 12 rather than 1.
                if (entityNode.Entity.Object.HasLODChildren())
                    nodeEntityCount += entityNode.Entity.Object.LOD.Children.Length;
                else
                    ++nodeEntityCount;
            }

            return nodeEntityCount;
        }

        /// <summary>
        /// Calculates the number of entities in this node and all its child nodes.  This takes LOD children
        /// into account.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        internal int GetNodeEntityCountRecursive(QuadTreeNode<EntityNode> node)
        {
            int nodeEntityCount = 0;
            foreach (EntityNode entityNode in node.SubTreeContents)
            {
                if (entityNode.Entity.Object.HasLODChildren())
                    nodeEntityCount += entityNode.Entity.Object.LOD.Children.Length;
                else
                    ++nodeEntityCount;
            }

            return nodeEntityCount;
        }

        #endregion // Callback Methods
    }
    #region SplitUtils
    internal static class SplitUtils
    {
        /// <summary>
        /// Repackage containers based on entity flags.
        /// </summary>
        /// <param name="inputContainer"></param>
        /// <param name="outputContainer"></param>
        internal static void RepackageIMAPContainerEntities( IMAPContainer inputContainer, out List<TargetObjectDef> outputContainer )
        {
            outputContainer = new List<TargetObjectDef>();

            foreach ( Entity entity in inputContainer.Entities )
            {
                outputContainer.Add( entity.Object );
            }
        }

        /// <summary>
        /// Repackage containers based on entity flags.
        /// </summary>
        /// <param name="inputContainer"></param>
        /// <param name="outputContainer"></param>
        internal static void RepackageContainer( IMAPContainer inputContainer, out IMAPContainer outputContainer )
        {
            outputContainer = new IMAPContainer();
            foreach ( Entity entity in inputContainer.Entities )
            {
                // Keeps HD parents (once each) and orphan HDs. Every other LOD type is dropped
                // here.
                Framework.fwEntityDef_eLodTypes lodType = Framework.LodLevel.Get( entity );
                switch ( lodType )
                {
                    case Framework.fwEntityDef_eLodTypes.LODTYPES_DEPTH_HD:
                        if ( null != entity.Parent )
                        {
                            if ( !outputContainer.ContainsEntity( entity.Parent ) )
                                outputContainer.AddEntity( entity.Parent );
                        }
                        else
                        {
                            if ( !outputContainer.ContainsEntity( entity ) )
                                outputContainer.AddEntity( entity );
                        }
                        break;

                    case Framework.fwEntityDef_eLodTypes.LODTYPES_DEPTH_ORPHANHD:
                        // Orphans are added with no duplicate check, unlike the HD branch.
                        outputContainer.AddEntity( entity );
                        break;
                }
            }
        }
    }
    #endregion
} // LORVIVIO.SceneXml.MapExport.Project.GTA5.Algorithm namespace
