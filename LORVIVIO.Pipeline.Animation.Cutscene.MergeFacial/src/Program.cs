/*
 * Merges facial animation into cutscene animations by running external command-line tools one
 * after another and stopping at the first failure. Main parses the options, runs the cut anim
 * combine tool, then calls RemoveTracks and then CombineTracks; both load anim_combine.targets
 * from the output directory, so that file must be there once the first tool has run. Each step
 * reads its items from that manifest, fills in $(...) tokens through SubstEnv, and launches a tool
 * per item through RunProcess, where a nonzero exit code counts as failure. When a step fails,
 * Main deletes the whole output directory and returns the failure code. The static log is the only
 * shared state, and Main must create it before any helper runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Animation.Cutscene.MergeFacial
{
    /// <summary>
    /// Static entry point whose helpers return a Boolean or an exit code instead of throwing, so
    /// Main can clean up and pick the exit code.
    /// </summary>
    class Program
    {
        #region Constants
        /// <summary>
        /// Long option names for CommandOptions; the command line must use these string values, not
        /// the field names.
        /// </summary>
        private static readonly string OPTION_INPUTDIR = "inputdir";
        private static readonly string OPTION_OUTPUTDIR = "outputdir";
        private static readonly string OPTION_CUTFILE = "cutfile";
        private static readonly string OPTION_CUTANIMCOMBINE = "cutfanimcombine";
        private static readonly string OPTION_ANIMCOMBINE = "animcombine";
        private static readonly string OPTION_ANIMEDIT = "animedit";
        private static readonly string OPTION_CLIPEDIT = "clipedit";
        private static readonly string OPTION_TASK_NAME = "taskname";
        /// <summary>
        /// Context tag passed with every log message from this program.
        /// </summary>
        private static readonly String LOG_CTX = "Merge Facial";
        #endregion // Constants

        #region Static member variables
        /// <summary>
        /// Null until Main creates it, and every helper logs through it without a null check, so
        /// the helpers may only run after Main's logging setup.
        /// </summary>
        static LORVIVIO.Base.Logging.Universal.IUniversalLog log = null;
        #endregion // Static member variables

        #region Private fuctions
        /// <summary>
        /// Runs a tool with a hidden window and redirected standard output, logs the command line
        /// and any output, and returns the exit code; callers treat anything but 0 as failure.
        /// Standard error is not redirected, so it is not logged here.
        /// </summary>
        private static int RunProcess(string strExe, string strArgs)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.Arguments = strArgs;
            startInfo.FileName = strExe;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.UseShellExecute = false;
            log.MessageCtx(LOG_CTX, strExe + " " + strArgs);

            Process p = Process.Start(startInfo);

            // Output is read to the end before WaitForExit, because a child that fills the
            // redirected pipe would block and WaitForExit would never return.
            String strOutput = p.StandardOutput.ReadToEnd();

            p.WaitForExit();
            if (strOutput != System.String.Empty)
            {
                log.MessageCtx(LOG_CTX, strOutput);
            }

            return p.ExitCode;
        }

        /// <summary>
        /// Replaces tokens in place in each list entry; tokens it does not know stay as they are.
        /// For example, with inputDir "C:\cut", "$(inputFaceDir)\a.anim" becomes
        /// "C:\cut\faces\a.anim", and $(intermediateDir) and $(outputDir) both become outputDir.
        /// </summary>
        private static void SubstEnv(List<string> values, string inputDir, string outputDir)
        {
            for (Int32 i = 0; i < values.Count; i++)
            {
                values[i] = values[i].Replace("$(inputFaceDir)", Path.Combine(inputDir, "faces"));
                values[i] = values[i].Replace("$(inputDir)", inputDir);
                values[i] = values[i].Replace("$(intermediateDir)", outputDir);
                values[i] = values[i].Replace("$(outputDir)", outputDir);
            }
        }

        /// <summary>
        /// Reads every RemoveAnimTracksItem into three lists that are matched by position, then
        /// runs animedit once or twice per item. This assumes each item has exactly one outputFile
        /// and one removeTracks child; otherwise the indexes no longer line up or run past the end,
        /// and the resulting exception is caught and reported as false.
        /// </summary>
        private static Boolean RemoveTracks(string animEditExe, string inputDir, string outputDir)
        {
            try
            {
                XmlDocument xdManifest = new XmlDocument();
                xdManifest.Load(Path.Combine(outputDir, "anim_combine.targets"));

                List<string> animationInputArray = new List<string>();
                List<string> animationOutputArray = new List<string>();
                List<string> removeTracksArray = new List<string>();

                XmlNamespaceManager xnm = new XmlNamespaceManager(xdManifest.NameTable);
                // The document element's namespace is bound to the "ns" prefix because XPath
                // cannot match elements in a default namespace without a prefix.
                xnm.AddNamespace("ns", xdManifest.DocumentElement.NamespaceURI);
                XmlNodeList xnlAnimationInputArray = xdManifest.SelectNodes("/ns:Project/ns:ItemGroup/ns:RemoveAnimTracksItem", xnm);
                XmlNodeList xnlAnimationOutputArray = xdManifest.SelectNodes("/ns:Project/ns:ItemGroup/ns:RemoveAnimTracksItem/ns:outputFile", xnm);
                XmlNodeList xnlRemoveTracksArray = xdManifest.SelectNodes("/ns:Project/ns:ItemGroup/ns:RemoveAnimTracksItem/ns:removeTracks", xnm);

                foreach (XmlNode xn in xnlAnimationInputArray)
                {
                    // An item without an Include attribute throws here, and the catch below turns
                    // that into false.
                    animationInputArray.Add(xn.Attributes["Include"].InnerText);
                }

                foreach (XmlNode xn in xnlAnimationOutputArray)
                {
                    animationOutputArray.Add(xn.InnerText);
                }

                foreach (XmlNode xn in xnlRemoveTracksArray)
                {
                    removeTracksArray.Add(xn.InnerText);
                }

                SubstEnv(animationInputArray, inputDir, outputDir);
                SubstEnv(animationOutputArray, inputDir, outputDir);
                SubstEnv(removeTracksArray, inputDir, outputDir);

                // Every input is checked before any tool runs, so a missing file stops the step
                // before any output is written.
                for (int i = 0; i < animationInputArray.Count; i++)
                {
                    if (!System.IO.File.Exists(animationInputArray[i]))
                    {
                        log.ErrorCtx(LOG_CTX, "File '{0}' does not exist.", animationInputArray[i]);
                        return false;
                    }
                }

                for (int i = 0; i < animationInputArray.Count; i++)
                {
                    string strArgs = string.Empty;
                    // With no tracks listed, animedit runs without -op and just writes the input
                    // animation to the output path.
                    if (removeTracksArray[i] == string.Empty)
                    {
                        strArgs = String.Format("-anim \"{0}\" -out \"{1}\" -nopopups", animationInputArray[i], animationOutputArray[i]);
                        if (RunProcess(animEditExe, strArgs) != 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // The list is split on ';' and empty entries are dropped. With more than
                        // one entry, the first half is removed in one pass and the rest in a
                        // second pass; for "a;b;c", 3/2 = 1 gives ["a"] then ["b","c"], so an odd
                        // count puts the extra entry in the second pass.
                        string[] tracksToRemove = removeTracksArray[i].Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        if (tracksToRemove.Length > 1)
                        {
                            string[] removeTracksArrayOnlyBody = tracksToRemove.ToArray().Take(tracksToRemove.Length / 2).ToArray();
                            string[] removeTracksArrayOnlyFace = tracksToRemove.Skip(tracksToRemove.Length / 2).ToArray();

                            strArgs = String.Format("-anim \"{0}\" -out \"{1}\" -op {2} -nopopups", animationInputArray[i], animationOutputArray[i], String.Join(";", removeTracksArrayOnlyBody));
                            if (RunProcess(animEditExe, strArgs) != 0)
                            {
                                return false;
                            }

                            // The second pass reads and overwrites the file the first pass wrote,
                            // so the two passes must run in this order.
                            strArgs = String.Format("-anim \"{0}\" -out \"{1}\" -op {2} -nopopups", animationOutputArray[i], animationOutputArray[i], String.Join(";", removeTracksArrayOnlyFace));
                            if (RunProcess(animEditExe, strArgs) != 0)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            strArgs = String.Format("-anim \"{0}\" -out \"{1}\" -op {2} -nopopups", animationInputArray[i], animationOutputArray[i], String.Join(";", tracksToRemove));
                            if (RunProcess(animEditExe, strArgs) != 0)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                log.ToolExceptionCtx(LOG_CTX, exc, "Unhandled Exception during Merge Facial process in RemoveTracks function");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads every CombineAnimsItem into five position-matched lists and copies the input
        /// directory's .anim and .clip files into outputDir. It then merges each input animation
        /// with its face animation and, after all merges are done, runs clipedit for each item.
        /// Like RemoveTracks, it assumes one child of each kind per item and turns any exception
        /// into false.
        /// </summary>
        private static Boolean CombineTracks(string animCombineExe, string clipEditExe, string inputDir, string outputDir)
        {
            try
            {
                XmlDocument xdManifest = new XmlDocument();
                xdManifest.Load(Path.Combine(outputDir, "anim_combine.targets"));

                List<string> animationInputArray = new List<string>();
                List<string> outputClipFileArray = new List<string>();
                List<string> outputAnimFileArray = new List<string>();
                List<string> faceAnimFileArray = new List<string>();
                List<string> clipFileArray = new List<string>();

                XmlNamespaceManager xnm = new XmlNamespaceManager(xdManifest.NameTable);
                xnm.AddNamespace("ns", xdManifest.DocumentElement.NamespaceURI);
                XmlNodeList xnlAnimationInputArray = xdManifest.SelectNodes("/ns:Project/ns:ItemGroup/ns:CombineAnimsItem", xnm);
                XmlNodeList xnlclipFileArray = xdManifest.SelectNodes("/ns:Project/ns:ItemGroup/ns:CombineAnimsItem/ns:clipFile", xnm);
                XmlNodeList xnlfaceAnimFileArray = xdManifest.SelectNodes("/ns:Project/ns:ItemGroup/ns:CombineAnimsItem/ns:faceAnimFile", xnm);
                XmlNodeList xnlOutputAnimFileArray = xdManifest.SelectNodes("/ns:Project/ns:ItemGroup/ns:CombineAnimsItem/ns:outputAnimFile", xnm);
                XmlNodeList xnlOutputClipFileArray = xdManifest.SelectNodes("/ns:Project/ns:ItemGroup/ns:CombineAnimsItem/ns:outputClipFile", xnm);

                foreach (XmlNode xn in xnlAnimationInputArray)
                {
                    animationInputArray.Add(xn.Attributes["Include"].InnerText);
                }

                foreach (XmlNode xn in xnlclipFileArray)
                {
                    clipFileArray.Add(xn.InnerText);
                }


                foreach (XmlNode xn in xnlfaceAnimFileArray)
                {
                    faceAnimFileArray.Add(xn.InnerText);
                }

                // outputAnimFile values go into outputAnimFileArray and outputClipFile values go
                // into outputClipFileArray. The later calls use them in that mapping: the first as
                // the merged anim name under outputDir, the second as the clip output path.
                foreach (XmlNode xn in xnlOutputAnimFileArray)
                {
                    outputAnimFileArray.Add(xn.InnerText);
                }

                foreach (XmlNode xn in xnlOutputClipFileArray)
                {
                    outputClipFileArray.Add(xn.InnerText);
                }

                // outputAnimFileArray is not substituted. Its values are combined with outputDir
                // below and passed as a bare name to -clipanimation, so they are expected to be
                // plain file names with no $(...) tokens.
                SubstEnv(animationInputArray, inputDir, outputDir);
                SubstEnv(outputClipFileArray, inputDir, outputDir);
                SubstEnv(faceAnimFileArray, inputDir, outputDir);
                SubstEnv(clipFileArray, inputDir, outputDir);

                // Only the top level of inputDir is searched, and existing files in outputDir are
                // overwritten. The copying happens before the existence check below, so a run that
                // fails there has already copied these files.
                string[] animFileArray = System.IO.Directory.GetFiles(inputDir, "*.anim");
                string[] inputClipFileArray = System.IO.Directory.GetFiles(inputDir, "*.clip");
                foreach (string file in animFileArray)
                {
                    System.IO.File.Copy(file, Path.Combine(outputDir, Path.GetFileName(file)), true);
                }
                foreach (string file in inputClipFileArray)
                {
                    System.IO.File.Copy(file, Path.Combine(outputDir, Path.GetFileName(file)), true);
                }

                for (int i = 0; i < animationInputArray.Count; i++)
                {
                    if (!System.IO.File.Exists(animationInputArray[i]))
                    {
                        log.ErrorCtx(LOG_CTX, "File '{0}' does not exist.", animationInputArray[i]);
                        return false;
                    }
                }

                for (int i = 0; i < animationInputArray.Count; i++)
                {
                    // For example, input "C:\out\x.anim" with face "C:\cut\faces\x_face.anim" and
                    // outputAnimFile "x_m.anim" writes the merged result to outputDir\x_m.anim.
                    string strArgs = String.Format("-anims \"{0},{1}\" -out \"{2}\" -merge -sync -nocompression -nopopups",
                            animationInputArray[i], faceAnimFileArray[i], Path.Combine(outputDir, outputAnimFileArray[i]));

                    if (RunProcess(animCombineExe, strArgs) != 0)
                    {
                        return false;
                    }
                }

                // This loop starts only after every merge has succeeded, because each clip refers
                // to a merged animation that the loop above wrote.
                for (int i = 0; i < animationInputArray.Count; i++)
                {
                    // The merged animation is passed by bare name, and -path points clipedit at
                    // outputDir, where the merge loop put it.
                    string strArgs = String.Format("-clip \"{0}\" -out \"{1}\" -clipanimation \",,,{2}\" -path \"{3}\" -nopopups",
                        clipFileArray[i], outputClipFileArray[i], outputAnimFileArray[i], outputDir);

                    if (RunProcess(clipEditExe, strArgs) != 0)
                    {
                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                log.ToolExceptionCtx(LOG_CTX, exc, "Unhandled Exception during Merge Facial process in CombineTracks function");
                return false;
            }
            return true;
        }
        #endregion // Private fuctions

        #region Main function
        [STAThread]
        static int Main(string[] args)
        {
            // Logging is set up first because every later step, including the exception handler
            // below, writes to log.
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            log = LogFactory.CreateUniversalLog("MergeFacial");

            try
            {
                #region parsing command line options.
                LongOption[] options = new LongOption[] {    
                    new LongOption(OPTION_INPUTDIR,        LongOption.ArgType.Required, "Input directory."),
                    new LongOption(OPTION_OUTPUTDIR,       LongOption.ArgType.Required, "Output directory."),
                    new LongOption(OPTION_CUTFILE,         LongOption.ArgType.Required, ""),
                    new LongOption(OPTION_CUTANIMCOMBINE,  LongOption.ArgType.Required, "cutanimcombine filename."),
                    new LongOption(OPTION_ANIMCOMBINE,     LongOption.ArgType.Required, "animcombine filename."),
                    new LongOption(OPTION_ANIMEDIT,        LongOption.ArgType.Required, "animedit filename."),
                    new LongOption(OPTION_CLIPEDIT,        LongOption.ArgType.Required, "clipedit filename."),
                    new LongOption(OPTION_TASK_NAME,       LongOption.ArgType.Required, "Asset Pipeline 3 Task Name.")                    
                };

                // Options left off the command line come back null through the "as string" casts
                // below; only the task name is checked for null.
                CommandOptions co = new CommandOptions(args, options);

                string inputDir = co[OPTION_INPUTDIR] as string;
                string outputDir = co[OPTION_OUTPUTDIR] as string;
                string cutFile = co[OPTION_CUTFILE] as string;
                string cutAnimCombine = co[OPTION_CUTANIMCOMBINE] as string;
                string animCombine = co[OPTION_ANIMCOMBINE] as string;
                string animEdit = co[OPTION_ANIMEDIT] as string;
                string clipEdit = co[OPTION_CLIPEDIT] as string;
                // A missing task name becomes empty, so the TASK line is only written when one was
                // given.
                string taskname = (null == co[OPTION_TASK_NAME] ? String.Empty : co[OPTION_TASK_NAME] as string);

                if (String.Empty != taskname)
            {
                System.Console.Out.WriteLine("TASK: {0}", taskname);
                log.MessageCtx(LOG_CTX, "TASK: {0}", taskname);
            }
            #endregion // parsing command line options.

                // Only the input directory is checked here; the output directory is not required
                // to exist beforehand.
                if (!Directory.Exists(inputDir))
                {
                    log.ErrorCtx(LOG_CTX, "Directory '{0}' does not exist", inputDir);
                    return Constants.Exit_Failure;
                }

                // The assets directory comes from the branch that CommandOptions resolves, not
                // from a command-line option.
                string cutAnimArgs = String.Format("-inputDir={0} -intermediateDir={1} -assetsDir={2} -cutsceneFile={3} -hideAlloc -nopopups",
                                                    inputDir, outputDir, co.Branch.Assets, cutFile);
                // On failure the whole output directory is deleted recursively, including anything
                // that was there before this run, so no half-built results are left for a later
                // step to pick up.
                if (RunProcess(cutAnimCombine, cutAnimArgs) != 0)
                {
                    if (Directory.Exists(outputDir))
                    {
                        Directory.Delete(outputDir, true);
                    }
                    return Constants.Exit_Failure;
                }

                // RemoveTracks must run after the cut anim combine step, because both it and
                // CombineTracks load the manifest from outputDir.
                if (!RemoveTracks(animEdit, inputDir, outputDir))
                {
                    if (Directory.Exists(outputDir))
                        Directory.Delete(outputDir, true);
                    return Constants.Exit_Failure;
                }

                // CombineTracks runs last: it merges files that RemoveTracks wrote and then edits
                // the clips.
                if (!CombineTracks(animCombine, clipEdit, inputDir, outputDir))
                {
                    if (Directory.Exists(outputDir))
                        Directory.Delete(outputDir, true);
                    return Constants.Exit_Failure;
                }
                return Constants.Exit_Success;
            }
            catch (Exception ex)
            {
                // An exception that reaches this handler, for example from starting the first
                // tool, returns failure without deleting the output directory.
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled Exception during Merge Facial Process");
                return Constants.Exit_Failure;
            }
            finally
            {
                // Runs on every return path, including the early failure returns, so logging is
                // always shut down.
                LogFactory.ApplicationShutdown();
            }
        }
        #endregion
    } //Program
} // namespace LORVIVIO.Pipeline.Animation.Cutscene.MergeFacial
