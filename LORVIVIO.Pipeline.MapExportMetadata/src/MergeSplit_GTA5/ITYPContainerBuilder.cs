/*
 * Gathers ITYP containers from many merge/split inputs into numbered output containers of three
 * kinds (standard, streamed and permanent), plus in-situ interior containers kept under their own
 * names. Each kind has at most one open partial container. An Append call merges an input's
 * container into that partial and repoints the input's IMAP at the merged name, and the matching
 * Finalise call moves the partial to its complete list. Oversize inputs instead have their
 * archetypes spread over several fresh standard containers sized by ITYPCostEstimator. Serialise
 * and WriteManifestData only visit complete containers and interiors, so every Finalise call must
 * run before them.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.Project.GTA5;
using LORVIVIO.SceneXml.MapExport.Project.GTA5.Collections;
using LORVIVIO.SceneXml.MapExport.Framework.Collections;
using LORVIVIO.SceneXml;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5
{
internal class ITYPContainerBuilder
{
    #region Member Data

    private IBranch branch_;
    private AssetFile assetFile_;
    private ModelAudioCollisionCollection modelAudioCollisionCollection_;
    private string outputDirectory_;
    private string outputITYPBasename_;
    private IDictionary<string, IEnumerable<ArchetypeLite>> coreArchetypeObjects_;

    /// <summary>
    /// These are the open containers that each Append call merges into. Each is null until the
    /// first append of its kind and becomes null again after the matching Finalise call.
    /// </summary>
    private ITYPContainerNode partialStandardContainerNode_;
    private ITYPContainerNode partialStreamedContainerNode_;
    private ITYPContainerNode partialPermanentContainerNode_;

    /// <summary>
    /// Next number for standard and streamed container names. Both counters start at 1 and only
    /// ever increase, so a builder never hands out the same standard or streamed name twice.
    /// Permanent containers have no index.
    /// </summary>
    private int standardContainerIndex_;
    private int streamedContainerIndex_;

    /// <summary>
    /// Finished containers, in the order they were closed. These lists and the interior map are all
    /// that Serialise and WriteManifestData write out.
    /// </summary>
    private List<ITYPContainerNode> completeStandardContainerNodes_;
    private List<ITYPContainerNode> completeStreamedContainerNodes_;
    private List<ITYPContainerNode> completePermanentContainerNodes_;

    /// <summary>
    /// Interior containers, keyed by their own name. They are written under that name rather than
    /// under a generated one.
    /// </summary>
    private Dictionary<string, ITYPContainer> interiorContainerMap_;

    #endregion Member Data

    #region Properties

    /// <summary>
    /// Counts cover complete containers only. An open partial container is not included until it is
    /// finalised.
    /// </summary>
    internal int StandardContainerCount
    {
        get { return completeStandardContainerNodes_.Count; }
    }

    internal int StreamedContainerCount
    {
        get { return completeStreamedContainerNodes_.Count; }
    }

    internal int PermanentContainerCount
    {
        get { return completePermanentContainerNodes_.Count; }
    }

    /// <summary>
    /// Cost of the open standard container as given by ITYPCostEstimator, or 0 when none is open.
    /// The cost is recomputed on every read.
    /// </summary>
    internal double PendingStandardContainerSize
    {
        get 
        {
            if (partialStandardContainerNode_ == null)
            {
                return 0.0f;
            }
            return ITYPCostEstimator.EstimateContainerContentCost(partialStandardContainerNode_.Container);
        }
    }

    internal double PendingStreamedContainerSize
    {
        get
        {
            if (partialStreamedContainerNode_ == null)
            {
                return 0.0f;
            }
            return ITYPCostEstimator.EstimateContainerContentCost(partialStreamedContainerNode_.Container);
        }
    }

    internal double PendingPermanentContainerSize
    {
        get
        {
            if (partialPermanentContainerNode_ == null)
            {
                return 0.0f;
            }
            return ITYPCostEstimator.EstimateContainerContentCost(partialPermanentContainerNode_.Container);
        }
    }

    #endregion Properties

    #region Constructor(s)

    internal ITYPContainerBuilder(IBranch branch, AssetFile assetFile, ModelAudioCollisionCollection modelAudioCollisionCollection, string outputDirectory, string outputITYPBasename, IDictionary<string, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
    {
        branch_ = branch;
        assetFile_ = assetFile;
        modelAudioCollisionCollection_ = modelAudioCollisionCollection;
        outputDirectory_ = outputDirectory;
        outputITYPBasename_ = outputITYPBasename;
        coreArchetypeObjects_ = coreArchetypeObjects;

        partialStandardContainerNode_ = null;
        partialStreamedContainerNode_ = null;
        partialPermanentContainerNode_ = null;

        standardContainerIndex_ = 1;
        streamedContainerIndex_ = 1;

        completeStandardContainerNodes_ = new List<ITYPContainerNode>();
        completeStreamedContainerNodes_ = new List<ITYPContainerNode>();
        completePermanentContainerNodes_ = new List<ITYPContainerNode>();

        interiorContainerMap_ = new Dictionary<string, ITYPContainer>();
    }

    #endregion Constructor(s)

    #region Methods

    /// <summary>
    /// Opens a new standard container if none is open, then merges the input's standard container
    /// into it. It then rewrites the input IMAP's dependency from the input container's name to the
    /// merged container's name, so the IMAP refers to the container this builder writes.
    /// </summary>
    internal void AppendStandardContainer(MergeSplitInputNode inputNode)
    {
        if (partialStandardContainerNode_ == null)
        {
            partialStandardContainerNode_ = NewStandardContainerNode();
        }
        partialStandardContainerNode_.Container.MergeWith(inputNode.ITYPSerialiserNode.Container);
        inputNode.IMAPSerialiserNode.ReplaceDependency(inputNode.ITYPSerialiserNode.Container.Name, partialStandardContainerNode_.Container.Name);
    }

    /// <summary>
    /// Splits one input's archetypes over as many new standard containers as the limit needs; any
    /// open partial standard container is left untouched, and the new containers go straight to the
    /// complete list. Every new container takes the input's dependencies, but only the first also
    /// gets its composite entity types. Example: with a limit of 1000 and archetypes at 214 each
    /// with no counted extensions, the fifth archetype brings the cost to 1070, which is at least
    /// 1000. Containers therefore hold five archetypes each, and twelve archetypes end up as 5, 5
    /// and 2.
    /// </summary>
    internal void AppendOversizeStandardContainer(MergeSplitInputNode inputNode, double standardITYPLimit)
    {
        // Source name for the IMAP static dependency replacement.
        string sourceName = inputNode.ITYPSerialiserNode.Container.Name;

        // Target names for the IMAP static dependency replacement.
        List<string> targetNames = new List<string>();

        // Seed container node so we have a partial container node set going into the loop.
        ITYPContainerNode containerNode = NewStandardContainerNode();
        // The seeded container is always recorded, so an input with no archetypes still yields one
        // container holding its dependencies and composite entity types.
        targetNames.Add(containerNode.Container.Name);
        containerNode.Container.AddDependencyRange(inputNode.ITYPSerialiserNode.Container.Dependencies);
        containerNode.Container.AddCompositeEntityTypeRange(inputNode.ITYPSerialiserNode.Container.CompositeEntityTypes.Values);

        foreach (Archetype archetype in inputNode.ITYPSerialiserNode.Container.Archetypes)
        {
            // Check container first so we have a partial one ready for this iteration.
            if (containerNode == null)
            {
                containerNode = NewStandardContainerNode();
                targetNames.Add(containerNode.Container.Name);
                containerNode.Container.AddDependencyRange(inputNode.ITYPSerialiserNode.Container.Dependencies);
            }

            // Add archetype and check the cost; if it has exceeded the oversize limit push to the complete
            // container nodes and set to null so we create a new one at the start of the next iteration.
            containerNode.Container.AddArchetype(archetype);
            // Cost is checked after each archetype is added, so a container closes once it reaches
            // the limit and can exceed it by the last archetype's cost. A single archetype that
            // costs more than the limit gets a container of its own.
            if (ITYPCostEstimator.EstimateContainerContentCost(containerNode.Container) >= standardITYPLimit)
            {
                this.completeStandardContainerNodes_.Add(containerNode);
                containerNode = null;
            }
        }

        // If we have a partial container node left over, push into the complete nodes.  We  null check 
        // here because the iterator may have been set to null at the end of the final loop iteration.
        if (containerNode != null)
        {
            this.completeStandardContainerNodes_.Add(containerNode);
            containerNode = null;
        }

        // Finally replace the dependency in the IMAP.
        inputNode.IMAPSerialiserNode.ReplaceStaticDependency(sourceName, targetNames);
    }

    /// <summary>
    /// Same pattern as AppendStandardContainer, but it uses the input's StreamedContainer and the
    /// partial container with the _strm name.
    /// </summary>
    internal void AppendStreamedContainer(MergeSplitInputNode inputNode)
    {
        if (partialStreamedContainerNode_ == null)
        {
            partialStreamedContainerNode_ = NewStreamedContainerNode();
        }
        partialStreamedContainerNode_.Container.MergeWith(inputNode.ITYPSerialiserNode.StreamedContainer);
        inputNode.IMAPSerialiserNode.ReplaceDependency(inputNode.ITYPSerialiserNode.StreamedContainer.Name, this.partialStreamedContainerNode_.Container.Name);
    }

    /// <summary>
    /// Same pattern for the permanent container. Its name carries no index, so a permanent
    /// container that is finalised and then reopened gets the same name and path as before.
    /// </summary>
    internal void AppendPermanentContainer(MergeSplitInputNode inputNode)
    {
        if (partialPermanentContainerNode_ == null)
        {
            partialPermanentContainerNode_ = NewPermanentContainerNode();
        }
        partialPermanentContainerNode_.Container.MergeWith(inputNode.ITYPSerialiserNode.PermanentContainer);
        inputNode.IMAPSerialiserNode.ReplaceDependency(inputNode.ITYPSerialiserNode.PermanentContainer.Name, this.partialPermanentContainerNode_.Container.Name);
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if a container with the same name has already been
    /// appended.
    /// </summary>
    internal void AppendInteriorContainer(ITYPContainer itypContainer)
    {
        interiorContainerMap_.Add(itypContainer.Name, itypContainer);
    }

    /// <summary>
    /// Closes the open standard container, if there is one, and does nothing otherwise. The next
    /// AppendStandardContainer opens a fresh container with the next index.
    /// </summary>
    internal void FinaliseStandardContainer()
    {
        if (partialStandardContainerNode_ != null)
        {
            this.completeStandardContainerNodes_.Add(partialStandardContainerNode_);
            partialStandardContainerNode_ = null;
        }
    }

    internal void FinaliseStreamedContainer()
    {
        if (partialStreamedContainerNode_ != null)
        {
            this.completeStreamedContainerNodes_.Add(partialStreamedContainerNode_);
            partialStreamedContainerNode_ = null;
        }
    }

    internal void FinalisePermanentContainer()
    {
        if (partialPermanentContainerNode_ != null)
        {
            this.completePermanentContainerNodes_.Add(partialPermanentContainerNode_);
            partialPermanentContainerNode_ = null;
        }
    }

    /// <summary>
    /// Writes the complete standard containers first, then the permanent ones, then the streamed
    /// ones, and finally the interiors, each through SceneSerialiserITYP with an empty scene array.
    /// Open partial containers are not written.
    /// </summary>
    internal void Serialise()
    {
        foreach (ITYPContainerNode containerNode in completeStandardContainerNodes_)
        {
            Log.Log__Message("Serialising standard ITYP to '{0}'", containerNode.Pathname);
            SceneSerialiserITYP.WriteContainerToDisc(containerNode.Container, containerNode.Pathname, new Scene[] { }, branch_, assetFile_, modelAudioCollisionCollection_, coreArchetypeObjects_);
        }

        foreach (ITYPContainerNode containerNode in completePermanentContainerNodes_)
        {
            Log.Log__Message("Serialising permanent ITYP to '{0}'", containerNode.Pathname);
            SceneSerialiserITYP.WriteContainerToDisc(containerNode.Container, containerNode.Pathname, new Scene[] { }, branch_, assetFile_, modelAudioCollisionCollection_, coreArchetypeObjects_);
        }

        foreach (ITYPContainerNode containerNode in completeStreamedContainerNodes_)
        {
            Log.Log__Message("Serialising streamed ITYP to '{0}'", containerNode.Pathname);
            SceneSerialiserITYP.WriteContainerToDisc(containerNode.Container, containerNode.Pathname, new Scene[] { }, branch_, assetFile_, modelAudioCollisionCollection_, coreArchetypeObjects_);
        }

        foreach (KeyValuePair<string, ITYPContainer> kvpair in interiorContainerMap_)
        {
            // Interior files are named from the dictionary key, which is the container's own name.
            string itypPathname = Path.Combine(outputDirectory_, (kvpair.Key + ".ityp"));
            Log.Log__Message("Serialising in-situ interior ITYP to '{0}'", itypPathname);
            SceneSerialiserITYP.WriteContainerToDisc(kvpair.Value, itypPathname, new Scene[] { }, branch_, assetFile_, modelAudioCollisionCollection_, coreArchetypeObjects_);
        }
    }

    /// <summary>
    ///     Write manifest data for what has been serialised.
    /// </summary>
    internal void WriteManifestData(XDocument xmlManifestAdditionsDocument)
    {
        // Visits containers in the same order as Serialise, and a container for which
        // AsManifestITYPDependency2 returns null adds nothing. The document must already have a
        // root element, because Root is used without a check.
        foreach (ITYPContainerNode containerNode in completeStandardContainerNodes_)
        {
            XElement xmlElement = SceneSerialiserITYP.AsManifestITYPDependency2(containerNode.Container, null);
            if (xmlElement != null)
            {
                xmlManifestAdditionsDocument.Root.Add(xmlElement);
            }
        }

        foreach (ITYPContainerNode containerNode in completePermanentContainerNodes_)
        {
            XElement xmlElement = SceneSerialiserITYP.AsManifestITYPDependency2(containerNode.Container, null);
            if (xmlElement != null)
            {
                xmlManifestAdditionsDocument.Root.Add(xmlElement);
            }
        }

        foreach (ITYPContainerNode containerNode in completeStreamedContainerNodes_)
        {
            XElement xmlElement = SceneSerialiserITYP.AsManifestITYPDependency2(containerNode.Container, null);
            if (xmlElement != null)
            {
                xmlManifestAdditionsDocument.Root.Add(xmlElement);
            }
        }

        foreach (KeyValuePair<string, ITYPContainer> kvpair in interiorContainerMap_)
        {
            XElement xmlElement = SceneSerialiserITYP.AsManifestITYPDependency2(kvpair.Value, null);
            if (xmlElement != null)
            {
                xmlManifestAdditionsDocument.Root.Add(xmlElement);
            }
        }
    }

    #endregion Methods

    #region Private Methods

    /// <summary>
    /// The name is the basename, an underscore, then the index padded to at least three digits.
    /// With basename map, index 1 gives map_001 and map_001.ityp in the output directory, and index
    /// 1000 gives map_1000.
    /// </summary>
    private ITYPContainerNode NewStandardContainerNode()
    {
        string containerName = String.Format("{0}_{1}", outputITYPBasename_, standardContainerIndex_.ToString("000"));
        ++standardContainerIndex_;

        ITYPContainer containerObject = new ITYPContainer(containerName);
        string itypPathname = Path.Combine(outputDirectory_, (containerName + ".ityp"));
        return (new ITYPContainerNode(containerObject, itypPathname));
    }

    /// <summary>
    /// Uses the same scheme with a _strm suffix and its own counter, for example map_001_strm.
    /// </summary>
    private ITYPContainerNode NewStreamedContainerNode()
    {
        string containerName = String.Format("{0}_{1}_strm", outputITYPBasename_, streamedContainerIndex_.ToString("000"));
        ++streamedContainerIndex_;

        ITYPContainer containerObject = new ITYPContainer(containerName);
        string itypPathname = Path.Combine(outputDirectory_, (containerName + ".ityp"));
        return (new ITYPContainerNode(containerObject, itypPathname));
    }

    private ITYPContainerNode NewPermanentContainerNode()
    {
        string containerName = String.Format("{0}_permanent", outputITYPBasename_);
        ITYPContainer containerObject = new ITYPContainer(containerName);
        string itypPathname = Path.Combine(outputDirectory_, (containerName + ".ityp"));
        return (new ITYPContainerNode(containerObject, itypPathname));
    }

    #endregion Private Methods
}

} // LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5 namespace
