/*
 * Command-line entry point that sets up logging and reads the input directories, output directory,
 * merge executable and optional task name. It creates the output folder and runs CutsceneMerge
 * over the comma-separated input folders. A nonzero result from Process deletes the output folder
 * and gives a failure exit code. Exceptions are logged and also give failure, and logging is shut
 * down on every path.
 */
using System;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Animation.Cutscene.CutsceneMerge
{
    class Program
    {
        #region Constants
        private static readonly string OPTION_INPUTDIR = "inputdir";

        private static readonly string OPTION_OUTPUTDIR = "outputdir";

        private static readonly string OPTION_CUTFMERGE = "cutfmerge";

        private static readonly string OPTION_TASK_NAME = "taskname";

        private static readonly string LOG_CTX = "Cutscene Merge";
        #endregion // Constants
        
        [STAThread]
        static int Main(string[] args)
        {
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.CreateUniversalLog("CutsceneMerge");
            int returnCode = Constants.Exit_Success;

            try
            {
                // Parse Options
                Getopt opts = new Getopt(args, new LongOption[] {
                    new LongOption(OPTION_INPUTDIR, LongOption.ArgType.Required, 
                        "Input directory."),
                    new LongOption(OPTION_OUTPUTDIR, LongOption.ArgType.Required, 
                        "Output directory."),
                    new LongOption(OPTION_CUTFMERGE, LongOption.ArgType.Required, 
                        "Cutscene merge tool."),
                    new LongOption(OPTION_TASK_NAME, LongOption.ArgType.Required,
                        "")
                });

                string inputDir = opts[OPTION_INPUTDIR] as string;
                string outputDir = opts[OPTION_OUTPUTDIR] as string;
                string cutfmergeExe = opts[OPTION_CUTFMERGE] as string;
                // An absent task name becomes empty, which suppresses the TASK line below.
                string taskname = (opts[OPTION_TASK_NAME] == null) ? string.Empty : opts[OPTION_TASK_NAME] as string;

                if (string.Empty != taskname)
                {
                    Console.WriteLine("TASK: {0}", taskname);
                    log.MessageCtx(LOG_CTX, "TASK: {0}", taskname);
                }

                log.MessageCtx(LOG_CTX, "Creating directory '{0}'", outputDir);
                // The folder must exist before Process runs, because CopyFiles writes root-level
                // files into it without creating it.
                System.IO.Directory.CreateDirectory(outputDir);
                CutsceneMerge cMerge = new CutsceneMerge(cutfmergeExe, log);
                // Empty entries are dropped, so "a,,b," yields ["a","b"]. The first entry is the
                // reference for shot validation.
                string[] folders = inputDir.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (cMerge.Process(folders, outputDir) != 0)
                {
                    if (System.IO.Directory.Exists(outputDir))
                    {
                        // The recursive delete removes everything in the output folder, including
                        // content that was there before this run.
                        System.IO.Directory.Delete(outputDir, true);
                    }
                    returnCode = Constants.Exit_Failure;
                }
                else
                {
                    returnCode = Constants.Exit_Success;
                }
            }
            catch (System.Exception ex)
            {
                // This path does not delete the output folder, so partial results stay on disk.
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled exception during cutscene merge process");
                returnCode = Constants.Exit_Failure;
            }
            finally
            {
                LogFactory.ApplicationShutdown();
            }
            
            return returnCode;
        }
    }
}
