/*
 * Runs the cutscene slice-and-dice step from the command line. It reads the shot list from
 * data.cutpart in the input directory and the scene's reel time ranges from the metadata XML under
 * the branch export path. For each shot it cuts and concatenates the body and face master .anim
 * and .clip files with external tools, merges the per-shot results back into scene-length files,
 * and rebuilds the cut metadata. Each step returns a bool chained with &&, so the first failure
 * skips every later tool call. The exit code is 0 on success and 1 on any failure, and a failed
 * run deletes the output directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;

namespace LORVIVIO.Pipeline.Animation.Cutscene.SliceDice
{

    /// <summary>
    /// Program class, command-line entry.
    /// </summary>
    class Program
    {
        #region Constants

        /// <summary>
        /// Long option names. Main registers each with a required argument and reads its value back
        /// by the same key, so changing a string changes the command line.
        /// </summary>
        private static readonly String OPTION_INPUTDIR = "inputdir";

        private static readonly String OPTION_OUTPUTDIR = "outputdir";

        private static readonly String OPTION_ANIMEDITEXE = "animedit";

        private static readonly String OPTION_CLIPEDITEXE = "clipedit";

        private static readonly String OPTION_CLIPCONCATEXE = "clipconcat";

        private static readonly String OPTION_ANIMCONCATEXE = "animconcat";

        private static readonly String OPTION_CUTFCONCATEXE = "cutfconcat";

        private static readonly String OPTION_CUTFREBUILDEXE = "cutfrebuild";

        private static readonly String OPTION_SCENENAME = "scenename";

        private static readonly String OPTION_MISSIONNAME = "missionname";
        
        private static readonly String OPTION_TASK_NAME = "taskname";
        
        /// <summary>
        /// Log context.
        /// </summary>
        private static readonly String LOG_CTX = "Slice Dice";

        #endregion // Constants

        #region Main

        /// <summary>
        /// Returns the process exit code: 0 only when every check and tool call succeeded, and 1
        /// for missing inputs, any tool failure or any exception.
        /// </summary>
        static int Main(String[] args)
        {
            // Setup the logging for this application
            LogFactory.Initialize(null);
            LogFactory.CreateApplicationConsoleLogTarget();
            // The log is created before the try block so the catch handler can report through it;
            // LogFactory.ApplicationShutdown in finally flushes it on every return path.
            IUniversalLog log = LogFactory.CreateUniversalLog("SliceDice");
            
            LongOption[] lopts = new LongOption[] {
                new LongOption(OPTION_INPUTDIR, LongOption.ArgType.Required, 
                    "Input directory."),
                new LongOption(OPTION_OUTPUTDIR, LongOption.ArgType.Required, 
                    "Output directory."),
                new LongOption(OPTION_ANIMEDITEXE, LongOption.ArgType.Required, 
                    "animedit filename."),
                new LongOption(OPTION_CLIPEDITEXE, LongOption.ArgType.Required, 
                    "clipedit filename."),
                new LongOption(OPTION_CLIPCONCATEXE, LongOption.ArgType.Required, 
                    "clipconcat filename."), 
                new LongOption(OPTION_ANIMCONCATEXE, LongOption.ArgType.Required, 
                    "animconcat filename."), 
                new LongOption(OPTION_CUTFCONCATEXE, LongOption.ArgType.Required, 
                    "cutfconcat filename."),
                new LongOption(OPTION_CUTFREBUILDEXE, LongOption.ArgType.Required,
                    ""),
                new LongOption(OPTION_SCENENAME, LongOption.ArgType.Required,
                    ""),
                new LongOption(OPTION_MISSIONNAME, LongOption.ArgType.Required,
                    ""),
                new LongOption(OPTION_TASK_NAME, LongOption.ArgType.Required,
                    "Asset Pipeline 3 Task Name.")
            };

            try
            {
                // Parse Arguments.
                CommandOptions options = new CommandOptions(args, lopts);

                // Each value is read with as, so a non-string value becomes null. A null input or
                // output directory or scene name later throws inside Path, Directory or ToLower
                // calls, which ends in the catch block with exit code 1.
                String inputDirectory = options[OPTION_INPUTDIR] as String;
                String outputDirectory = options[OPTION_OUTPUTDIR] as String;
                String animEditExe = options[OPTION_ANIMEDITEXE] as String;
                String clipEditExe = options[OPTION_CLIPEDITEXE] as String;
                String animConcatExe = options[OPTION_ANIMCONCATEXE] as String;
                String clipConcatExe = options[OPTION_CLIPCONCATEXE] as String;
                String cutfConcatExe = options[OPTION_CUTFCONCATEXE] as String;
                String cutfRebuildExe = options[OPTION_CUTFREBUILDEXE] as String;
                String sceneName = options[OPTION_SCENENAME] as String;
                String missionName = options[OPTION_MISSIONNAME] as String;
                // AP3 Pipeline Server.
                String taskName = (options[OPTION_TASK_NAME] == null ? String.Empty :
                    (options[OPTION_TASK_NAME] as String));
                // The task name is optional: a null option becomes an empty string and nothing is
                // printed; otherwise it goes to both the console and the log.
                if (String.Empty != taskName)
                {
                    Console.WriteLine("TASK: {0}", taskName);
                    log.MessageCtx(LOG_CTX, "TASK: {0}", taskName);
                }
                
                // Created before any input checks, so an early return for missing inputs leaves it
                // in place; only the failure path after the tools run deletes it.
                if (!Directory.Exists(outputDirectory))
                    Directory.CreateDirectory(outputDirectory);

                // check for cutfiles.
                String cutpartFilename = Path.Combine(inputDirectory, "data.cutpart");
                // data.cutpart supplies the shot names and their order; without it there is
                // nothing to cut.
                if (!File.Exists(cutpartFilename))
                {
                    log.ErrorCtx(LOG_CTX, "File '{0}' does not exist.", cutpartFilename);
                    return (1);
                }

                String[] cutpartnames = SliceAndDice.ParseCutPartFile(cutpartFilename);
                // Names come back lowercased in document order, and that order decides how shots
                // are merged into the scene-length files later.
                if (cutpartnames.Length == 0)
                {
                    log.ErrorCtx(LOG_CTX, "File '{0}' does not contain any shot information.", cutpartFilename);
                    return (1);
                }
                
                // Compute export path.
                String metaFilename = String.Format(@"{0}\anim\cutscene\{1}\{2}.xml", 
                    options.Branch.Export, missionName, sceneName );
                // Example: export root E:\export, mission m01 and scene intro give
                // E:\export\anim\cutscene\m01\intro.xml. missionName and sceneName are used
                // exactly as passed here, with no case change.
                if (!File.Exists(metaFilename))
                {
                    log.ErrorCtx(LOG_CTX, "Expected EST metadata file '{0}' does not exist.", metaFilename);
                    return (1);
                }

                // create slice and dice list
                Dictionary<String, List<SliceAndDice.Item>> dictionary = SliceAndDice.ParseMetaFile(metaFilename, (sceneName.ToLower()));
                // ParseMetaFile keeps only reels whose EditName matches the scene and keys them by
                // the lowercased name, so the dictionary holds at most that one key. Passing this
                // check makes the lookup inside the shot loop safe from a missing key.
                if (dictionary.Count == 0)
                {
                    log.ErrorCtx(LOG_CTX, "Metadata EST file '{0}' contains no entry for scene '{1}'", metaFilename, (sceneName.ToLower()));
                    return (1);
                }

                // get master files
                String[] animFiles = Directory.GetFiles(inputDirectory, "*.anim");
                String[] clipFiles = Directory.GetFiles(inputDirectory, "*.clip");
                // Face masters are read from a faces subfolder of the input directory; if it is
                // absent, GetFiles throws DirectoryNotFoundException and the run ends in the catch
                // block.
                String[] animFilesFace = Directory.GetFiles(Path.Combine(inputDirectory, "faces"), "*.anim");
                String[] clipFilesFace = Directory.GetFiles(Path.Combine(inputDirectory, "faces"), "*.clip");

                bool success = true;
                // Shots are taken in cutpart order and each is compared with every reel of the
                // scene, so a shot named by several reels is cut once per reel.
                foreach (String shotname in cutpartnames)
                {
                    bool match = false;
                    foreach (SliceAndDice.Item item in dictionary[(sceneName.ToLower())])
                    {
                        if (item.ShotName == shotname)
                            match = true;

                        // Because && short-circuits, no further tools run once any call fails, but
                        // the loops keep going so every shot missing from the metadata is still
                        // logged.
                        if (item.ShotName == shotname)
                        {
                            // conditionally merge slices
                            success = success && SliceAndDice.GenerateShotAnimationsToRange(animEditExe, animConcatExe, animFiles,
                                             outputDirectory, item.ShotName, item.Ranges, log);
                            success = success && SliceAndDice.GenerateShotAnimationsToRange(animEditExe, animConcatExe, animFilesFace,
                                             outputDirectory, item.ShotName, item.Ranges, log);
                            success = success && SliceAndDice.GenerateShotClipsToRange(clipEditExe, clipConcatExe, clipFiles, 
                                             outputDirectory, item.ShotName, item.Ranges, log);
                            success = success && SliceAndDice.GenerateShotClipsToRange(clipEditExe, clipConcatExe, clipFilesFace, 
                                             outputDirectory, item.ShotName, item.Ranges, log);
                        }
                    }
                    // A cutpart shot with no matching reel fails the whole run, even when all tool
                    // calls succeeded.
                    if (!match)
                    {
                        log.ErrorCtx(LOG_CTX, "Entry '{0}' mismatch from cutpart/meta file.", shotname);
                        success = false;
                    }
                }

                // merge other folders
                success = success && SliceAndDice.GenerateAnimationsToRange(animConcatExe, cutpartnames, animFiles, outputDirectory, log);
                // Together with the body call before it, these merge every shot's output for each
                // master into one scene-length file, taking shots in cutpart order; masters whose
                // name ends in _face go to a faces subfolder.
                success = success && SliceAndDice.GenerateAnimationsToRange(animConcatExe, cutpartnames, animFilesFace, outputDirectory, log);
                success = success && SliceAndDice.GenerateClipsToRange(clipConcatExe, cutpartnames, clipFiles, outputDirectory, log);
                success = success && SliceAndDice.GenerateClipsToRange(clipConcatExe, cutpartnames, clipFilesFace, outputDirectory, log);
                // export shot meta data
                success = success && SliceAndDice.GenerateShotMetaData(cutfRebuildExe, cutfConcatExe, metaFilename, (sceneName + ".avi"), 
                                 cutpartnames, inputDirectory, outputDirectory, sceneName, "", log);



                // On failure the output directory is removed recursively with everything in it,
                // including files that were there before this run.
                if (!success)
                {
                    if (Directory.Exists(outputDirectory))
                    {
                        Directory.Delete(outputDirectory, true);
                    }
                    return (1);
                }
                return (0);
            }
            catch (Exception ex)
            {                
                // Exceptions from option parsing, file access, XML loading or starting a tool end
                // here with exit code 1. Unlike the failure path above, this path leaves the
                // output directory in place.
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled Exception during SliceDice Process");
                return (1);
            }
            finally
            {
                // flush the log out at the end of the run.
                LogFactory.ApplicationShutdown();
            }
        }

        #endregion // Main
    }

} // LORVIVIO.Pipeline.Animation.Cutscene.SliceDice namespace
