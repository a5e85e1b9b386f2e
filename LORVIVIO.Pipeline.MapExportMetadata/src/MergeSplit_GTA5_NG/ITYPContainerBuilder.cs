/*
 * Collects ITYP containers from merge/split inputs into output containers of three kinds
 * (standard, streamed and permanent) and keeps interior containers as they are. It then writes
 * them all out and lists them in a manifest. Each kind has at most one open container: the Append
 * calls create it lazily and merge an input into it, and Finalise moves it to that kind's
 * completed list. Each append also hands the input's IMAP serialiser node the old and new
 * container names. Oversize standard inputs bypass the open container and are split straight into
 * completed containers. The counts, Serialise and WriteManifestData read only the completed lists
 * and the interior map, so every open container must be finalised first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using LORVIVIO.Configuration;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;

namespace LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG
{
    internal class ITYPContainerBuilder
    {
        #region Fields
        /// <summary>
        /// LORVIVIO.Base.Configuration objects reference.
        /// </summary>
        private IBranch branch_;

        /// <summary>
        /// Asset combine file.
        /// </summary>
        private AssetFile assetFile_;

        /// <summary>
        /// Model audio collision collection file.
        /// </summary>
        private ModelAudioCollisionCollection modelAudioCollisionCollection_;

        /// <summary>
        /// Output directory relative to processing config's export folder.
        /// </summary>
        private String outputDirectory_;

        /// <summary>
        /// Output ITYP basename excluding the MapExport Type Specific postfix.
        /// </summary>
        private String outputITYPBasename_;

        /// <summary>
        /// Core archetype lookup, passed unchanged to every WriteContainerToDisc call in Serialise.
        /// </summary>
        private IDictionary<String, IEnumerable<ArchetypeLite>> coreArchetypeObjects_;

        /// <summary>
        /// The one open standard container that AppendStandardContainer merges into. It is null
        /// before the first append and after each FinaliseStandardContainer, and the oversize split
        /// never touches it.
        /// </summary>
        private ITYPContainerNode partialStandardContainerNode_;

        /// <summary>
        /// Open streamed container, following the same rule as the standard one: null until an
        /// append, and null again after finalise.
        /// </summary>
        private ITYPContainerNode partialStreamedContainerNode_;

        /// <summary>
        /// Open permanent container; its name carries no index, and the controller appends every
        /// input to it and finalises it once.
        /// </summary>
        private ITYPContainerNode partialPermanentContainerNode_;

        /// <summary>
        /// Number for the next standard container name. It starts at 1 and goes up by one for each
        /// container NewStandardContainerNode creates, merged or split, so names stay distinct
        /// across both paths.
        /// </summary>
        private Int32 standardContainerIndex_;

        /// <summary>
        /// Number for the next streamed container name, starting at 1 and bumped by
        /// NewStreamedContainerNode.
        /// </summary>
        private Int32 streamedContainerIndex_;

        /// <summary>
        /// Finished standard containers in creation order, filled by FinaliseStandardContainer and
        /// AppendOversizeStandardContainer and read by the count property, Serialise and
        /// WriteManifestData.
        /// </summary>
        private List<ITYPContainerNode> completeStandardContainerNodes_;

        private List<ITYPContainerNode> completeStreamedContainerNodes_;

        private List<ITYPContainerNode> completePermanentContainerNodes_;

        /// <summary>
        /// Interior containers keyed by container name; Serialise also uses the key as the output
        /// file name.
        /// </summary>
        private Dictionary<String, ITYPContainer> interiorContainerMap_;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Only stores references and starts empty lists; no container exists until the first
        /// append.
        /// </summary>
        internal ITYPContainerBuilder(IBranch branch, AssetFile assetFile, ModelAudioCollisionCollection modelAudioCollisionCollection, String outputDirectory, String outputITYPBasename, IDictionary<String, IEnumerable<ArchetypeLite>> coreArchetypeObjects)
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
            // Indices start at 1, so the first standard and streamed names end in _001.
            standardContainerIndex_ = 1;
            streamedContainerIndex_ = 1;
            completeStandardContainerNodes_ = new List<ITYPContainerNode>();
            completeStreamedContainerNodes_ = new List<ITYPContainerNode>();
            completePermanentContainerNodes_ = new List<ITYPContainerNode>();
            interiorContainerMap_ = new Dictionary<String, ITYPContainer>();
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Number of standard ITYP containers that will be built.
        /// </summary>
        internal Int32 StandardContainerCount
        {
            // Counts only finished containers, so an open one is left out until its Finalise call.
            get { return (completeStandardContainerNodes_.Count); }
        }

        /// <summary>
        /// Number of streamed ITYP containers that will be built.
        /// </summary>
        internal Int32 StreamedContainerCount
        {
            get { return (completeStreamedContainerNodes_.Count); }
        }

        /// <summary>
        /// Number of permanent ITYP containers that will be built.
        /// </summary>
        internal Int32 PermanentContainerCount
        {
            get { return (completePermanentContainerNodes_.Count); }
        }

        /// <summary>
        /// Current (pending) size of all accumulated standard ITYP containers.
        /// </summary>
        internal double PendingStandardContainerSize
        {
            get
            {
                // Recomputed from the open container's archetypes on every read; 0 when nothing is
                // open.
                if (null == partialStandardContainerNode_)
                    return (0.0);

                return (ITYPCostEstimator.EstimateContainerContentCost(partialStandardContainerNode_.Container));
            }
        }

        /// <summary>
        /// Current (pending) size of all accumulated streamed ITYP containers.
        /// </summary>
        internal double PendingStreamedContainerSize
        {
            get
            {
                if (null == partialStreamedContainerNode_)
                    return (0.0);

                return (ITYPCostEstimator.EstimateContainerContentCost(partialStreamedContainerNode_.Container));
            }
        }

        /// <summary>
        /// Current (pending) size of all accumulated permanent ITYP containers.
        /// </summary>
        internal double PendingPermanentContainerSize
        {
            get
            {
                if (null == partialPermanentContainerNode_)
                    return (0.0);

                return (ITYPCostEstimator.EstimateContainerContentCost(partialPermanentContainerNode_.Container));
            }
        }
        #endregion // Properties

        #region Controller Methods
        /// <summary>
        /// Append standard object container to the builder's pending standard ITYP container.
        /// </summary>
        internal void AppendStandardContainer(MergeSplitInputNode inputNode)
        {
            // Opens a container lazily, so the first append after a finalise starts the next
            // numbered container.
            if (null == this.partialStandardContainerNode_)
                this.partialStandardContainerNode_ = NewStandardContainerNode();

            // Merges the input's contents into the open container. The input's IMAP serialiser
            // node is then given the input container's old name and the merged container's name,
            // so its dependency moves over.
            this.partialStandardContainerNode_.Container.MergeWith(inputNode.ITYPSerialiserNode.Container);
            inputNode.IMAPSerialiserNode.ReplaceDependency(
                inputNode.ITYPSerialiserNode.Container.Name,
                this.partialStandardContainerNode_.Container.Name);
        }

        /// <summary>
        /// Append standard object container to the builder's too-large pending standard ITYP container; this requires merging manually.
        /// </summary>
        internal void AppendOversizeStandardContainer(MergeSplitInputNode inputNode, double standardITYPLimit)
        {
            // Saved before splitting so the IMAP node can be told which name the new pieces
            // replace.
            String originalContainerName = inputNode.ITYPSerialiserNode.Container.Name;
            List<String> newContainerNames = new List<String>();
            // The pieces are numbered from the shared standard index but go straight into the
            // completed list, leaving any open standard container as it is.
            ITYPContainerNode newContainerNode = NewStandardContainerNode();

            newContainerNames.Add(newContainerNode.Container.Name);
            newContainerNode.Container.AddDependencyRange(inputNode.ITYPSerialiserNode.Container.Dependencies);
            // Composite entity types go only to the first piece; later pieces receive the
            // dependencies but no composite entity types.
            newContainerNode.Container.AddCompositeEntityTypeRange(inputNode.ITYPSerialiserNode.Container.CompositeEntityTypes.Values);
            ITYPContainerNode outputNode = newContainerNode;
            foreach (var archetype in inputNode.ITYPSerialiserNode.Container.Archetypes)
            {
                // A null node means the previous piece was just closed, so this archetype opens a
                // fresh piece.
                if (null == outputNode)
                {
                    outputNode = NewStandardContainerNode();
                    newContainerNames.Add(outputNode.Container.Name);
                    outputNode.Container.AddDependencyRange(inputNode.ITYPSerialiserNode.Container.Dependencies);
                }

                outputNode.Container.AddArchetype(archetype);
                // A piece closes once its cost reaches the limit, so each piece holds at least one
                // archetype and can pass the limit by its last archetype's cost. With the
                // controller's 131072 limit and archetypes without extensions (214 each), 612
                // archetypes cost 130968 and the piece stays open; the 613th brings it to 131182
                // and closes it.
                if (ITYPCostEstimator.EstimateContainerContentCost(outputNode.Container) >= standardITYPLimit)
                {
                    this.completeStandardContainerNodes_.Add(outputNode);
                    outputNode = null;
                }
            }

            // Completes the last piece if it is still open; if the final archetype closed a piece,
            // nothing is left. An input with no archetypes still yields one piece holding only its
            // dependencies and composite entity types.
            if (null != outputNode)
            {
                this.completeStandardContainerNodes_.Add(outputNode);
                outputNode = null;
            }
            // The IMAP node gets the original name together with every piece name, since one
            // dependency now maps to several ITYPs.
            inputNode.IMAPSerialiserNode.ReplaceStaticDependency(
                originalContainerName, 
                newContainerNames);
        }

        /// <summary>
        /// Append streamed container to the builder's pending streamed ITYP container.
        /// </summary>
        internal void AppendStreamedContainer(MergeSplitInputNode inputNode)
        {
            // Same lazy open-and-merge as the standard path, using the input's streamed container.
            if (null == this.partialStreamedContainerNode_)
                this.partialStreamedContainerNode_ = NewStreamedContainerNode();

            this.partialStreamedContainerNode_.Container.MergeWith(inputNode.ITYPSerialiserNode.StreamedContainer);
            inputNode.IMAPSerialiserNode.ReplaceDependency(
                inputNode.ITYPSerialiserNode.StreamedContainer.Name,
                this.partialStreamedContainerNode_.Container.Name);
        }

        /// <summary>
        /// Append permanent container to the builder's pending permanent ITYP container.
        /// </summary>
        internal void AppendPermanentContainer(MergeSplitInputNode inputNode)
        {
            // Same lazy open-and-merge, using the input's permanent container.
            if (null == this.partialPermanentContainerNode_)
                this.partialPermanentContainerNode_ = NewPermanentContainerNode();

            this.partialPermanentContainerNode_.Container.MergeWith(inputNode.ITYPSerialiserNode.PermanentContainer);
            inputNode.IMAPSerialiserNode.ReplaceDependency(
                inputNode.ITYPSerialiserNode.PermanentContainer.Name,
                this.partialPermanentContainerNode_.Container.Name);

        }

        /// <summary>
        /// Append interior containers to the builder's pending interior ITYP container list.
        /// </summary>
        internal void AppendInteriorContainer(ITYPContainer itypContainer)
        {
            // Dictionary.Add throws ArgumentException if two interior containers share a name.
            interiorContainerMap_.Add(itypContainer.Name, itypContainer);
        }

        /// <summary>
        /// Finalise the partial ITYP merge container.
        /// </summary>
        internal void FinaliseStandardContainer()
        {
            // Does nothing when no container is open, so a second call in a row has no effect.
            if (null != this.partialStandardContainerNode_)
            {
                this.completeStandardContainerNodes_.Add(this.partialStandardContainerNode_);
                this.partialStandardContainerNode_ = null;
            }
        }

        /// <summary>
        /// Finalise the partial ITYP merge container.
        /// </summary>
        internal void FinaliseStreamedContainer()
        {
            if (null != this.partialStreamedContainerNode_)
            {
                this.completeStreamedContainerNodes_.Add(this.partialStreamedContainerNode_);
                this.partialStreamedContainerNode_ = null;
            }
        }

        /// <summary>
        /// Finalise the partial ITYP merge container.
        /// </summary>
        internal void FinalisePermanentContainer()
        {
            if (null != this.partialPermanentContainerNode_)
            {
                this.completePermanentContainerNodes_.Add(this.partialPermanentContainerNode_);
                this.partialPermanentContainerNode_ = null;
            }
        }

        /// <summary>
        /// Serialise all accumulated ITYP containers to the asset pipeline.
        /// </summary>
        internal void Serialise()
        {
            // Writes finished standard, then permanent, then streamed containers to the pathnames
            // fixed when their nodes were created, and the interior containers last. Each call is
            // passed an empty Scene array.
            foreach (ITYPContainerNode containerNode in this.completeStandardContainerNodes_)
            {
                LORVIVIO.Base.Logging.Log.Log__Message("Serialising standard ITYP to '{0}'", containerNode.Pathname);
                SceneSerialiserITYP.WriteContainerToDisc(containerNode.Container, containerNode.Pathname, new Scene[0], this.branch_,
                    assetFile_, modelAudioCollisionCollection_, coreArchetypeObjects_);
            }

            foreach (ITYPContainerNode containerNode in this.completePermanentContainerNodes_)
            {
                LORVIVIO.Base.Logging.Log.Log__Message("Serialising permanent ITYP to '{0}'", containerNode.Pathname);
                SceneSerialiserITYP.WriteContainerToDisc(containerNode.Container, containerNode.Pathname, new Scene[0], this.branch_,
                    assetFile_, modelAudioCollisionCollection_, coreArchetypeObjects_);
            }

            foreach (ITYPContainerNode containerNode in this.completeStreamedContainerNodes_)
            {
                LORVIVIO.Base.Logging.Log.Log__Message("Serialising streamed ITYP to '{0}'", containerNode.Pathname);
                SceneSerialiserITYP.WriteContainerToDisc(containerNode.Container, containerNode.Pathname, new Scene[0], this.branch_, 
                    assetFile_, modelAudioCollisionCollection_, coreArchetypeObjects_);
            }

            foreach (KeyValuePair<string, ITYPContainer> interiorContainerKVP in interiorContainerMap_)
            {
                // Interior pathnames are built here from the map key, in the same output directory
                // as the merged containers.
                string pathname = System.IO.Path.Combine(outputDirectory_, interiorContainerKVP.Key + ".ityp");
                LORVIVIO.Base.Logging.Log.Log__Message("Serialising in-situ interior ITYP to '{0}'", pathname);
                SceneSerialiserITYP.WriteContainerToDisc(interiorContainerKVP.Value, pathname, new Scene[0], this.branch_,
                    assetFile_, modelAudioCollisionCollection_, coreArchetypeObjects_);
            }
        }

        /// <summary>
        /// Write manifest data for all accumulated containers.
        /// </summary>
        internal void WriteManifestData(XDocument xmlManifestAdditionsDocument)
        {
            // Adds one element to the document root for each container that yields one and skips
            // null results. It follows the same standard, permanent, streamed, interior order as
            // Serialise, and the root must already exist.
            XElement dependencyElement;
            foreach (ITYPContainerNode containerNode in this.completeStandardContainerNodes_)
            {
                dependencyElement = SceneSerialiserITYP.AsManifestITYPDependency2(containerNode.Container, null);
                if (null != dependencyElement)
                    xmlManifestAdditionsDocument.Root.Add(dependencyElement);
            }
            foreach (ITYPContainerNode containerNode in this.completePermanentContainerNodes_.Concat(this.completeStreamedContainerNodes_))
            {
                dependencyElement = SceneSerialiserITYP.AsManifestITYPDependency2(containerNode.Container, null);
                if (null != dependencyElement)
                    xmlManifestAdditionsDocument.Root.Add(dependencyElement);
            }
            foreach (KeyValuePair<string, ITYPContainer> interiorContainerKVP in interiorContainerMap_)
            {
                dependencyElement = SceneSerialiserITYP.AsManifestITYPDependency2(interiorContainerKVP.Value, null);
                if (null != dependencyElement)
                    xmlManifestAdditionsDocument.Root.Add(dependencyElement);
            }
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Names a standard container from the basename and the zero-padded index. Basename "area"
        /// and index 7 give "area_007" with pathname &lt;outputDirectory&gt;/area_007.ityp; index
        /// 1234 gives "area_1234", since the 000 format pads but never cuts.
        /// </summary>
        private ITYPContainerNode NewStandardContainerNode()
        {
            String containerName = String.Format("{0}_{1}", this.outputITYPBasename_, this.standardContainerIndex_.ToString("000"));
            this.standardContainerIndex_++;

            ITYPContainer container = new ITYPContainer(containerName);
            String pathname = System.IO.Path.Combine(this.outputDirectory_, containerName + ".ityp");

            return (new ITYPContainerNode(container, pathname));
        }

        /// <summary>
        /// Same scheme with a _strm suffix (index 7 gives "area_007_strm"), drawing on its own
        /// counter so streamed numbering is independent of standard numbering.
        /// </summary>
        private ITYPContainerNode NewStreamedContainerNode()
        {
            String containerName = String.Format("{0}_{1}_strm", this.outputITYPBasename_, this.streamedContainerIndex_.ToString("000"));
            this.streamedContainerIndex_++;

            ITYPContainer container = new ITYPContainer(containerName);
            String pathname = System.IO.Path.Combine(this.outputDirectory_, containerName + ".ityp");

            return (new ITYPContainerNode(container, pathname));
        }

        /// <summary>
        /// Takes no index, so every permanent container built from one basename is named
        /// "area_permanent".
        /// </summary>
        private ITYPContainerNode NewPermanentContainerNode()
        {
            String containerName = String.Format("{0}_{1}", this.outputITYPBasename_, "permanent");

            ITYPContainer container = new ITYPContainer(containerName);
            String pathname = System.IO.Path.Combine(this.outputDirectory_, containerName + ".ityp");

            return (new ITYPContainerNode(container, pathname));
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.MapExportMetadata.MergeSplit_GTA5_NG namespace
