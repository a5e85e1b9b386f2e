/*
 * Runs the bounds processor as a command-line tool. It reads a required configuration file, sets
 * up profiling and then logging, and builds the content tree and scene collection once. It then
 * hands each configured task to BoundsProcessor.ProcessMap, with that task's inputs spread into
 * arrays. Config.TheConfig and Profiling.TheProfiler are set here before any task runs, and the
 * profiler choice reads the loaded configuration, so the order of these steps matters. The exit
 * code is 0 on success, 1 when the config option is missing or a task throws, and
 * Constants.Exit_Failure when errors were only logged.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Base.Profiling;
using LORVIVIO.Bounds;
using LORVIVIO.Pipeline.BoundsProcessor.SceneXml;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.BoundsProcessor;
using LORVIVIO.SceneXml;
using LORVIVIO.SceneXml.MapExport.Project.GTA5_NG;

namespace LORVIVIO.Pipeline.BoundsProcessor
{
    internal class Program
    {
        #region Constants

        private static readonly int successExitCode_ = 0;

        /// <summary>
        /// Returned when the config option is missing or a task throws; errors that are only logged
        /// give Constants.Exit_Failure instead.
        /// </summary>
        private static readonly int errorExitCode_ = 1;

        private static readonly String configPathnameOptionName_ = "config";
        
        /// <summary>
        /// When this option is absent, null is passed to LogFactory.Initialize.
        /// </summary>
        private static readonly String logDirectoryOptionName_ = "logdir";
        
        #endregion // Constants

        [STAThread]
        private static int Main(string[] args)
        {
            // Whether config is present is checked explicitly just below, rather than left to the
            // parser.
            LongOption[] opts = new LongOption[] {
                new LongOption(configPathnameOptionName_, LongOption.ArgType.Required, "Configuration filename."),
                new LongOption(logDirectoryOptionName_, LongOption.ArgType.Optional, "Log directory (optional, not recommended).")
            };
            CommandOptions options = new CommandOptions(args, opts);
            // Without a configuration file nothing can run, so the tool exits before logging is
            // set up.
            if (!options.ContainsOption(configPathnameOptionName_))
            {
                Console.Error.WriteLine("Invalid arguments specified to Bounds Processor");
                return (errorExitCode_);
            }

            // Load configuration file.
            String configPathname = (String)options[configPathnameOptionName_];
            // The configuration has to load first because it decides profiling and lists the
            // tasks.
            Config.TheConfig = BoundsProcessorConfig.Load(configPathname);

            // Create our profiler.
            if (Config.TheConfig.Options.Profile)
                Profiling.TheProfiler = ProfilerFactory.CreateProfiler();
            else
                Profiling.TheProfiler = ProfilerFactory.CreateStubProfiler();
            ITask profileTask = Profiling.TheProfiler.StartTask("Main()");

            // Setup Logging
            int returnCode = successExitCode_;
            // Stays null unless logdir is given on the command line.
            String logDirectory = null;
            if (options.ContainsOption(logDirectoryOptionName_))
                logDirectory = (String)options[logDirectoryOptionName_];
            // Logging starts after the profiler, so configuration load failures are not written to
            // the log files.
            LogFactory.Initialize(logDirectory, false);
            LogFactory.CreateUniversalLogFile(Log.StaticLog);
            LogFactory.CreateApplicationConsoleLogTarget();
            
            // Setup Pipeline3 Environment
            ITask loadTask = Profiling.TheProfiler.StartTask("Load scene collection");
            // Built once from the command-line branch and shared by every task, so the load cost
            // is paid a single time and profiled as its own task.
            IContentTree tree = Factory.CreateTree(options.Branch);
            ContentTreeHelper contentTreeHelper = new ContentTreeHelper(tree);
            SceneCollection sceneCollection = new SceneCollection(
                options.Branch, tree, SceneCollectionLoadOption.TopLevelOnly);
            Profiling.TheProfiler.StopTask(loadTask);

            // Loop through tasks; processing into output directories.
            Config.TheConfig.Tasks.ForEach(task => BoundsProcessor.PrepareOutputDirectory(task.Output.Directory));
            // Output directories for all tasks were prepared before this loop, so a task that
            // throws leaves the later tasks' directories prepared but not processed.
            foreach (BoundsProcessorTask task in Config.TheConfig.Tasks)
            {
                // This profiler task is only stopped on success. Any exception stops all remaining
                // tasks and returns 1 at once, skipping profile output and log shutdown.
                ITask processMapTask = Profiling.TheProfiler.StartTask(String.Format("Task: {0}", task.Output.Name));
                // The four Select arrays line up by index: entry i of each comes from the same
                // input. The imaps array is flattened with SelectMany, so it has no such link and
                // its length can differ from the input count.
                String[] sceneXMLs = task.Inputs.Select(input => input.SceneXmlPathname).ToArray();
                String[] sceneBounds = task.Inputs.Select(input => input.BoundsPathname).ToArray();
                String[] inputDirs = task.Inputs.Select(input => input.InputDir).ToArray();
                String[] drawableLists = task.Inputs.Select(input => input.DrawableList).ToArray();
                String[] imaps = task.Inputs.SelectMany(input => input.AdditionalImaps).ToArray();
                String outputDir = task.Output.Directory;
                try
                {
                    BoundsProcessor.ProcessMap(options, task, sceneCollection, sceneXMLs, sceneBounds, 
                        inputDirs, drawableLists, imaps, outputDir, contentTreeHelper);
                    Profiling.TheProfiler.StopTask(processMapTask);
                }
                catch (InvalidDataFormatException ex)
                {
                    // The three handlers differ only in the logged message; each returns 1 on the
                    // first failing task.
                    Log.StaticLog.ToolException(ex, "Invalid data");
                    return (errorExitCode_);
                }
                catch (InvalidDataVersionException ex)
                {
                    Log.StaticLog.ToolException(ex, "Invalid data version");
                    return (errorExitCode_);
                }
                catch (Exception ex)
                {
                    Log.StaticLog.ToolException(ex, "Unexpected error");
                    return (errorExitCode_);
                }
            }

            // Errors logged without an exception, such as a missing transformed drawables
            // directory, still turn the exit code into a failure.
            if (LogFactory.HasError() || Log.StaticLog.HasErrors)
            {
                // Logged errors replace the success code here, while the exceptions above return
                // errorExitCode_ directly.
                returnCode = Constants.Exit_Failure;
            }

            Profiling.TheProfiler.StopTask(profileTask);

            // For example, a process log directory of L gives L\bounds_processor\profile.csv. The
            // log is written even when the stub profiler was chosen.
            String profileFilepath = Path.Combine(LogFactory.ProcessLogDirectory, "bounds_processor", "profile.csv");
            Profiling.TheProfiler.WriteLog(profileFilepath);

            // Runs last, so the messages from the profile write and the error check above are
            // logged before shutdown.
            LogFactory.ApplicationShutdown(LogFactory.ShutdownMode.SimpleLogWarningCountPrompt);
            return returnCode;
        }
    }
}
