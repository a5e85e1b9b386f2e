/*
 * Reads the command-line options, builds a CutsceneConcat from the three tool paths and the log,
 * and hands it the split input folder list along with the optional audio and section settings. The
 * value returned by Process is mapped to the process exit code. Logging is set up before anything
 * else and shut down in the finally block, so it is closed on success, on failure and on
 * exceptions. Any exception, including a bad number in an option, is logged and turns into a
 * failure exit code.
 */
using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation
{
    /// <summary>
    /// Console entry point that reads options, runs the concatenation and returns the exit code.
    /// </summary>
    class Program
    {
        #region Constants
        private static readonly string OPTION_INPUTDIR = "inputdir";

        private static readonly string OPTION_OUTPUTDIR = "outputdir";

        private static readonly string OPTION_ANIMCONCAT = "animconcat";

        private static readonly string OPTION_CLIPCONCAT = "clipconcat";

        private static readonly string OPTION_CUTCONCAT = "cutconcat";

        private static readonly string OPTION_AUDIO = "audio";

        private static readonly string OPTION_SECTIONMETHOD = "sectionmethod";

        private static readonly string OPTION_SECTIONDURATION = "sectionduration";

        private static readonly string OPTION_TASK_NAME = "taskname";

        private static readonly string LOG_CTX = "Cutscene Concatenation";
        #endregion // Constants

        [STAThread]
        static int Main(string[] args)
        {
            // The log factory must be initialized before the console target and the universal log
            // are created from it.
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.CreateUniversalLog("CutsceneConcatenation");
            // The code starts as success and is only overwritten by the processing result or by
            // the catch block.
            int returnCode = Constants.Exit_Success;

            try
            {
                // Parse Options
                Getopt opts = new Getopt(args, new LongOption[] {
                    new LongOption(OPTION_INPUTDIR, LongOption.ArgType.Required,
                        "Input directories, comma-separated, in timeline order."),
                    new LongOption(OPTION_OUTPUTDIR, LongOption.ArgType.Required,
                        "Output directory."),
                    new LongOption(OPTION_ANIMCONCAT, LongOption.ArgType.Required,
                        "animconcat filename."),
                    new LongOption(OPTION_CLIPCONCAT, LongOption.ArgType.Required,
                        "clipconcat filename."),
                    new LongOption(OPTION_CUTCONCAT, LongOption.ArgType.Required,
                        "cutconcat filename."),
                    new LongOption(OPTION_AUDIO, LongOption.ArgType.Optional,
                        "Audio file name."),
                    new LongOption(OPTION_SECTIONMETHOD, LongOption.ArgType.Optional,
                        "Section method."),
                    new LongOption(OPTION_SECTIONDURATION, LongOption.ArgType.Optional,
                        "Section duration."),
                    new LongOption(OPTION_TASK_NAME, LongOption.ArgType.Optional,
                        "Asset Pipeline 3 Task Name.")
                });

                string inputDir = opts[OPTION_INPUTDIR] as string;
                string outputDir = opts[OPTION_OUTPUTDIR] as string;
                string animconcatExe = opts[OPTION_ANIMCONCAT] as string;
                string clipconcatExe = opts[OPTION_CLIPCONCAT] as string;
                string cutconcatExe = opts[OPTION_CUTCONCAT] as string;
                // A missing audio option becomes an empty string rather than null before it is
                // passed on.
                string audio = (opts[OPTION_AUDIO] == null) ? string.Empty : opts[OPTION_AUDIO] as string;
                // Absent section options default to 0. A non-numeric value makes int.Parse throw,
                // and the catch below turns that into a failure exit code.
                int sectionMethod = (opts[OPTION_SECTIONMETHOD] == null) ? 0 : int.Parse(opts[OPTION_SECTIONMETHOD] as string);
                int sectionDuration = (opts[OPTION_SECTIONDURATION] == null) ? 0 : int.Parse(opts[OPTION_SECTIONDURATION] as string);
                string taskname = (opts[OPTION_TASK_NAME] == null) ? string.Empty : opts[OPTION_TASK_NAME] as string;

                // The task name is only echoed to the console and the log. It does not change
                // processing.
                if (string.Empty != taskname)
                {
                    Console.WriteLine("TASK: {0}", taskname);
                    log.MessageCtx(LOG_CTX, "TASK: {0}", taskname);
                }

                CutsceneConcat cConcat = new CutsceneConcat(cutconcatExe, clipconcatExe, animconcatExe, log);
                // Empty entries are dropped, so "a,,b," gives ["a", "b"], kept in timeline order.
                // A null input value would make Split throw, and that is reported through the
                // catch.
                string[] folders = inputDir.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Only a result of exactly 0 counts as success. Any other value maps to failure.
                returnCode = (cConcat.Process(folders, outputDir, audio, sectionMethod, sectionDuration) == 0) ?
                    Constants.Exit_Success : Constants.Exit_Failure;
            }
            catch (System.Exception ex)
            {
                // The full exception is logged under the tool context instead of being rethrown,
                // so the caller only sees the failure code.
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled exception during cutscene concatenation process");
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
