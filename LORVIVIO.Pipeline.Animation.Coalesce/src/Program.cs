/*
 * Drives an animation coalesce step by running external tools on clip lists read from an input
 * directory. Main parses the options, loads cliplists.xml into parallel lists matched by position,
 * and loads the DOF injection skeleton names. For each clip list, it may rewrite every clip in
 * place with the combine tool (additive subtraction) and with the query and edit tools (DOF
 * injection). It then writes a plain clip list file and runs the coalesce tool into a per-list
 * output subdirectory. RunProcess carries out every external call, and the first failing call or
 * missing file ends the run with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;

namespace LORVIVIO.Pipeline.Animation.Coalesce
{
    /// <summary>
    /// Console entry point; it holds no state beyond the constant option names and exit codes.
    /// </summary>
    internal sealed class Program
    {
        #region Constants
        // Program Manager / Environment
        private static readonly int EXIT_SUCCESS = 0;
        /// <summary>
        /// Returned from Main after the first failure; processing stops there and later clip lists
        /// are skipped.
        /// </summary>
        private static readonly int EXIT_ERROR = 1;

        // Command-line options
        private static readonly String OPTION_COALESCE_EXE = "coalesce";
        private static readonly String OPTION_ANIMCOMBINE_EXE = "combine";
        private static readonly String OPTION_ANIMEDIT_EXE = "edit";
        private static readonly String OPTION_ANIMQUERY_EXE = "query";
        /// <summary>
        /// Long option names that Main registers with Getopt and then reads back by the same key.
        /// </summary>
        private static readonly String OPTION_INPUTDIR = "inputdir";
        private static readonly String OPTION_OUTPUTDIR = "outputdir";
        private static readonly String OPTION_FRAMELIMIT = "framelimit";
        private static readonly String OPTION_DOF_INJECTION_XML = "dofinjection";
        private static readonly String OPTION_MEMORY = "memory";
        private static readonly String OPTION_SCORE = "score";
        private static readonly String OPTION_TASK_NAME = "taskname";    // Asset Pipeline 3 task name

        // Logging
        private static readonly String LOG_CTX = "Coalesce";

        #endregion // Constants

        #region Static Controller Methods

        /// <summary>
        /// Helper method to execute processes and capture the return code, and output
        /// </summary>
        private static int RunProcess(String strExe, String strArgs, IUniversalLog log)
        {
            // Starts strExe hidden, with standard output captured so that it can go to the log
            // instead of the console; standard error is not redirected.
            ProcessStartInfo processInfo = new ProcessStartInfo();

            processInfo.Arguments = strArgs;
            processInfo.FileName = strExe;
            processInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processInfo.CreateNoWindow = true;
            processInfo.RedirectStandardOutput = true;
            processInfo.UseShellExecute = false;

            // Logs the full command line before the start, so a failed call can be reproduced from
            // the log.
            log.MessageCtx(LOG_CTX, strExe + " " + strArgs);

            Process toolProcess = Process.Start(processInfo);
            // Reads all output before WaitForExit; waiting first can deadlock once the child fills
            // the redirected output pipe.
            String toolOutput = toolProcess.StandardOutput.ReadToEnd();
            toolProcess.WaitForExit();

            log.MessageCtx(LOG_CTX, toolOutput);
            // Callers treat 0 as success, and the query calls also give meaning to 1.
            return toolProcess.ExitCode;
        }

        #endregion
        #region Main Entry Point

        /// <summary>
        /// Application entry-point.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Logging is set up before the try block, so ApplicationShutdown in the finally block
            // always has a log to close, including on early returns.
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog Log = LogFactory.CreateUniversalLog("Coalesce");

            int returnCode = EXIT_SUCCESS;

            try
            {
                Getopt opts = new Getopt(args, new LongOption[] {
                    new LongOption(OPTION_COALESCE_EXE, LongOption.ArgType.Required, 
                        "coalesce filename."),
                    new LongOption(OPTION_ANIMCOMBINE_EXE, LongOption.ArgType.Required, 
                        "animcombine filename."),
                    new LongOption(OPTION_ANIMEDIT_EXE, LongOption.ArgType.Required, 
                        "animedit filename."),
                    new LongOption(OPTION_ANIMQUERY_EXE, LongOption.ArgType.Required, 
                        "animquery filename."),
                    new LongOption(OPTION_INPUTDIR, LongOption.ArgType.Required, 
                        "Input directory."),
                    new LongOption(OPTION_OUTPUTDIR, LongOption.ArgType.Required, 
                        "Output directory."),
                    new LongOption(OPTION_FRAMELIMIT, LongOption.ArgType.Required, 
                        ""),
                    new LongOption(OPTION_DOF_INJECTION_XML, LongOption.ArgType.Required, 
                        ""),
                    new LongOption(OPTION_MEMORY, LongOption.ArgType.None, ""),
                    new LongOption(OPTION_SCORE, LongOption.ArgType.None, ""),
                    new LongOption(OPTION_TASK_NAME, LongOption.ArgType.Required,
                        "Asset Pipeline 3 Task Name.")},
                    true);

                String strCoalesceExe = opts[OPTION_COALESCE_EXE] as String;
                String strAnimEditExe = opts[OPTION_ANIMEDIT_EXE] as String;
                String strAnimQueryExe = opts[OPTION_ANIMQUERY_EXE] as String;
                String strAnimCombineExe = opts[OPTION_ANIMCOMBINE_EXE] as String;
                String strInputDir = opts[OPTION_INPUTDIR] as String;
                String strOutputDir = opts[OPTION_OUTPUTDIR] as String;
                // A missing framelimit option gives a null string, which Convert.ToInt32 turns
                // into 0; non-numeric text throws and is caught by the outer handler.
                int nFrameLimit = Convert.ToInt32((opts[OPTION_FRAMELIMIT] as String));
                String strDOFInjectionXml = opts[OPTION_DOF_INJECTION_XML] as String;
                // memory and score take no argument, so only their presence is checked; each adds
                // a flag to the coalesce command.
                bool bMemory = opts.HasOption(OPTION_MEMORY);
                bool bScore = opts.HasOption(OPTION_SCORE);
                // A missing task name becomes an empty string, so the TASK line is printed only
                // when one was given.
                String strTaskName = (null == opts[OPTION_TASK_NAME] ? String.Empty : opts[OPTION_TASK_NAME] as String);

                if (String.Empty != strTaskName)
                {
                    Console.WriteLine("TASK: {0}", strTaskName);
                    Log.MessageCtx(LOG_CTX, "TASK: {0}", strTaskName);
                }

                Log.MessageCtx(LOG_CTX, "Coalescing {0} to {1}", strInputDir, strOutputDir);

                // Directory.Exists returns false for a null path, so a missing inputdir option
                // also ends here.
                if (!Directory.Exists(strInputDir))
                {
                    Log.ErrorCtx(LOG_CTX, "Prepared/Grouped data missing from {0}.", strInputDir);
                    return (EXIT_ERROR);
                }

                String strCliplistFilename = Path.Combine(strInputDir, "cliplists.xml");
                if (!System.IO.File.Exists(strCliplistFilename))
                {
                    Log.ErrorCtx(LOG_CTX, "Nothing to coalesce from {0}.", strInputDir);
                    returnCode = EXIT_ERROR;
                    return returnCode;
                }

                XmlDocument cliplistDoc = new XmlDocument();
                // A null resolver stops the XML loader from fetching external DTDs or entities.
                cliplistDoc.XmlResolver = null;
                cliplistDoc.Load(strCliplistFilename);

                List<String> compressionList = new List<String>();
                List<String> additiveList = new List<String>();
                List<String> skeletonList = new List<String>();
                List<List<String>> animList = new List<List<String>>();

                // The four node lists are matched by position: the i-th Clips element uses the
                // i-th Compression, Additive and Skeleton values. Fewer of those than Clips
                // elements makes an index out of range, which the outer handler turns into
                // EXIT_ERROR.
                XmlNodeList compressNodes = cliplistDoc.SelectNodes("/Lists/List/Compression");
                XmlNodeList additiveNodes = cliplistDoc.SelectNodes("/Lists/List/Additive");
                XmlNodeList skeletonNodes = cliplistDoc.SelectNodes("/Lists/List/Skeleton");
                XmlNodeList clipsNodes = cliplistDoc.SelectNodes("/Lists/List/Clips");
                
                foreach (XmlNode n in compressNodes)
                {
                    compressionList.Add(n.InnerText);
                }

                foreach (XmlNode n in additiveNodes)
                {
                    additiveList.Add(n.InnerText);
                }

                foreach (XmlNode n in skeletonNodes)
                {
                    skeletonList.Add(n.InnerText);
                }
                
                // fill additive, compress and anim lists with corresponding node data
                for (int i = 0; i < clipsNodes.Count; i++)
                {
                    // One inner list per Clips element. The InnerText of each child node becomes
                    // one clip path and later one line of the clip list file.
                    animList.Add(new List<String>());
                    XmlNode animClipListNode = clipsNodes[i];
                    foreach(XmlNode node in animClipListNode.ChildNodes)
                    {
                        animList[i].Add(node.InnerText);
                    }
                }

                // The DOF file is required even when no skeleton in the clip lists would match it.
                if (!File.Exists(strDOFInjectionXml))
                {
                    Log.ErrorCtx(LOG_CTX, "No file for eligible DOF injection skeletons: {0}.", strDOFInjectionXml);
                    return (EXIT_ERROR);
                }

                // get skeletons to apply DOF injection
                XmlReaderSettings dofReaderSettings = new XmlReaderSettings();
                dofReaderSettings.XmlResolver = null;
                XDocument xdoc;
                using (XmlReader dofReader = XmlReader.Create(strDOFInjectionXml, dofReaderSettings))
                    xdoc = XDocument.Load(dofReader);
                // Lazily evaluated: the Item values are enumerated again for each clip list.
                // Matching is an exact, case-sensitive comparison against the full Skeleton text,
                // not just its file name.
                IEnumerable<String> skels = xdoc.Descendants("Item").Select(el => el.Value);

                for (int listIndex = 0; listIndex < animList.Count; listIndex++)
                {
                    // Output subdirectory and file prefix: compression, skeleton file name without
                    // extension, and 1 or 0 for additive. For example, "default",
                    // "rigs/biped.skel" and "True" give "default@biped@1". Convert.ToBoolean
                    // accepts only true or false text, in any case; other text throws.
                    String strOutSubDir = String.Format("{0}@{1}@{2}", compressionList[listIndex], Path.GetFileNameWithoutExtension(skeletonList[listIndex]), (Convert.ToBoolean(additiveList[listIndex]) ? "1" : "0"));
                    Log.MessageCtx(LOG_CTX, strOutSubDir);

                    try
                    {
                        Log.MessageCtx(LOG_CTX, "Applying animation modifications");
                        String strCurrentEntireSkeletonName = skeletonList[listIndex];
                        bool additiveCurrent = Convert.ToBoolean(additiveList[listIndex]);

                        // test if skeleton is a valid dof injection skel
                        bool bDOFInject = false;
                        // Only decides whether the DOF edit runs for every clip in this list; the
                        // skeleton itself is not changed.
                        foreach (String skelCurrent in skels)
                        {
                            if (strCurrentEntireSkeletonName == skelCurrent)
                            {
                                bDOFInject = true;
                                break;
                            }
                        }

                        foreach (String animFilenameAll in animList[listIndex])
                        {
                            // we might have passed in an .extradof.anim file to apply these below string command modifications to
                            String animFilename = Path.Combine(Path.GetDirectoryName(animFilenameAll), Path.GetFileName(animFilenameAll).Split('.')[0] + ".anim");

                            // One missing clip stops the whole run, including any clip lists not
                            // yet processed.
                            if (!File.Exists(animFilename))
                            {
                                Log.ErrorCtx(LOG_CTX, "Animation file {0} doesn't exist to apply additive/DOF injection", animFilename);
                                returnCode = EXIT_ERROR;
                                return returnCode;
                            }

                            // substract the additive
                            if (additiveCurrent)
                            {
                                // Passes the same file twice with -subtract and -time 0 and writes
                                // the result back over it, so the clip is modified in place before
                                // any DOF edit reads it.
                                string additiveArgs = String.Format("-anims \"{0},{0}\" -subtract -time 0 -out \"{0}\" -nocompression -nopopups", animFilename);

                                if (RunProcess(strAnimCombineExe, additiveArgs, Log) != 0)
                                {
                                    returnCode = EXIT_ERROR;
                                    return returnCode;
                                }
                            }

                            // apply the dof injection
                            if (bDOFInject)
                            {
                                Log.MessageCtx(LOG_CTX, "Injecting animation track modifications");
                                                                
                                String strTrackAdditive = ";add[138,0]=";
                                // Only the exit code of each query is used: 0 appends float(0.0),
                                // 1 appends float(1.0), and any other code ends the run. The three
                                // queries differ only in their track and id arguments and in the
                                // add target they fill.
                                String strArgsAll = String.Format("-anim \"{0}\" -track {1} -id {2}",
                                    animFilename, 
                                    "53",
                                    "45733");
                                int exitCode = RunProcess(strAnimQueryExe, strArgsAll, Log);
                                if (0 == exitCode)
                                    strTrackAdditive += "float(0.0)";
                                else if (1 == exitCode)
                                    strTrackAdditive += "float(1.0)";
                                else
                                {
                                    returnCode = EXIT_ERROR;
                                    return returnCode;
                                }

                                String strTrackCyclic = ";add[139,0]=";
                                strArgsAll = String.Format("-anim \"{0}\" -track {1} -id {2}",
                                    animFilename, 
                                    "1",
                                    "33869");
                                exitCode = RunProcess(strAnimQueryExe, strArgsAll, Log);
                                if (0 == exitCode)
                                    strTrackCyclic += "float(0.0)";
                                else if (1 == exitCode)
                                    strTrackCyclic += "float(1.0)";
                                else
                                {
                                    returnCode = EXIT_ERROR;
                                    return returnCode;
                                }


                                String strTrackNoZeroTransform = ";add[140,0]=";
                                strArgsAll = String.Format("-anim \"{0}\" -track {1} -id {2}",
                                    animFilename, 
                                    "1", 
                                    "4126");
                                exitCode = RunProcess(strAnimQueryExe, strArgsAll, Log);
                                if (0 == exitCode)
                                    strTrackNoZeroTransform += "float(0.0)";
                                else if (1 == exitCode)
                                    strTrackNoZeroTransform += "float(1.0)";
                                else
                                {
                                    returnCode = EXIT_ERROR;
                                    return returnCode;
                                }

                                // The three query results are appended after two fixed zero
                                // values, giving for example -op
                                // add[134,0]=float(0.0);add[137,0]=float(0.0);add[138,0]=float(1.0);add[139,0]=float(0.0);add[140,0]=float(0.0).
                                // Input and output are the same file, so the edit is in place.
                                String strArgs = String.Format(
                                    "-anim=\"{0}\" -out=\"{0}\" -op add[134,0]=float(0.0);add[137,0]=float(0.0){1}{2}{3} -nopopups -all_tty=error",
                                    animFilename, strTrackAdditive, strTrackCyclic, strTrackNoZeroTransform);
                                // Replaces every backslash in the whole argument string, including
                                // the file paths, with a forward slash.
                                strArgs = strArgs.Replace('\\', '/');
                                if (RunProcess(strAnimEditExe, strArgs, Log) != 0)
                                {
                                    returnCode = EXIT_ERROR;
                                    return returnCode;
                                }

                            }
                        } // foreach (animList.. )
                    }
                    catch (Exception ex)
                    {
                        // Logs which output subdirectory failed, then stops; the finally block of
                        // the outer try still shuts logging down.
                        Log.ToolExceptionCtx(LOG_CTX, ex, "Exception processing clip list file {0}", strOutSubDir);
                        returnCode = EXIT_ERROR;
                        return returnCode;
                    }

                    // One shared file name for every clip list: each pass overwrites it just
                    // before its own coalesce run, so only the last list remains on disk
                    // afterwards.
                    String strClipListFile = Path.Combine(strOutputDir, "clips.cliplist"); // needs to be clips.cliplist for animcoalesce
                    String strOutDir = Path.Combine(strOutputDir, strOutSubDir);

                    // write out cliplist file
                    using (StreamWriter sw = new StreamWriter(strClipListFile))
                    {
                        // The using block closes and flushes the file before the coalesce tool
                        // reads it.
                        foreach (String clipListLine in animList[listIndex].ToArray())
                            sw.WriteLine(clipListLine);
                    }

                    // coalesce
                    String strCoalesceArgs = String.Format(
                        "-cliplist=\"{0}\" -outdir=\"{1}\" -outprefix={2}_ -framelimit={3} -nopopups",
                        strClipListFile,
                        strOutDir,
                        strOutSubDir,
                        nFrameLimit);
                    // The prefix is the subdirectory name plus an underscore, for example
                    // default@biped@1_.
                    if (bScore)
                        strCoalesceArgs += " -score";
                    if (bMemory)
                        strCoalesceArgs += " -memory";

                    // Created only when absent; an existing directory and its contents are left as
                    // they are.
                    if (false == Directory.Exists(strOutDir))
                        Directory.CreateDirectory(strOutDir);

                    // Run animcoalesce tool
                    if (RunProcess(strCoalesceExe, strCoalesceArgs, Log) != 0)
                    {
                        returnCode = EXIT_ERROR;
                        return returnCode;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-list try, such as XML load errors, bad
                // framelimit text or option lists shorter than the Clips list.
                Log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled Exception during animation Coalesce Process");
                returnCode = EXIT_ERROR;
            }
            finally
            {
                // Runs on every return inside the try block as well as after an exception.
                LogFactory.ApplicationShutdown();
            }
            return (returnCode);
        }
        #endregion // Main Entry Point
    } // Program
} // Coalesce
