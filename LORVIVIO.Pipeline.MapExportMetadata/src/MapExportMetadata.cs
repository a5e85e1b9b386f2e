/*
 * Runs a command-line tool that reads a map metadata configuration XML and processes each of its
 * tasks in order through MetadataSerialiser, either as a plain map task or a merge task. It builds
 * the content tree, scene collection, scene override integrator and inter-container LOD manager
 * once, and all tasks share them. The internal node classes wrap SceneSerialiserITYP with an
 * output path and pair ITYP and IMAP nodes for merge and split work. The exit code is failure if
 * any task returns false, any error was logged, or an exception escapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.AssetCombine;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;
using System.IO;
using LORVIVIO.SceneXml.MapExport.Util;
using Collections = LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections;

namespace LORVIVIO.Pipeline.MapExportMetadata
{
namespace MergeSplit_GTA5_NG
{
    /// <summary>
    /// Individual ITYP XMl Serialiser node, containing the ITYP SceneSerialiser.
    /// </summary>
    internal class ITYPSerialiserNode
    {
        /// <summary>
        /// Container object
        /// </summary>
        internal Collections.ITYPContainer Container
        {
            // Each container property hands back what the wrapped serialiser currently holds, with
            // nothing cached in this node.
            get { return this.serialiser_.Container; }
        }
     
        /// <summary>
        /// Streamed Container object.
        /// </summary>
        internal Collections.ITYPContainer StreamedContainer
        {
            get { return this.serialiser_.StreamedContainer; }
        }

        /// <summary>
        /// Permanent Container object.
        /// </summary>
        internal Collections.ITYPContainer PermanentContainer
        {
            get { return this.serialiser_.PermanentContainer; }
        }

        /// <summary>
        /// Interior Container Map object.
        /// </summary>
        internal Dictionary<String, Collections.ITYPContainer> InteriorContainerMap
        {
            get { return this.serialiser_.InteriorContainerMap; }
        }

        /// <summary>
        /// Asset file object.
        /// </summary>
        internal AssetFile AssetFile
        {
            get { return this.serialiser_.AssetFile; }
        }

        /// <summary>
        /// Model Audio Collision collection.
        /// </summary>
        internal ModelAudioCollisionCollection ModelAudioCollisionCollection
        {
            get
            {
                return (this.serialiser_.ModelAudioCollision);
            }
        }

        /// <summary>
        /// Name of the serialiser node (filename without extension).
        /// </summary>
        internal String Name
        {
            // Strips the folder and extension from the stored path, so "maps/foo_lod.ityp" gives
            // "foo_lod".
            get { return (Path.GetFileNameWithoutExtension(this.pathname_)); }
        }

        // Scene Serialiser Objects.
        private SceneSerialiserITYP serialiser_;
        private String pathname_;
        #region Constructor

        /// <summary>
        /// No null checks here; the pathname is later used both as the Serialise target and as the
        /// source of Name.
        /// </summary>
        internal ITYPSerialiserNode(SceneSerialiserITYP serialiser, String pathname)
        {
            this.serialiser_ = serialiser;
            this.pathname_ = pathname;
        }
        #endregion // Constructor

        #region Class methods.

        internal void Serialise()
        {
            // Writes to the path captured at construction, not to any path chosen by the caller.
            this.serialiser_.Serialise(this.pathname_);
        }

        /// <summary>
        /// Writes out the manifest data to an incremental manifest.
        /// </summary>
        internal void WriteManifestData(System.Xml.Linq.XDocument manifestAdditionsDocument)
        {
            this.serialiser_.WriteManifestData(manifestAdditionsDocument);
        }

        /// <summary>
        /// Merges the other node's serialiser into this node's one, so this node is the receiver.
        /// The private field of the argument is reachable because it is the same class.
        /// </summary>
        internal void MergeWith(ITYPSerialiserNode serialiserNode)
        {
            this.serialiser_.MergeWith(serialiserNode.serialiser_);
        }
        #endregion // Class methods.
    }

    /// <summary>
    /// Pairs one ITYP serialiser node with the IMAP serialiser node for the same input, so bounds
    /// and LOD status can be read from either side.
    /// </summary>
    internal class MergeSplitInputNode
    {
        #region Properties and Associated Member Data
        
        internal ITYPSerialiserNode ITYPSerialiserNode { get; private set; }

        internal IMAPSerialiserNode IMAPSerialiserNode { get; private set; }

        internal BoundingBox2f BoundsXY
        {
            get
            {
                // Bounds come only from the IMAP node; if it was constructed as null this throws
                // NullReferenceException.
                return this.IMAPSerialiserNode.BoundsXY;
            }
        }

        internal bool IsLOD
        {
            get
            {
                // The match is case-insensitive and may fall anywhere in the name, e.g. "Foo_LOD2"
                // lowers to "foo_lod2", which contains "_lod", so it counts as LOD.
                String nameLower = this.ITYPSerialiserNode.Name.ToLower();
                return (nameLower.Contains("_lod"));
            }
        }

        #endregion // Properties and Associated Member Data

        #region Constructor(s)
        internal MergeSplitInputNode(ITYPSerialiserNode itypSerialiserNode, IMAPSerialiserNode imapSerialiserNode)
        {
            this.ITYPSerialiserNode = itypSerialiserNode;
            this.IMAPSerialiserNode = imapSerialiserNode;
        }
        #endregion // Constructor(s)
    }

    internal class MergeSplitOutputNode
    {
        #region Properties and Associated Member Data
        internal ITYPContainerBuilder ITYPContainerBuilder { get; private set; }
        internal IMAPSerialiserNode[] IMAPSerialiserNodes { get; private set; }
        internal ITYPSerialiserNode[] ITYPSerialiserNodes { get; private set; }
        #endregion // Properties and Associated Member Data

        #region Constructor(s)
        internal MergeSplitOutputNode(ITYPContainerBuilder itypContainerBuilder,
            IEnumerable<IMAPSerialiserNode> imapSerialiserNodes, IEnumerable<ITYPSerialiserNode> itypSerialiserNodes)
        {
            this.ITYPContainerBuilder = itypContainerBuilder;
            // ToArray takes a snapshot, so a lazy sequence is evaluated once here and later
            // changes to the source collections are not seen.
            this.IMAPSerialiserNodes = imapSerialiserNodes.ToArray();
            this.ITYPSerialiserNodes = itypSerialiserNodes.ToArray();
        }
        #endregion // Constructor(s)
    }
}

/// <summary>
///  Map Metadata Serialiser
/// </summary>
class Program
{
    #region Constants
    private static readonly String LOG_CTX = "Map Metadata";
    private static readonly String OPT_CONFIG = "config";
    #endregion // Constants

    [STAThread]
    static int Main(string[] args)
    {
        // Starts as success and is only ever switched to failure, so one failing task fails the
        // whole run.
        int result = Constants.Exit_Success;

        LongOption[] opts = new LongOption[] {
            new LongOption(OPT_CONFIG, LongOption.ArgType.Required,
                "Map metadata serialiser configuration XML filename.")
        };

        CommandOptions options = new CommandOptions(args, opts);

        // Logging is set up before the try block so the catch handler below can always log the
        // exception.
        LogFactory.Initialize();
        IUniversalLog log = LogFactory.CreateUniversalLog("Map Metadata Serialiser");
        LogFactory.CreateUniversalLogFile(log);
        LogFactory.CreateApplicationConsoleLogTarget();

        try
        {
            // Asking for help or leaving out the config option prints usage and returns the
            // success code.
            if (options.ShowHelp || !options.ContainsOption(OPT_CONFIG))
            {
                log.MessageCtx(LOG_CTX, options.GetUsage());
                return (result);
            }

            // Load the configuration
            String filename = (String)options[OPT_CONFIG];
            MapMetadataSerialiserConfig config = new MapMetadataSerialiserConfig(filename);

            // Initialise Content-Tree
            IContentTree tree = Factory.CreateTree(options.Branch);
            ContentTreeHelper treeHelper = new ContentTreeHelper(tree);

            // Branch is important for SceneXml SceneOverrides etc
            Archetype.Branch = options.Branch;
            // Archetype and Entity hold the branch in static members, so every task in this run
            // uses the same branch.
            Entity.Branch = options.Branch;

            // Load and initialise
            log.ProfileCtx(LOG_CTX, "Loading Generic Scene Data.");
            SceneXml.SceneCollection sceneCollection = new SceneXml.SceneCollection(options.Branch, tree);
            log.ProfileEnd();

            // Both singletons are initialised once, before any task runs. The LOD manager needs
            // the scene collection, so it must come after that is built.
            SceneOverrideIntegrator.Instance.Initialise(options.Branch, treeHelper, config.Options.SceneOverridesDirectory);
            SceneXml.MapExport.Framework.InterContainerLODManager.Instance.Initialise(sceneCollection, treeHelper);

            // Process each configuration...
            config.Tasks.ForEachWithIndex((MapMetadataSerialiserTaskBase task, int index) =>
            {
                // Tasks are dispatched on their runtime type; a task that is neither type is
                // skipped without a log message. A failed task does not stop the later ones, and
                // the lambda writes the failure into the captured result.
                if (task is MapMetadataSerialiserTask)
                {
                    // The index is zero-based, so one is added for display; with three tasks the
                    // first shows as [1/3].
                    log.ProfileCtx(LOG_CTX, "Processing Task [{0}/{1}]: {2}", index + 1, config.Tasks.Count(), task.Name);
						MapMetadataSerialiserTask serialiserTask = (MapMetadataSerialiserTask)task;
                    if (!MetadataSerialiser.ProcessMap(log, options.Branch, tree, config.Options, serialiserTask, sceneCollection))
                    {
                        result = Constants.Exit_Failure;
                    }
                    log.ProfileEnd();
                }
                else if (task is MapMetadataSerialiserMergeTask)
                {
                    log.ProfileCtx(LOG_CTX, "Processing Merge Task [{0}/{1}]: {2}", index + 1, config.Tasks.Count(), task.Name);
                    MapMetadataSerialiserMergeTask mergeTask = (MapMetadataSerialiserMergeTask)task;
                    if (!MetadataSerialiser.ProcessMapMerge(log, options.Branch, tree, config.Options, mergeTask, sceneCollection))
                        result = Constants.Exit_Failure;
                    log.ProfileEnd();
                }
            }); // Configurations.ForEach

            // Even when every task reports success, any error logged along the way still makes the
            // run fail.
            if (LogFactory.HasError())
                result = Constants.Exit_Failure;
        }
        catch (Exception ex)
        {
            // Any exception from config loading, tree setup or a task ends the loop early and is
            // reported as failure.
            log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled exception during Map Metadata Serialisation.");
            result = (Constants.Exit_Failure);
        }
        return (result);
    } // Main
} // Program
}
