/*
 * Runs a command-line tool that packs the files named after its options through a single pipeline
 * processor. Main sets up console logging, parses the options, and then either prints usage or
 * calls Pack. A false result from Pack or any exception becomes a failure exit code, and logging
 * is shut down in every case. Pack derives engine flags from the options, finds the processor by
 * its full name, wraps the trailing file arguments into one process and hands it to the engine's
 * build.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Base.Windows;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.AssetPack
{
    class Program
    {
        #region Fields

        static readonly string AUTHOR = "Build Team";
        static readonly string EMAIL = "*buildteam@studio.example";

        /// <summary>
        /// Pack compares this exactly, with case-sensitive string equality, against each engine
        /// processor's Name. If no processor matches, Pack logs an error and returns false.
        /// </summary>
        static readonly string ASSETPACK_PROCESSOR = "LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor";
        
        static readonly string LOG_CTX = "Asset Pack";
        static readonly string OPTION_REBUILD = "rebuild";
        static readonly string OPTION_FLAG_NO_SYNC = "no-sync";
        static readonly string OPTION_FLAG_NO_XGE = "no-xge";

        /// <summary>
        /// These are the options recognized besides the common ones. Pack tests only whether each
        /// option is present, not any value given with it.
        /// </summary>
        static readonly LongOption[] LONG_OPTIONS = new LongOption[] {
            new LongOption(OPTION_REBUILD, LongOption.ArgType.None,
                "Rebuild data; ignoring timestamp information."),
            new LongOption(OPTION_FLAG_NO_SYNC, LongOption.ArgType.Optional,
                "Disable engine Perforce dependency sync."),
            new LongOption(OPTION_FLAG_NO_XGE, LongOption.ArgType.None,
                "Disable Xoreax XGE parallel processing engine.")
        };

        #endregion // Fields

        #region Main

        [STAThread]
        static int Main(string[] args)
        {
            // Configure Logging.
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.CreateUniversalLog(LOG_CTX);
            
            int exitCode = Constants.Exit_Success;
            CommandOptions options = new CommandOptions(args, LONG_OPTIONS);

            try
            {
                // Help takes priority: usage is printed and Main returns success without packing,
                // while the finally block still shuts logging down.
                if (options.ShowHelp)
                {
                    String programName = Process.GetCurrentProcess().ProcessName;
                    ShowUsage(programName, options);
                    return (Constants.Exit_Success);
                }
                
                if (!Pack(log, options))
                {
                    log.ErrorCtx(LOG_CTX, "Asset packing failed.  See previous errors.");
                    exitCode = Constants.Exit_Failure;
                }
            }
            catch (Exception ex)
            {
                // The failure exit code is set before the dialog is shown, so the exception is
                // reported through the dialog rather than the log.
                exitCode = Constants.Exit_Failure;
                ShowExceptionDialog(ex);
            }
            finally
            {
                // Clean up the static log
                LogFactory.ApplicationShutdown();
            }

            return (exitCode);
        }
        
        /// <summary>
        /// The crash dialog, in a method of its own so that Main runs where the window library
        /// cannot be loaded (it is loaded only when the dialog is shown).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void ShowExceptionDialog(Exception ex)
        {
            ExceptionStackTraceDlg dlg = new ExceptionStackTraceDlg(ex, EMAIL, AUTHOR);
            dlg.ShowDialog();
        }

        static void ShowUsage(String program, CommandOptions options)
        {
            Console.WriteLine(program);
            Console.WriteLine("Usage:");
            Console.WriteLine(options.GetUsage());
        }
        #endregion // Main
        
        #region Methods
        static bool Pack( IUniversalLog log, CommandOptions options )
        {
            // By default, build, sync, parallel processing and asynchronous mode are enabled, and
            // the options can only add rebuild or remove flags. For example, passing rebuild and
            // no-xge gives Build, Sync, Asynchronous and Rebuild.
            EngineFlags flags = Constants.EngineFlags_Build | 
                                Constants.EngineFlags_Sync |
                                Constants.EngineFlags_UseXGE |
                                Constants.EngineFlags_Asynchronous;
            if (options.ContainsOption(OPTION_REBUILD))
                flags |= Constants.EngineFlags_Rebuild;
            if (options.ContainsOption(OPTION_FLAG_NO_SYNC))
                flags &= ~Constants.EngineFlags_Sync;
            if (options.ContainsOption(OPTION_FLAG_NO_XGE))
                flags &= ~Constants.EngineFlags_UseXGE;
            if (options.NoPopups)
                flags &= ~Constants.EngineFlags_Popups;

            Core.IEngine engine = new Pipeline.Engine.Engine2(options.Branch, flags);
            // The tree starts empty and holds only the files created from the trailing arguments
            // below.
            Core.IContentTree tree = Pipeline.Content.Factory.CreateEmptyTree(options.Branch);

            // Find Asset Pack Processor
            Core.IProcessor assetPackProcessor = engine.Processors.Where(p => p.Name.Equals(ASSETPACK_PROCESSOR)).FirstOrDefault();
            
            if (null == assetPackProcessor)
            {
                log.ErrorCtx(LOG_CTX, "Asset Pack Processor not available: {0}.  Aborting.", ASSETPACK_PROCESSOR);
                return (false);
            }

            Core.Build.IInput buildInput = new Core.Build.BuildInput(options.Branch);
            Content.ProcessBuilder builder = new Content.ProcessBuilder(assetPackProcessor, tree);
            // Each trailing argument becomes one input file of the same process, in argument
            // order. With no trailing arguments the process has no inputs but is still built.
            foreach (String filename in options.TrailingArguments)
                builder.Inputs.Add(tree.CreateFile(filename));
            
            buildInput.RawProcesses.Add(builder.ToProcess());
            
            TimeSpan buildTime = new TimeSpan();
            IEnumerable<Core.Build.IOutput> buildOutput;
            // Build's success value becomes Pack's result. The outputs are not examined; only the
            // elapsed time is logged.
            bool result = engine.Build(ref buildInput, out buildOutput, out buildTime);
            log.MessageCtx(LOG_CTX, "Build Took: {0}.", buildTime.ToString());
            return (result);
        }
        #endregion // Methods
    }
}
