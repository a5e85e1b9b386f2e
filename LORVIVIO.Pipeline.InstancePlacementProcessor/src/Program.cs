/*
 * Runs instance placement work from the command line: it parses options, builds the branch's
 * content tree, then runs one mode chosen by flag. The flags are checked in the order preview,
 * extract, splitTextures, boundsManifest, and otherwise the config file is used. The extract,
 * splitTextures and boundsManifest modes run their own worker over the config tasks and return
 * directly. Preview and the default config path fall through to a shared loop that runs one
 * InstancePlacementProcessor per task. That loop gathers scene filenames and manifest
 * dependencies, and can write one manifest for the whole run. The exit code starts as success and
 * becomes failure on missing preview inputs, a failed task, a logged error in the shared loop, or
 * any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.SceneXml.MapExport;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections.MapDataExtensions;
using System.Xml.Linq;
using LORVIVIO.SceneXml;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.InstancePlacementProcessor
{
    class Program
    {
        #region Private Constants
        /// <summary>
        /// Used as the context of every log message and as the name of the universal log.
        /// </summary>
        private static readonly String LOG_CTX = "Instance Placement";

        /// <summary>
        /// These strings are the long option names that ContainsOption and the indexer look up, so
        /// renaming one changes the command line the tool accepts.
        /// </summary>
        private static readonly String OPT_CONFIG = "config";
        private static readonly String OPT_REBUILD = "rebuild";
        private static readonly String OPT_PREVIEW = "preview";
        private static readonly String OPT_INPUT_ZIP = "zip";
        private static readonly String OPT_INPUT_TEXTURE = "texture";
        private static readonly String OPT_GENERATE_MAP_DATA_INFO = "generateMapDataInfo";
        private static readonly String OPT_SERIALISE_MANIFEST_DATA = "serialiseManifest";
        private static readonly String OPT_EXTRACT_INSTANCE_DATA = "extract";
        private static readonly String OPT_SPLIT_TEXTURES = "splitTextures";
        private static readonly String OPT_BOUNDS_MANIFEST = "boundsManifest";
        #endregion // Private Constants

        static int Main(string[] args)
        {
            // Only failure paths overwrite this, so a run that reaches the end untouched exits
            // with success.
            int result = Constants.Exit_Success;
            // config, zip and texture take a value; every other option is a plain flag whose
            // presence alone turns it on.
            LongOption[] lopts = new LongOption[] 
            {
                new LongOption(OPT_CONFIG, LongOption.ArgType.Required, 
                    "Instance placement configuration XML filename."),
                new LongOption(OPT_REBUILD, LongOption.ArgType.None, 
                    "Force rebuild flag."),
                new LongOption(OPT_PREVIEW, LongOption.ArgType.None, 
                    "Preview."),
                new LongOption(OPT_INPUT_ZIP, LongOption.ArgType.Required, 
                    "Input zip used for previewing."),
                new LongOption(OPT_INPUT_TEXTURE, LongOption.ArgType.Required, 
                    "Input texture used for previewing."),
                new LongOption(OPT_GENERATE_MAP_DATA_INFO, LongOption.ArgType.None,
                    "Generate map data info file."),
                new LongOption(OPT_SERIALISE_MANIFEST_DATA, LongOption.ArgType.None,
                    "Serialise the manifest data to the cache."),
                new LongOption(OPT_EXTRACT_INSTANCE_DATA, LongOption.ArgType.None,
                    "Extracts all instance definitions from SceneXMLs."),
                new LongOption(OPT_SPLIT_TEXTURES, LongOption.ArgType.None,
                    "Splits up a global texture into its region specific texture."),
                new LongOption(OPT_BOUNDS_MANIFEST, LongOption.ArgType.None,
                    "Generates a bounds manifest file for the supplied area."),
            };
            // Branch and ShowHelp, used throughout Main, come from this parsed object rather than
            // from lopts.
            CommandOptions options = new CommandOptions(args, lopts);

            // The log is created before the try block so the catch block can still report through
            // it.
            IUniversalLog log = LogFactory.CreateUniversalLog(LOG_CTX);
            IUniversalLogFile logFile = LogFactory.CreateUniversalLogFile(log);
            LogFactory.CreateApplicationConsoleLogTarget();

            try
            {
                // Help is checked before the content tree loads, so it works without a valid
                // branch.
                if (options.ShowHelp)
                {
                    log.MessageCtx(LOG_CTX, options.GetUsage());
                    return (result);
                }

                // The tree and its helper are built once and handed to whichever worker the chosen
                // mode creates.
                IContentTree tree = LORVIVIO.Pipeline.Content.Factory.CreateTree(options.Branch);
                ContentTreeHelper contentTreeHelper = new ContentTreeHelper(tree);

                // Load runs before any mode is chosen, so every mode, including extract and
                // splitTextures, runs after it.
                InstancePlacementProcessor.Load(options.Branch, tree, contentTreeHelper, log);

                // When several mode flags are given, only the first in the if/else chain runs; for
                // example "-preview -extract" previews and ignores extract.
                bool preview = options.ContainsOption(OPT_PREVIEW);
                bool extract = options.ContainsOption(OPT_EXTRACT_INSTANCE_DATA);
                bool splitTextures = options.ContainsOption(OPT_SPLIT_TEXTURES);
                bool boundsManifest = options.ContainsOption(OPT_BOUNDS_MANIFEST);

                // Only the preview and default branches leave this set for the main processing
                // below; the other branches return before it is read.
                InstancePlacementSerialiserConfig placementConfig = null;
                if (preview)
                {
                    // Both missing inputs are reported before returning, so the user sees every
                    // problem at once.
                    if (!options.ContainsOption(OPT_INPUT_ZIP))
                    {
                        log.ErrorCtx(LOG_CTX, "Input zip file was not specified.  Unable to preview.");
                        result = Constants.Exit_Failure;
                    }
                    if (!options.ContainsOption(OPT_INPUT_TEXTURE))
                    {
                        log.ErrorCtx(LOG_CTX, "Input texture file was not specified.  Unable to preview.");
                        result = Constants.Exit_Failure;
                    }

                    if (result == Constants.Exit_Failure)
                    {
                        log.MessageCtx(LOG_CTX, options.GetUsage());
                        return (Constants.Exit_Failure);
                    }

                    // Both options were checked as present above, so these lookups read values the
                    // user supplied.
                    String inputZip = options[OPT_INPUT_ZIP] as String;
                    String inputTexture = options[OPT_INPUT_TEXTURE] as String;

                    // Preview builds its configuration from the zip and texture instead of a
                    // config file, then continues into the main processing with preview set to
                    // true.
                    placementConfig = InstancePlacementProcessor.CreatePreviewConfiguration(
                        inputZip, inputTexture);
                }
                else if (extract)
                {
                    // Extract reads the same serialiser config type as the default path but uses
                    // only each task's placement type.
                    String filename = options[OPT_CONFIG] as String;
                    placementConfig = new InstancePlacementSerialiserConfig(filename);

                    Extractor definitionExtractor = new Extractor(options.Branch, tree, contentTreeHelper, log);
                    // For each task the archetype list is generated before Process is called on
                    // the same placement type.
                    foreach (InstancePlacementSerialiserTask task in placementConfig.Tasks)
                    {
                        definitionExtractor.GenerateArchetypeList(task.PlacementType);
                        definitionExtractor.Process(task.PlacementType);
                    }

                    // This returns before the LogFactory.HasError check, so errors that are only
                    // logged here still give a success exit code.
                    return (Constants.Exit_Success);
                }
                else if (splitTextures)
                {
                    String filename = options[OPT_CONFIG] as String;
                    // Texture splitting reads a separate texture config type whose tasks name an
                    // input texture, a bounds manifest XML and an output.
                    InstancePlacementTextureSerialiserConfig config =
                        new InstancePlacementTextureSerialiserConfig(filename);
                    TextureSplicer splicer = new TextureSplicer(options.Branch, tree, contentTreeHelper, log);
                    foreach (InstancePlacementTextureSerialiserTask task in config.Tasks)
                    {
                        // The first failing task stops the run; later tasks are not attempted.
                        if (!splicer.SpliceTextures(task.InputTexture.TextureFilename, 
                            task.BoundsManifestXML, task.Output))
                        {
                            return (Constants.Exit_Failure);
                        }
                    }
                    // Reached only when every task's splice returned true.
                    return (Constants.Exit_Success);
                }
                else if (boundsManifest)
                {
                    String filename = options[OPT_CONFIG] as String;
                    placementConfig = new InstancePlacementSerialiserConfig(filename);

                    // The generator's boolean result alone decides the exit code for this mode.
                    BoundsManifest generator = new BoundsManifest(options.Branch, tree, contentTreeHelper, log);
                    // Only the first task of the configuration is used; a configuration with no
                    // tasks passes null.
                    if (!generator.GenerateBoundsManifest(placementConfig.Tasks.FirstOrDefault()))
                    {
                        return (Constants.Exit_Failure);
                    }

                    return (Constants.Exit_Success);
                }
                else
                {
                    // Without a config file there is nothing to process, so usage is printed and
                    // the exit code is still success.
                    if (options.ShowHelp || !options.ContainsOption(OPT_CONFIG))
                    {
                        log.MessageCtx(LOG_CTX, options.GetUsage());
                        return (result);
                    }
                    // The default path reads the config file here and then shares the main
                    // processing with preview.
                    String filename = options[OPT_CONFIG] as String;
                    placementConfig = new InstancePlacementSerialiserConfig(filename);
                }
                
                #region Main Processing
                // This flag is passed unchanged to every task's Process call.
                bool generateMapDataInfo = false;
                if (options.ContainsOption(OPT_GENERATE_MAP_DATA_INFO))
                {
                    generateMapDataInfo = true;
                }

                bool serialiseManifest = false;
                if (options.ContainsOption(OPT_SERIALISE_MANIFEST_DATA))
                {
                    serialiseManifest = true;
                }
                // Scene filenames in first-seen order without repeats; for example, tasks with
                // inputs [s1, s2] and [s2, s3] give [s1, s2, s3].
                List<String> cacheFiles = new List<String>();
                List<ManifestDependency> dependencies = new List<ManifestDependency>();
                // This stays empty unless serialiseManifest is set, and it is only read under that
                // same flag.
                String cacheFile = "";
                if (serialiseManifest)
                {
                    // The manifest for the whole run is written to the first output of the first
                    // task; a configuration with no tasks or outputs throws here.
                    cacheFile = placementConfig.Tasks.First().Outputs.First().ManifestFile;
                }

                foreach (InstancePlacementSerialiserTask task in placementConfig.Tasks)
                {
                    // Only each input's SceneFilename is recorded in the manifest list, not the
                    // rest of the input.
                    IEnumerable<String> filenames = task.Inputs.Select(input => input.SceneFilename);
                    foreach (String inputFile in filenames)
                    {
                        // Scene files shared by several tasks are listed once in the manifest.
                        if (!cacheFiles.Contains(inputFile))
                        {
                            cacheFiles.Add(inputFile);
                        }
                    }

                    // A new processor is made per task, and all of them share the config's Options
                    // and the preview and serialiseManifest flags.
                    InstancePlacementProcessor processor =
                        new InstancePlacementProcessor(placementConfig.Options, task, preview, serialiseManifest); 
                    processor.Process(generateMapDataInfo);
                    // Dependencies from all tasks are gathered so one manifest covers the whole
                    // run.
                    dependencies.AddRange(processor.ManifestDependencies);
                }
                
                if (serialiseManifest)
                {
                    List<Scene> scenes = new List<Scene>();
                    InteriorContainerNameMap nameMap = new InteriorContainerNameMap();
                    // An empty scene list is enough because the serialiser is only used here to
                    // write manifest data.
                    SceneSerialiserIMAP serialiser = new SceneSerialiserIMAP(options.Branch, scenes.ToArray(), 
                        null, null, "", "", nameMap, null);
                    // The manifest is built from the collected scene files first. The dependencies
                    // are then written into that same document, which is saved last to the first
                    // task's manifest path.
                    XDocument doc = Manifest.CreateManifestFile(cacheFiles);
                    serialiser.WriteManifestData(doc, dependencies);
                    Manifest.SaveManifestFile(doc, cacheFile);
                }
                // Errors logged without throwing still turn the run into a failure exit code.
                if (LogFactory.HasError())
                {
                    result = Constants.Exit_Failure;
                }
                #endregion // Main Processing
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into a failure exit code rather than ending
                // the process unhandled.
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled exception during Instance Placement.");
                // The caller sees only the failure code; the details are in the logged exception.
                result = Constants.Exit_Failure;
            }
            
            // This is the single exit for the preview and default paths and for any caught
            // exception.
            return (result);
        }
    }
}
