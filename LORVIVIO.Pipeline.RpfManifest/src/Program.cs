/*
 * Builds a manifest file from optional dependency inputs and writes it to the path given by the
 * output option. Main parses the long options, echoes the task name, and checks that an output
 * path was supplied. It then feeds each input that was supplied into one in-memory ManifestFile,
 * in a fixed order: map, bounds, instance placement listing, then asset bindings. After that it
 * creates the output directory if needed and saves. A missing input file is logged and marks the
 * run as failed, but the later steps still run and the manifest is still saved; an exception skips
 * the remaining steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.InstancePlacement;
using LORVIVIO.Pipeline.Services.Platform.Manifest;

namespace LORVIVIO.Pipeline.RpfManifest
{
    class Program
    {
        #region Constants
        /// <summary>
        /// Context tag passed to every log call in Main, so this tool's messages can be told apart
        /// in shared logs.
        /// </summary>
        private static readonly String LOG_CTX = "RPF Manifest";
        /// <summary>
        /// These names are both the command-line option names and the keys used to read the values
        /// back from options; each pair must match exactly.
        /// </summary>
        private static readonly String OPTION_TASKNAME = "taskname";
        private static readonly String OPTION_OUTPUT = "output";
        private static readonly String OPTION_MAP = "map";
        private static readonly String OPTION_BOUNDS = "bounds";
        private static readonly String OPTION_ASSETBINDING = "assetbindings";
        private static readonly String OPTION_INSTANCE_PLACEMENT = "instancePlacement";
        #endregion // Constants

        [STAThread]
        static int Main(string[] args)
        {
            // Every option is declared as optional, so the required output path is enforced by
            // hand after parsing.
            LongOption[] opts = new LongOption[] {
                new LongOption(OPTION_TASKNAME, LongOption.ArgType.OptionalArgument,
                    "XGE taskname; echoed to TTY for XGE error log parsing in AP3."),
                new LongOption(OPTION_OUTPUT, LongOption.ArgType.OptionalArgument,
                    "Output manifest file (.imf)."),
                new LongOption(OPTION_MAP, LongOption.ArgType.OptionalArgument,
                    "Input SceneXml map additions file for map dependencies."),
                new LongOption(OPTION_BOUNDS, LongOption.ArgType.OptionalArgument,
                    "Input additions file for bounds processor dependencies."),
                new LongOption(OPTION_INSTANCE_PLACEMENT, LongOption.ArgType.OptionalArgument,
                    "Input additions XML listing file for instance placement processor dependencies."),
                new LongOption(OPTION_ASSETBINDING, LongOption.ArgType.OptionalArgument,
                    "Input Asset Binding file dependencies.")
            };

            // Logging is set up before anything else because every failure path after this,
            // including the output-option check, reports through log.
            LogFactory.Initialize(null, true);
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.CreateUniversalLog("RpfManifest");
            CommandOptions options = new CommandOptions(args, opts);

            if (options.ContainsOption(OPTION_TASKNAME))
            {
                // The task name is written and flushed before the help and validation checks, so
                // it appears even when the run fails early.
                Console.WriteLine("TASK: {0}", (String)options[OPTION_TASKNAME]);
                System.Console.Out.Flush();
            }

            if (options.ShowHelp)
            {
                Console.WriteLine(options.GetUsage());
                // Printing help counts as a failed run, and no manifest is produced.
                return (Constants.Exit_Failure);
            }
            // A missing, empty or whitespace-only output path stops the run before any input is
            // read.
            if (!options.ContainsOption(OPTION_OUTPUT) || string.IsNullOrWhiteSpace((String)options[OPTION_OUTPUT]))
            {
                log.ErrorCtx(LOG_CTX, "Manifest output file not specified or invalid format.");
                return (Constants.Exit_Failure);
            }

            // Starts as success, and later steps only ever set it to failure, never back, so one
            // failed step fails the whole run while the remaining steps still execute.
            int result = Constants.Exit_Success;
            try
            {
                String manifestFilename = (String)options[OPTION_OUTPUT];
                // For a bare filename such as "out.imf" this is empty, which is why the
                // directory-creation check tests for that case.
                String manifestDirectory = Path.GetDirectoryName(manifestFilename);
                // Dependencies build up in this object in memory, and nothing is written until
                // Save is called.
                ManifestFile file = new ManifestFile(log, manifestFilename);

                if (options.ContainsOption(OPTION_MAP))
                {
                    String mapDepsFilename = (String)options[OPTION_MAP];
                    if (File.Exists(mapDepsFilename))
                    {
                        log.MessageCtx(LOG_CTX, "Adding map dependencies from {0}.", mapDepsFilename);
                        file.AddMapDependencies(mapDepsFilename);
                    }
                    else
                    {
                        log.ErrorCtx(LOG_CTX, "Failed to add map dependencies from {0}.  File does not exist.", mapDepsFilename);
                        result = Constants.Exit_Failure;
                    }
                }
                if (options.ContainsOption(OPTION_BOUNDS))
                {
                    String boundsDepsFilename = (String)options[OPTION_BOUNDS];
                    if (File.Exists(boundsDepsFilename))
                    {
                        log.MessageCtx(LOG_CTX, "Adding bounds dependencies from {0}.", boundsDepsFilename);
                        file.AddBoundsDependencies(boundsDepsFilename);
                    }
                    else
                    {
                        log.ErrorCtx(LOG_CTX, "Failed to add bounds dependencies from {0}.  File does not exist.", boundsDepsFilename);
                        result = Constants.Exit_Failure;
                    }
                }

                if (options.ContainsOption(OPTION_INSTANCE_PLACEMENT))
                {
                    String listingDepsFilename = (String)options[OPTION_INSTANCE_PLACEMENT];
                    if (File.Exists(listingDepsFilename))
                    {
                        // The listing file is an indirection: it yields a list of file paths, and
                        // each path is checked separately and added through AddMapDependencies,
                        // the same call the map option uses. A missing listed file fails the run,
                        // but the rest of the entries are still added.
                        IEnumerable<String> dependencies = InstancePlacementManifest.Deserialize(listingDepsFilename);
                        foreach (String dependency in dependencies)
                        {
                            if (File.Exists(dependency))
                            {
                                log.MessageCtx(LOG_CTX, "Adding instance placement dependencies from {0}.", dependency);
                                file.AddMapDependencies(dependency);
                            }
                            else
                            {
                                log.ErrorCtx(LOG_CTX, "Failed to add instance placement dependencies from {0}.  File does not exist.", dependency);
                                result = Constants.Exit_Failure;
                            }
                        }
                    }
                    else
                    {
                        log.ErrorCtx(LOG_CTX, "Failed to add instance placement dependencies from listing file {0}.  File does not exist.", listingDepsFilename);
                        result = Constants.Exit_Failure;
                    }
                }

                // Add in HD TXD asset bindings.
                if (options.ContainsOption(OPTION_ASSETBINDING))
                {
                    String filename = (String)options[OPTION_ASSETBINDING];
                    if (File.Exists(filename))
                    {
                        log.MessageCtx(LOG_CTX, "Adding asset bindings from {0}.", filename);
                        // The returned sequence is lazy, so Count() and AddRange each enumerate it
                        // and create the binding objects again; the XML itself was already loaded
                        // inside ReadAssetBindings.
                        IEnumerable<HDTXDAssetBinding> assetBindings = ReadAssetBindings(filename);
                        log.MessageCtx(LOG_CTX, "Loaded {0} HD TXD asset bindings.", assetBindings.Count());
                        file.HDTXDAssetBindings.AddRange(assetBindings);
                    }
                    else
                    {
                        log.ErrorCtx(LOG_CTX, "Failed to add asset bindings from {0}.  File does not exist.", filename);
                        result = Constants.Exit_Failure;
                    }
                }

                // The directory is created only when the path has a directory part that does not
                // yet exist; a bare filename is written to the working directory.
                if (!String.IsNullOrEmpty(manifestDirectory) && !Directory.Exists(manifestDirectory))
                    Directory.CreateDirectory(manifestDirectory);

                log.MessageCtx(LOG_CTX, "Saving manifest file {0}.", manifestFilename);
                // Save runs even if earlier inputs failed, so a partial manifest can be written
                // while the exit code still reports failure.
                if (!file.Save(manifestFilename))
                {
                    log.ErrorCtx(LOG_CTX, "Failed to save manifest file: {0}.", manifestFilename);
                    result = Constants.Exit_Failure;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while reading inputs or saving ends up here, and the steps
                // after the point of failure are skipped.
                log.ToolExceptionCtx(LOG_CTX, ex, 
                    "Unhandled exception during RPF Manifest construction.");
                result = Constants.Exit_Failure;
            }

            return (result);
        }

        /// <summary>
        /// Read in the HDTXDAssetBinding.xml file.
        /// </summary>
        private static IEnumerable<HDTXDAssetBinding> ReadAssetBindings(String filename)
        {
            // Load throws if the file is malformed; that exception reaches Main's catch block and
            // turns into a failed exit code.
            XDocument xmlDoc = XDocument.Load(filename);
            // The XPath starts at the document root, so only Item elements directly under a root
            // named HDTxdAssetBindings match. A file with any other root yields zero bindings and
            // no error.
            IEnumerable<XElement> assetBindings = xmlDoc.Root.XPathSelectElements(
                "/HDTxdAssetBindings/Item");
            // Each matching element is handed to the binding constructor, which does its own
            // parsing when the sequence is enumerated.
            return (assetBindings.Select(xmlItem =>
                new HDTXDAssetBinding(xmlItem)));
        }
    }

} // LORVIVIO.Pipeline.RpfManifest namespace
