/*
 * Runs the asset processor from the command line. It loads a list of configurations and, for each
 * one, opens the input zip files read-only and builds the output zip in memory by running the
 * configured tasks in order. It then writes that zip to disk. RunOperation maps each task's
 * Operation value to a fresh operation object. Every task of a configuration shares the same
 * inputs and the same output archive. The exit code is failure if any configuration failed or any
 * error was logged.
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
using LORVIVIO.Pipeline.AssetProcessor.Operations;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.AssetProcessor;

namespace LORVIVIO.Pipeline.AssetProcessor
{
    /// <summary>
    /// Asset Processor Pipeline Service Program.
    /// </summary>
    class Program
    {
        #region Constants
        private const String LOG_CTX = "Asset Processor";
        private const String OPT_CONFIG = "config";
        private const String OPT_TASKNAME = "taskname";
        /// <summary>
        /// Both options take a value; taskname is only echoed, while config names the file read by
        /// AssetProcessorConfig.Load.
        /// </summary>
        private static readonly LongOption[] _longOptions = new[] {
            new LongOption(OPT_CONFIG, LongOption.ArgType.Required,
                "Asset Processor configuration filename."),
            new LongOption(OPT_TASKNAME, LongOption.ArgType.Required,
                "XGE taskname; echoed to TTY for XGE error log parsing in AP3.")
        };
        #endregion // Constants

        #region Main Method

        /// <summary>
        /// Asset Processor main function.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [STAThread]
        static int Main(string[] args)
        {
            // The log is set up before the options are parsed so that any later failure, including
            // during parsing, can be reported through it.
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.ApplicationLog;

            CommandOptions options = new CommandOptions(args, _longOptions);
            IEnumerable<AssetProcessorConfig> configs = null;
            try
            {
                // Process command-line arguments.
                if (options.ContainsOption(OPT_TASKNAME))
                {
                    // The task name is printed and flushed before the help check, so even a help
                    // run emits it.
                    Console.WriteLine( "TASK: {0}", options[OPT_TASKNAME] );
                    Console.Out.Flush();
                }
                if (options.ShowHelp)
                {
                    Console.WriteLine(options.GetUsage());
                    // Help exits before any configuration is loaded.
                    return Constants.Exit_Success;
                }
                if (!options.ContainsOption(OPT_CONFIG))
                {
                    Console.Error.WriteLine("'{0}' is a required option.", OPT_CONFIG);
                    Console.WriteLine(options.GetUsage());
                    return Constants.Exit_Failure;
                }
                String configFilename = (String)options[OPT_CONFIG];
                // A null result and an empty list are both treated as failures below, so at least
                // one configuration is present past this point.
                configs = AssetProcessorConfig.Load(configFilename, log);
                if (null == configs)
                {
                    log.ToolErrorCtx(LOG_CTX, "Error while loading Asset Processor's config file. Aborting.");
                    return Constants.Exit_Failure;
                }
                if (!configs.Any())
                {
                    log.ToolErrorCtx(LOG_CTX, "No AssetProcessorConfig parsed in the config file. Aborting.");
                    return Constants.Exit_Failure;
                }
            }
            catch (Exception ex)
            {
                // Any exception in this setup phase aborts the whole run before any configuration
                // is processed.
                log.ToolExceptionCtx(LOG_CTX, ex, "The AssetProcessor throw an exception. Aborting.");
                return Constants.Exit_Failure;
            }

            // Process each configuration individually.
            int result = Constants.Exit_Success;
            // Each configuration is independent: a failure or exception in one still lets the
            // following ones run, but result is never reset to success.
            foreach (AssetProcessorConfig config in configs)
            {
                // The output is built only in memory; the file on disk is not touched until the
                // finally block.
                Stream output = new MemoryStream();
                List<Tuple<String, ZipArchive>> inputAssets = null;
                try
                {
                    // The list is created first, so the finally loop always has a list to dispose,
                    // even if a later step throws.
                    inputAssets = new List<Tuple<String, ZipArchive>>();
                    IEnumerable<String> inputs = 
                        config.Inputs.Select(filename =>
                            filename.AbsolutePath);
                    // Every input is checked before deciding, so each missing file is logged
                    // rather than just the first.
                    bool failedConversion = false;
                    foreach (String input in inputs)
                    {
                        if (File.Exists(input))
                        {
                            // Each archive stays open for all tasks and is disposed only in the
                            // finally block.
                            inputAssets.Add(new Tuple<String, ZipArchive>(
                                input, ZipFile.Open(input, ZipArchiveMode.Read)));
                        }
                        else
                        {
                            failedConversion = true;
                            log.ErrorCtx(LOG_CTX, "Input file not found: {0}.", input);
                        }
                    }

                    if (failedConversion)
                    {
                        log.ErrorCtx(LOG_CTX, "Skipping AssetProcessor for {0}.", config.Output.AbsolutePath);
                        // Continue still runs the finally block, but nothing is written to the
                        // output stream, so the existing output file is left untouched.
                        continue;
                    }

                    IEnumerable<AssetProcessorTask> tasks = config.Operations;
                    // In Update mode the archive is written into the stream when it is disposed,
                    // and leaveOpen keeps the MemoryStream usable afterwards, so output.Length is
                    // only non-zero after this using block ends.
                    using (ZipArchive outputArchive = new ZipArchive(output, ZipArchiveMode.Update, true))
                    {
                        // Amalgamate all of the sub-asset zips into a single output zip.
                        foreach (AssetProcessorTask task in tasks)
                        {
                            // Later tasks see the entries added or removed by earlier ones,
                            // because all of them work on the same outputArchive.
                            bool taskSuccessful =
                                RunOperation(task, options, log, inputAssets, outputArchive);

                            // Break out if the last task failed.
                            if (!taskSuccessful)
                            {
                                result = Constants.Exit_Failure;
                                // Breaking stops only the remaining tasks of this configuration;
                                // the partial archive is still disposed and written below.
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from any task are caught per configuration, so processing moves
                    // on to the next one.
                    log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled exception during Asset Processing.");
                    result = Constants.Exit_Failure;
                }
                finally
                {
                    // Inputs are released on every path; after an exception the list holds only
                    // the archives opened so far.
                    foreach (var asset in inputAssets)
                        asset.Item2.Dispose();
                                        
                    // The parent directory is created even when the configuration was skipped.
                    string parentDir = Path.GetDirectoryName(config.Output.AbsolutePath);
                    if (!Directory.Exists(parentDir))
                        Directory.CreateDirectory(parentDir);

                    // Errors logged anywhere, including by operations that returned true, turn
                    // this run into a failure.
                    if (log.HasErrors || LORVIVIO.Base.Logging.Log.StaticLog.HasErrors)
                        result = Constants.Exit_Failure;

                    // The output is written even after a task failure, with FileMode.Create
                    // replacing any existing file; an empty stream (skip) is not written.
                    if (output.Length > 0)
                    {
                        log.MessageCtx(LOG_CTX, "Writing output file: {0}", config.Output.AbsolutePath);
                        using (FileStream fs = new FileStream(config.Output.AbsolutePath, FileMode.Create))
                        {
                            // Writing the archive left the position at the end, so the stream is
                            // rewound before copying.
                            output.Seek(0, SeekOrigin.Begin);
                            output.CopyTo(fs);
                        };
                    }
                    output.Close();
                }
            }
            
            return (result);
        }
        #endregion // Main Method

        #region Task Method
        /// <summary>
        /// Run an Asset Processor Task with specified inputs and output.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="options"></param>
        /// <param name="log"></param>
        /// <param name="inputAssets"></param>
        /// <param name="outputAsset"></param>
        /// <returns></returns>
        private static bool RunOperation(AssetProcessorTask task, CommandOptions options, 
            IUniversalLog log, IEnumerable<Tuple<String, ZipArchive>> inputAssets, ZipArchive outputAsset)
        {
            // A new operation object is created for each task, so no state carries over between
            // tasks.
            IAssetProcessorOperation operation = null;
            switch (task.Operation)
            {
                case Operation.CopyAsset:
                    operation = new CopyAssetOperation();
                    break;
                case Operation.DrawableMerge:
                    operation = new DrawableMergeOperation();
                    break;
                case Operation.Rename:
                    operation = new RenameAnimation();
                    break;
                case Operation.Merge:
                    operation = new MergeFilesOperation();
                    break;
                case Operation.NewEntry:
                    operation = new AddFilesOperation();
                    break;
                case Operation.RemoveFile:
                    operation = new RemoveFilesOperation();
                    break;
                case Operation.MaterialPresetConversion:
                    operation = new MaterialPresetOperation();
                    break;
                case Operation.ModulariseSkeleton:
                    operation = new ModulariseSkeletonOperation();
                    break;
                default:
                    // An Operation value with no case here is logged and returns false, which
                    // stops the remaining tasks for that configuration.
                    log.ToolErrorCtx(LOG_CTX, "Invalid operation: {0}.  Internal tools error.", task.Operation);
                    return (false);
            }

            // The operation's result is returned unchanged, and Main uses it to decide whether to
            // continue.
            return (operation.Run(task, options, log, inputAssets, outputAsset));
        }
        #endregion // Task Method
    }

} // LORVIVIO.Pipeline.AssetProcessor namespace
