/*
 * Command-line entry point that loads a collision processor configuration, reads each BND bound
 * file it lists (directly or from zip archives, nested ones included), and runs the configured
 * tasks in order. Main parses options and loads the inputs once. It then hands each task, with
 * both the input file names and the loaded BND files, to RunOperation, which picks the operation
 * class. The first failing task stops the run; a failed task, an exception or LogFactory.HasError
 * returning true gives the failure exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.CollisionProcessor;
using LORVIVIO.Pipeline.CollisionProcessor.AmbientScanner;

namespace LORVIVIO.Pipeline.CollisionProcessor
{

    class Program
    {
        #region Constants
        private static readonly String AUTHOR = "Example Tools";
        private static readonly String EMAIL = "*tools@studio.example";
        private static readonly String LOG_CTX = "Collision Processor";

        /// <summary>
        /// Long option names: config names the required processor configuration file, taskname is
        /// only echoed, and rebuild is passed to every task, where the ambient scanner uses it to
        /// bypass its cache.
        /// </summary>
        private static readonly String OPTION_CONFIG =       "config";
        private static readonly String OPTION_TASKNAME =     "taskname";
        private static readonly String OPTION_REBUILD =      "rebuild";

        /// <summary>
        /// Extensions are compared with the result of Path.GetExtension, which returns only the
        /// last extension, so level.ibn.zip is treated as .zip. string.Equals makes the comparison
        /// case-sensitive.
        /// </summary>
        private static readonly String EXT_STATIC_BOUNDS = ".ibn.zip";
        private static readonly String EXT_ZIP = ".zip";
        private static readonly String EXT_BND = ".bnd";
        #endregion // Constants

        #region Static Controller Methods
        /// <summary>
        /// Main application entry-point.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Set up command-line options and parse the arguments.
            LongOption[] lopts = new LongOption[] {
                new LongOption(OPTION_CONFIG, 
                    LongOption.ArgType.Required, "Processor configuration file."),
                new LongOption(OPTION_TASKNAME, 
                    LongOption.ArgType.Required, "XGE taskname; echoed to TTY for XGE error log parsing in AP3."),
                new LongOption(OPTION_REBUILD,
                    LongOption.ArgType.None, "Rebuild all; ignoring any cached intermediate files.")
            };

            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.CreateUniversalLog(LOG_CTX);

            CommandOptions options = new CommandOptions(args, lopts);
            int exitCode = Constants.Exit_Success;

            // The task name is echoed and flushed before the help and option checks, so it reaches
            // standard output even when the run stops early.
            if (options.ContainsOption(OPTION_TASKNAME))
            {
                System.Console.WriteLine("TASK: {0}", (String)options[OPTION_TASKNAME]);
				System.Console.Out.Flush();
            }

            if (options.ShowHelp)
            {
                String appName = Process.GetCurrentProcess().ProcessName;
                ShowUsage(appName, options);
                return (Constants.Exit_Success);
            }
            // A missing config option is reported to both the log and standard error, followed by
            // the usage text, and ends with the failure code.
            if (!options.ContainsOption(OPTION_CONFIG))
            {
                log.Error("'{0}' is a required option.", OPTION_CONFIG);
                System.Console.Error.WriteLine("'{0}' is a required option.", OPTION_CONFIG);
                System.Console.WriteLine(options.GetUsage());
                return (Constants.Exit_Failure);
            }

            bool rebuild = (options.ContainsOption(OPTION_REBUILD));
            String configFilename = (String)options[OPTION_CONFIG];
            CollisionProcessorConfig config = CollisionProcessorConfig.Load(options.Branch, configFilename);
            try
            {
                // Load input assets.
                IEnumerable<BNDFile> inputAssets;
                using (ProfileContext ctx = new ProfileContext(log, "Loading {0} inputs.",
                    config.InputAssets.Count()))
                {
                    inputAssets = LoadInputs(log, config.InputAssets);
                    log.Message("Loaded {0} BND file inputs.", inputAssets.Count());
                }
                // With no loaded BND files no task runs; the error is logged, and the exit code is
                // decided by the HasError check below.
                if (!inputAssets.Any())
                {
                    log.Error("No inputs; no tasks will be run.  Aborting.");
                }
                else
                {
                    // Run our tasks in order.
                    foreach (CollisionProcessorTask task in config.Tasks)
                    {
                        // Tasks run in configuration order and the first failure stops the loop.
                        // The input file names are passed along with the loaded files because the
                        // ambient scanner hashes them for its cache key.
                        if (!RunOperation(options, log, task, config.InputAssets, inputAssets, rebuild))
                        {
                            log.Error("Failed to run task for operation {0}.  Aborting.",
                                task.Operation);
                            exitCode = Constants.Exit_Failure;
                            break;
                        }
                    }
                }

                // A true result from LogFactory.HasError turns the exit code into failure even
                // when every task succeeded.
                if (LogFactory.HasError())
                    exitCode = Constants.Exit_Failure;
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled exception in Collision Processor");
                exitCode = Constants.Exit_Failure;
            }
            finally
            {
                // Shutdown runs after success, failure and exception alike, before the exit code
                // is returned.
                LogFactory.ApplicationShutdown();
            }

            return (exitCode);
                    
                    
        }

        /// <summary>
        /// Display application usage.
        /// </summary>
        /// <param name="options"></param>
        static void ShowUsage(String program, CommandOptions options)
        {
            System.Console.WriteLine(program);
            System.Console.WriteLine("Usage:");
            System.Console.WriteLine(options.GetUsage());
        }
        #endregion // Static Controller Methods

        #region Static Private Methods
        /// <summary>
        /// Concatenates the BND files from each listed input in order; an input with an unsupported
        /// extension contributes nothing and logs no error here.
        /// </summary>
        private static IEnumerable<BNDFile> LoadInputs(IUniversalLog log, IEnumerable<String> inputAssets)
        {
            List<BNDFile> result = new List<BNDFile>();
            foreach (String assetFilename in inputAssets)
            {
                log.Message("Loading: {0}.", assetFilename);
                result.AddRange(LoadInputsFromFile(assetFilename));
            }
            return (result);
        }

        /// <summary>
        /// A .zip file is opened from disk and each entry is handed to LoadInputsFromStream under
        /// its full entry name; a .bnd file is read directly. Each stream is disposed once its
        /// files are loaded.
        /// </summary>
        private static IEnumerable<BNDFile> LoadInputsFromFile(String filename)
        {
            List<BNDFile> result = new List<BNDFile>();
            String ext = Path.GetExtension(filename);
            if (ext.Equals(EXT_ZIP))
            {
                using (ZipArchive zip = ZipFile.OpenRead(filename))
                {
                    foreach (ZipArchiveEntry zipEntry in zip.Entries)
                    {
                        using (Stream stream = zipEntry.Open())
                        {
                            result.AddRange(LoadInputsFromStream(zipEntry.FullName, stream));
                        }
                    }
                }
            }
            else if (ext.Equals(EXT_BND))
            {
                using (Stream stream = File.OpenRead(filename))
                {
                    result.AddRange(LoadInputsFromStream(filename, stream));
                }
            }

            return (result);
        }

        /// <summary>
        /// Decides by the name's extension. A zip entry that is itself a .zip is opened from the
        /// entry stream and searched recursively to any depth, while directory entries and other
        /// files are skipped.
        /// </summary>
        private static IEnumerable<BNDFile> LoadInputsFromStream(String filename, Stream stream)
        {
            List<BNDFile> result = new List<BNDFile>();
            String ext = Path.GetExtension(filename);
            if (ext.Equals(EXT_ZIP))
            {
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry zipEntry in zip.Entries)
                    {
                        using (Stream subStream = zipEntry.Open())
                        {
                            result.AddRange(LoadInputsFromStream(zipEntry.FullName, subStream));
                        }
                    }
                }
            }
            else if (ext.Equals(EXT_BND))
            {
                result.Add(BNDFile.Load(stream));
            }

            return (result);
        }

        /// <summary>
        /// Run Collision Processor operation.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private static bool RunOperation(CommandOptions options, IUniversalLog log, CollisionProcessorTask task, 
            IEnumerable<String> inputFiles, IEnumerable<BNDFile> inputAssets, bool rebuild)
        {
            // Only the ambient scan operation is handled. A new operation object is created per
            // task, so its structure definitions are loaded again for each task.
            switch (task.Operation)
            {
                case Operation.AmbientScan:
                    AmbientScannerOperation ambientScanner = new AmbientScannerOperation();
                    return (ambientScanner.Run(options, log, task, inputFiles, inputAssets, rebuild));
            }
            log.Error("Invalid operation or operation not implemented: {0}.  Ignoring.", task.Operation);
            return (false);
        }
        #endregion // Private Methods
    } // Program
}
