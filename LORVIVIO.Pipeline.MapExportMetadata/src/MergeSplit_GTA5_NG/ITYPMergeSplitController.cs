/*
 * Decides how the per-input ITYP containers of a map export are merged or split, and drives an
 * ITYPContainerBuilder to do it. MergeSplit separates LOD inputs, which are left alone, from the
 * rest, then runs four passes over the non-LOD inputs in order. Standard containers are grouped
 * greedily by estimated cost and spatial nearness, with oversize ones split; streamed containers
 * are grouped the same way without splitting; all permanent containers go into one; interior
 * containers are copied across. The builder, the IMAP nodes and the LOD ITYP nodes are returned in
 * a MergeSplitOutputNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;

namespace LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG
{
    internal static class ITYPMergeSplitController
    {
        #region Constants
        /// <summary>
        /// Limits are in estimator units. An input whose standard cost is above the split limit is
        /// split, and a merged standard or streamed container grows only while its cost plus the
        /// next input's stays below the merge limit.
        /// </summary>
        private static readonly double standardITYPSplitLimit_ = 131072.0f;
        private static readonly double standardITYPMergeLimit_ = 32768.0f;
        private static readonly double streamedITYPMergeLimit_ = 32768.0f;
        private static readonly double permanentITYPMergeLimit_ = 131072.0f;
        #endregion // Constants

        #region Static Controller Methods
        internal static MergeSplitOutputNode MergeSplit(IUniversalLog log, IBranch branch, String baseITYPName, String outputDirectory, IEnumerable<MergeSplitInputNode> inputNodes,
            IDictionary<String, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
        {
            // inputNodes must not be empty, since First() throws InvalidOperationException. The
            // asset file and model audio collision collection of the first input are used for
            // every written container.
            ITYPContainerBuilder itypContainerBuilder = new ITYPContainerBuilder(
                branch, inputNodes.First().ITYPSerialiserNode.AssetFile, inputNodes.First().ITYPSerialiserNode.ModelAudioCollisionCollection,
                outputDirectory, baseITYPName, coreArchetypeObjects);
            // LOD inputs take part in no pass; their ITYP serialiser nodes are returned as they
            // are.
            MergeSplitInputNode[] lodArchetypeInputNodes = inputNodes.Where(inputNode => inputNode.IsLOD).ToArray();
            MergeSplitInputNode[] nonLODArchetypeInputNodes = inputNodes.Where(inputNode => !inputNode.IsLOD).ToArray();

            // Merge/split standard containers.
            MergeStandardContainers(log, nonLODArchetypeInputNodes, itypContainerBuilder);

            // Merge/split streamed containers.
            MergeStreamedContainers(log, nonLODArchetypeInputNodes, itypContainerBuilder);

            // Merge permanent containers.
            MergePermanentContainers(log, nonLODArchetypeInputNodes, itypContainerBuilder);

            // Interior containers are copied across one by one, not merged.
            MergeInSituInteriorContainers(log, nonLODArchetypeInputNodes, itypContainerBuilder);

            // The input count includes LOD inputs, which produce no merged files.
            log.Message("ITYP merge created {0} standard ITYP files from {1} inputs",
                itypContainerBuilder.StandardContainerCount,
                inputNodes.Count());
            log.Message("ITYP merge created {0} streamed ITYP files from {1} inputs",
                itypContainerBuilder.StreamedContainerCount,
                inputNodes.Count());
            log.Message("ITYP merge created {0} permanent ITYP files from {1} inputs",
                itypContainerBuilder.PermanentContainerCount,
                inputNodes.Count());

            // IMAP nodes of all inputs are returned, LOD ones included; the non-LOD ones have
            // received the builder's ReplaceDependency calls during the passes.
            IEnumerable<IMAPSerialiserNode> updatedIMAPSerialiserNodes = inputNodes.Select(mergeInputNode => mergeInputNode.IMAPSerialiserNode);
            IEnumerable<ITYPSerialiserNode> updatedITYPLodSerialiserNodes = lodArchetypeInputNodes.Select(lodInputNode => lodInputNode.ITYPSerialiserNode);
            return (new MergeSplitOutputNode(itypContainerBuilder, updatedIMAPSerialiserNodes, updatedITYPLodSerialiserNodes));
        }
        #endregion // Static Controller Methods

        #region Private Static Methods
        /// <summary>
        /// Greedy grouping: take the costliest remaining input as a seed and add its spatially
        /// nearest neighbours one by one while the merged cost stays under the merge limit. Then
        /// finalise and repeat until every input has been placed once.
        /// </summary>
        private static void MergeStandardContainers(IUniversalLog log, IEnumerable<MergeSplitInputNode> inputNodes, ITYPContainerBuilder itypContainerBuilder)
        {
            log.Message("Merging standard containers");

            List<MergeSplitInputNode> remainingInputNodes = new List<MergeSplitInputNode>(inputNodes);
            while (remainingInputNodes.Count > 0)
            {
                log.Message("{0} inputs remain", remainingInputNodes.Count);

                // The seed is the costliest remaining input, so no later input can cost more; once
                // a seed is within the split limit, all remaining inputs are too.
                MergeSplitInputNode initialInputNode = remainingInputNodes.OrderByDescending(inputNode =>
                    {
                        return (ITYPCostEstimator.EstimateContainerContentCost(inputNode.ITYPSerialiserNode.Container));
                    }).First();
                double initialImapCost = ITYPCostEstimator.EstimateContainerContentCost(initialInputNode.ITYPSerialiserNode.Container);

                // Example: a seed costing 20000 is at most 131072, so it opens a merged container;
                // a seed costing 150000 goes to the else branch and is split.
                if (initialImapCost <= standardITYPSplitLimit_)
                {
                    log.Message("Adding '{0}' to new merged container", initialInputNode.ITYPSerialiserNode.Container.Name);
                    itypContainerBuilder.AppendStandardContainer(initialInputNode);
                    remainingInputNodes.Remove(initialInputNode);

                    // Neighbours are ordered by the distance between XY bounds centres, measured
                    // from the seed, and this order stays fixed for the seed.
                    Queue<MergeSplitInputNode> spatialInputNodeQueue = new Queue<MergeSplitInputNode>(remainingInputNodes.OrderBy(mergeInputNode =>
                        {
                            return ((initialInputNode.BoundsXY.Centre() - mergeInputNode.BoundsXY.Centre()).Magnitude());
                        }));

                    Boolean imapContainerFinalised = false;
                    // Stops at the first neighbour that would not fit, even if farther ones would;
                    // those stay in remainingInputNodes and can seed or join a later group.
                    while (!imapContainerFinalised && (spatialInputNodeQueue.Count > 0))
                    {
                        MergeSplitInputNode spatiallyNearestInputNode = spatialInputNodeQueue.First();
                        double spatiallyNearestImapCost = ITYPCostEstimator.EstimateContainerContentCost(spatiallyNearestInputNode.ITYPSerialiserNode.Container);
                        double potentialMergeCost = itypContainerBuilder.PendingStandardContainerSize + spatiallyNearestImapCost;

                        // The test is strictly below the limit: with 30000 pending, a 2000
                        // neighbour gives 32000 and is added, while a 3000 one gives 33000 and
                        // closes the group. A seed at or above 32768 closes on its first neighbour
                        // and ends up in a container of its own.
                        if (potentialMergeCost < standardITYPMergeLimit_)
                        {
                            log.Message("Adding '{0}' to existing merged container", spatiallyNearestInputNode.ITYPSerialiserNode.Container.Name);
                            itypContainerBuilder.AppendStandardContainer(spatialInputNodeQueue.Dequeue());
                            remainingInputNodes.Remove(spatiallyNearestInputNode);
                        }
                        else
                        {
                            log.Message("Not adding '{0}' to existing merged container would break the size limit ({1} bytes).",
                                spatiallyNearestInputNode.ITYPSerialiserNode.Container.Name, standardITYPMergeLimit_);
                            // Closes the group here; the finalise after the loop then does
                            // nothing.
                            itypContainerBuilder.FinaliseStandardContainer();
                            imapContainerFinalised = true;
                        }
                    }

                    // Closes the group when the queue runs out before the limit is met.
                    itypContainerBuilder.FinaliseStandardContainer();
                }
                else
                {
                    log.Message("{0} is already greater than the size limit ({1} bytes).  This container will be split.", initialInputNode.ITYPSerialiserNode.Container.Name, standardITYPSplitLimit_);
                    // An oversize seed is split on its own and never grouped with neighbours.
                    itypContainerBuilder.AppendOversizeStandardContainer(initialInputNode, standardITYPSplitLimit_);
                    remainingInputNodes.Remove(initialInputNode);
                }
            }
        }

        /// <summary>
        /// Same greedy grouping on each input's streamed container, but with no split path: the
        /// seed always opens a new group whatever its cost.
        /// </summary>
        private static void MergeStreamedContainers(IUniversalLog log, IEnumerable<MergeSplitInputNode> inputNodes, ITYPContainerBuilder itypContainerBuilder)
        {
            log.Message("Merging streamed containers");

            List<MergeSplitInputNode> remainingInputNodes = new List<MergeSplitInputNode>(inputNodes);
            while (remainingInputNodes.Count > 0)
            {
                log.Message("{0} inputs remain", remainingInputNodes.Count);

                MergeSplitInputNode initialInputNode = remainingInputNodes.OrderByDescending(inputNode =>
                    {
                        return (ITYPCostEstimator.EstimateContainerContentCost(inputNode.ITYPSerialiserNode.StreamedContainer));
                    }).First();
                double initialImapCost = ITYPCostEstimator.EstimateContainerContentCost(initialInputNode.ITYPSerialiserNode.StreamedContainer);

                log.Message("Adding '{0}' to new merged container", initialInputNode.ITYPSerialiserNode.StreamedContainer.Name);
                itypContainerBuilder.AppendStreamedContainer(initialInputNode);
                remainingInputNodes.Remove(initialInputNode);

                Queue<MergeSplitInputNode> spatialInputNodeQueue = new Queue<MergeSplitInputNode>(remainingInputNodes.OrderBy(inputNode =>
                    {
                        return ((initialInputNode.BoundsXY.Centre() - inputNode.BoundsXY.Centre()).Magnitude());
                    }));

                Boolean imapContainerFinalised = false;
                while (!imapContainerFinalised && (spatialInputNodeQueue.Count > 0))
                {
                    MergeSplitInputNode spatiallyNearestInputNode = spatialInputNodeQueue.Peek();
                    double spatiallyNearestImapCost = ITYPCostEstimator.EstimateContainerContentCost(spatiallyNearestInputNode.ITYPSerialiserNode.StreamedContainer);
                    double potentialMergeCost = itypContainerBuilder.PendingStreamedContainerSize + spatiallyNearestImapCost;

                    // Same strict comparison as the standard pass, against the streamed merge
                    // limit.
                    if (potentialMergeCost < streamedITYPMergeLimit_)
                    {
                        log.Message("Adding '{0}' to existing merged container", spatiallyNearestInputNode.ITYPSerialiserNode.StreamedContainer.Name);
                        MergeSplitInputNode mergedInputNode = spatialInputNodeQueue.Dequeue();
                        itypContainerBuilder.AppendStreamedContainer(mergedInputNode);
                        remainingInputNodes.Remove(mergedInputNode);
                    }
                    else
                    {
                        log.Message("Not adding '{0}' to existing merged container would break the size limit ({1} bytes).",
                            spatiallyNearestInputNode.ITYPSerialiserNode.StreamedContainer.Name, streamedITYPMergeLimit_);
                        itypContainerBuilder.FinaliseStreamedContainer();
                        imapContainerFinalised = true;
                    }
                }

                itypContainerBuilder.FinaliseStreamedContainer();
            }
        }

        /// <summary>
        /// Puts the permanent container of every non-LOD input into one output container, whatever
        /// the combined cost, and finalises it once.
        /// </summary>
        private static void MergePermanentContainers(IUniversalLog log, IEnumerable<MergeSplitInputNode> inputNodes, ITYPContainerBuilder itypContainerBuilder)
        {
            log.Message("Merging permanent containers");

            foreach (var inputNode in inputNodes)
            {
                itypContainerBuilder.AppendPermanentContainer(inputNode);
            }
            itypContainerBuilder.FinalisePermanentContainer();
        }

        /// <summary>
        /// Hands each interior container of each non-LOD input to the builder unchanged; a name
        /// repeated across inputs makes the builder's dictionary throw.
        /// </summary>
        private static void MergeInSituInteriorContainers(IUniversalLog log, IEnumerable<MergeSplitInputNode> inputNodes, ITYPContainerBuilder itypContainerBuilder)
        {
            foreach (MergeSplitInputNode inputNode in inputNodes)
            {
                foreach (KeyValuePair<string, ITYPContainer> interiorContainerKVP in inputNode.ITYPSerialiserNode.InteriorContainerMap)
                {
                    itypContainerBuilder.AppendInteriorContainer(interiorContainerKVP.Value);
                }
            }
        }
        #endregion // Private Static Methods
    }
} // LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG namespace
