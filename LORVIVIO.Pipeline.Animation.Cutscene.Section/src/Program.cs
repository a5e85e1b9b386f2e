/*
 * Sections cutscene animation data by driving external command-line tools. Main parses options and
 * runs a section tool that is given the input, light and output directories. It then reads
 * anim_section.targets from the output directory and builds one crop job per CropAnimItem and one
 * per CropClipItem. Each job becomes an animedit or clipedit command that RunProcess starts
 * hidden, either one after another or on up to MaximumThreads worker threads that report failure
 * through a shared flag. Main must set up the log and the thread list before any other method
 * runs, and each failed stage deletes the output directory and returns a failure exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using LORVIVIO.Base.OS;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Animation.Cutscene.Section
{
    /// <summary>
    /// All state lives in static fields shared by every method and every worker thread.
    /// </summary>
    class Program
    {
        //Create a class to hold the parameters for the animedit test
        public class AnimCropEntry
        {
            /// <summary>
            /// Holds one animedit job. Each field is inserted verbatim into the command line, so
            /// the crop values are passed as text: "10" and "50" become "crop=10,50".
            /// </summary>
            public string _animedit;
            public string _infile;
            public string _outfile;
            public string _cropin;
            public string _cropout;

            public AnimCropEntry(string animedit, string infile, string outfile, string cropin, string cropout)
            {
                _animedit = animedit;
                _infile = infile;
                _outfile = outfile;
                _cropin = cropin;
                _cropout = cropout;
            }
        }

        /// <summary>
        /// Holds one clipedit job, built like AnimCropEntry but also carrying the animation file
        /// name and the path handed to clipedit.
        /// </summary>
        public class ClipCropEntry
        {
            public string _clipedit;
            public string _infile;
            public string _outfile;
            public string _cropin;
            public string _cropout;
            /// <summary>
            /// _animfile fills the fourth field of -clipanimation and _outputpath fills the -path
            /// argument. SectionClip sets _outputpath to the output directory for every entry.
            /// </summary>
            public string _animfile;
            public string _outputpath;

            public ClipCropEntry(string clipedit, string infile, string outfile, string cropin, string cropout, string animfile, string outputpath)
            {
                _clipedit = clipedit;
                _infile = infile;
                _outfile = outfile;
                _cropin = cropin;
                _cropout = cropout;
                _animfile = animfile;
                _outputpath = outputpath;
            }
        }

        /// <summary>
        /// These are the long option names read by Getopt in Main. OPTION_USEOLDMINTIME is also
        /// forwarded to the section tool as a flag under this exact text, so renaming the string
        /// changes that tool's command line.
        /// </summary>
        private static readonly String OPTION_INPUTDIR = "inputdir";
        private static readonly String OPTION_INPUTFACEDIR = "inputfacedir";
        private static readonly String OPTION_INPUTLIGHTDIR = "inputlightdir";
        private static readonly String OPTION_OUTPUTDIR = "outputdir";
        private static readonly String OPTION_ANIMSECTION = "cutfanimsection";
        private static readonly String OPTION_ANIMEDIT = "animedit";
        private static readonly String OPTION_CLIPEDIT = "clipedit";
        private static readonly String OPTION_TASK_NAME = "taskname";
        private static readonly String OPTION_MULTITHREADED = "multithreaded";
        private static readonly String OPTION_USEOLDMINTIME = "useOldMinSectionTime";

        /// <summary>
        /// This tag goes on every log line. The log stays null until Main creates it, so no other
        /// method can run before that.
        /// </summary>
        private static readonly string LOG_CTX = "Section";
        private static IUniversalLog log = null;

        //Setup multi-threading data structures/vars
        private static List<Thread> ActiveThreads;
        /// <summary>
        /// Sets the upper bound on worker threads alive at once in the threaded path. Main sets it
        /// to the processor count plus two, for example 10 on an eight-core machine.
        /// </summary>
        private static int MaximumThreads;
        /// <summary>
        /// Carries the result of a threaded batch. It is set to true at the start of each batch,
        /// and any worker whose tool exits nonzero sets it to false. No worker sets it back to
        /// true, so one failure marks the whole batch.
        /// </summary>
        private static bool ProcessRunsSuccess;
        /// <summary>
        /// Main sets this from the multithreaded option. When it is false, SectionAnimations and
        /// SectionClips take their sequential path.
        /// </summary>
        private static bool MultiThreaded;

        /// <summary>
        /// This function executes the exe with the given arguments (hidden from the user)
        /// </summary>
        /// <param name="strExe">executable name to run</param>
        /// <param name="strArgs">command line arguments</param>
        /// <returns>exit-code from the executable</returns>
        private static int RunProcess(String strExe, String strArgs)
        {
            // UseShellExecute is turned off, which standard output redirection requires. Only
            // standard output is captured; standard error is not redirected.
            ProcessStartInfo oPSI = new ProcessStartInfo();

            oPSI.Arguments = strArgs;
            oPSI.FileName = strExe;
            oPSI.WindowStyle = ProcessWindowStyle.Hidden;
            oPSI.CreateNoWindow = true;
            oPSI.RedirectStandardOutput = true;
            oPSI.UseShellExecute = false;

            // The full command line is logged before launch, so the log holds the exact command
            // for every job.
            log.MessageCtx(LOG_CTX, strExe + " " + strArgs);

            System.Diagnostics.Process oProcess = System.Diagnostics.Process.Start(oPSI);

            // Display the command output.
            String strOutput = oProcess.StandardOutput.ReadToEnd();
            // Output is read to the end before waiting for exit. Waiting first could block if the
            // child fills the output pipe and stalls on writing.
            oProcess.WaitForExit();

            // The tool's output is logged only when it is nonempty, and as a single message after
            // the process has ended.
            if (strOutput != String.Empty)
                log.MessageCtx(LOG_CTX, strOutput);

            // The exit code is the only success signal callers check: zero counts as success, and
            // any other value counts as failure.
            return oProcess.ExitCode;
        }

        /// <summary>
        /// This is the thread function to call the animedit subprocesses
        /// </summary>
        /// <param name="run">AnimCropEntry structure with all the parameters</param>
        public static void ProcessSectionAnimationThread(Object run)
        {
            // This is the thread entry point. The argument arrives as an object from Thread.Start
            // and must be an AnimCropEntry, otherwise the cast throws on the worker thread.
            AnimCropEntry runEntry = (AnimCropEntry)run;

            //"{0}" -anim inputfile.anim -out outputfile.anim -op crop=cropin,cropout
            String sAnimCropArgsFmt = "-anim \"{0}\" -out \"{1}\" -op crop={2},{3} -nopopups";
            // For example, infile a.anim, outfile b.anim and crop values 10 and 50 give -anim
            // "a.anim" -out "b.anim" -op crop=10,50 -nopopups. The crop values are not quoted.
            String sAnimCropArgs = String.Format(sAnimCropArgsFmt, runEntry._infile, runEntry._outfile, runEntry._cropin, runEntry._cropout);

            int iExitCode = RunProcess(runEntry._animedit, sAnimCropArgs);
            if (iExitCode != 0)
            {
                // The worker only ever clears the flag. Resetting it to true happens in
                // SectionAnimations at the start of each batch.
                ProcessRunsSuccess = false;
            }
        }

        /// <summary>
        /// This is the thread function to call the clipedit subprocesses
        /// </summary>
        /// <param name="run">ClipCropEntry structure with all the parameters</param>
        public static void ProcessSectionClipThread(Object run)
        {
            // Follows the same pattern as ProcessSectionAnimationThread, but the argument must be
            // a ClipCropEntry.
            ClipCropEntry runEntry = (ClipCropEntry)run;

            //"{0}" -clip inputfile.clip -out outputfile.clip -clipanimation cropin,cropout -path outputpath\
            String sClipCropArgsFmt = "-clip \"{0}\" -out \"{1}\" -clipanimation \"{2},{3},,{4}\" -path \"{5}\" -nopopups";
            // The -clipanimation value is quoted and has an empty third field. For example, crop 0
            // and 120 with anim file x.anim give "0,120,,x.anim".
            String sClipCropArgs = String.Format(sClipCropArgsFmt, runEntry._infile, runEntry._outfile, runEntry._cropin, runEntry._cropout, runEntry._animfile, runEntry._outputpath);

            int iExitCode = RunProcess(runEntry._clipedit, sClipCropArgs);
            if (iExitCode != 0)
            {
                // Clip failures are reported through the same shared flag as animation failures.
                ProcessRunsSuccess = false;
            }
        }

        /// <summary>
        /// Create an array of section jobs and run them in batches of processes (not all at once)
        /// </summary>
        /// <param name="cropEntries">List of AnimCropEntry structures (input/output/parameters)</param>
        /// <returns>0 = success, -1 = failure</returns>
        public static int SectionAnimations(List<AnimCropEntry> cropEntries)
        {
            // In threaded mode every entry runs and failure is reported after all of them finish.
            // In sequential mode the first nonzero exit ends the loop and later entries never run.
            // An empty list returns 0 in both modes without starting any process.
            if (MultiThreaded)
            {
                int iCurrentLoopIterator = 0;

                ProcessRunsSuccess = true;
                // Removes threads left from an earlier batch. Those were all joined at the end of
                // that batch, so none is still running.
                ActiveThreads.Clear();

                // The outer loop polls without sleeping. Each pass drops finished threads and
                // starts new ones until every entry has a thread. For example, 25 entries with a
                // limit of 10 start 10 at once, then start one more whenever a slot frees.
                while (iCurrentLoopIterator < cropEntries.Count)
                {
                    //Clear out old active threads
                    for (int iThreadIterator = 0; iThreadIterator < ActiveThreads.Count; ++iThreadIterator)
                    {
                        Thread current = ActiveThreads[iThreadIterator];

                        if (!current.IsAlive)
                        {
                            // After RemoveAt, the next thread shifts into this index, so the index
                            // is stepped back to check that thread instead of skipping it.
                            ActiveThreads.RemoveAt(iThreadIterator);
                            iThreadIterator--;
                        }
                    }

                    //If we aren't at max threads and there are runs to process spawn new threads
                    while ((ActiveThreads.Count < MaximumThreads) && (iCurrentLoopIterator < cropEntries.Count))
                    {
                        Thread t = new Thread(new ParameterizedThreadStart(ProcessSectionAnimationThread));
                        // The thread name carries the entry index, so "Process Run Thread 3" runs
                        // the fourth entry.
                        t.Name = "Process Run Thread " + iCurrentLoopIterator;
                        ActiveThreads.Add(t);

                        AnimCropEntry entry = cropEntries[iCurrentLoopIterator];
                        // The entry is handed to ProcessSectionAnimationThread as its object
                        // argument.
                        t.Start(entry);

                        iCurrentLoopIterator++;
                    }
                }

                //Wait for all the threads to finish
                foreach (Thread current in ActiveThreads)
                {
                    // Only threads still in the list are joined; the ones removed earlier had
                    // already finished. After this loop every started job has ended, so
                    // ProcessRunsSuccess holds the result for the whole batch.
                    current.Join();
                }

                //If there have been any errors during the process run, return fail
                if (!ProcessRunsSuccess)
                {
                    // Failure is reported only as -1; the individual exit codes are not kept.
                    return -1;
                }
            }
            else
            {
                // The sequential path builds the same command line as
                // ProcessSectionAnimationThread and runs the entries in list order.
                foreach (AnimCropEntry entry in cropEntries)
                {
                    //"{0}" -anim inputfile.anim -out outputfile.anim -op crop=cropin,cropout
                    String sAnimCropArgsFmt = "-anim \"{0}\" -out \"{1}\" -op crop={2},{3} -nopopups";
                    String sAnimCropArgs = String.Format(sAnimCropArgsFmt, entry._infile, entry._outfile, entry._cropin, entry._cropout);

                    int iExitCode = RunProcess(entry._animedit, sAnimCropArgs);

                    if (iExitCode != 0)
                    {
                        // Stops at the first failure, leaving the later entries unprocessed.
                        return -1;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Create an array of section jobs and run them in batches of processes (not all at once)
        /// </summary>
        /// <param name="cropEntries">List of ClipCropEntry structures (input/output/parameters)</param>
        /// <returns>0 = success, -1 = failure</returns>
        public static int SectionClips(List<ClipCropEntry> cropEntries)
        {
            // Uses the same scheduling as SectionAnimations, starting ProcessSectionClipThread for
            // each entry. It shares ActiveThreads, MaximumThreads and ProcessRunsSuccess with
            // SectionAnimations, and each method clears the list and the flag at its start. Main
            // calls the two one after the other, so they never overlap.
            if (MultiThreaded)
            {
                int iCurrentLoopIterator = 0;

                ProcessRunsSuccess = true;
                ActiveThreads.Clear();
                while (iCurrentLoopIterator < cropEntries.Count)
                {
                    //Clear out old active threads
                    for (int iThreadIterator = 0; iThreadIterator < ActiveThreads.Count; ++iThreadIterator)
                    {
                        Thread current = ActiveThreads[iThreadIterator];

                        if (!current.IsAlive)
                        {
                            ActiveThreads.RemoveAt(iThreadIterator);
                            iThreadIterator--;
                        }
                    }

                    //If we aren't at max threads and there are runs to process spawn new threads
                    while ((ActiveThreads.Count < MaximumThreads) && (iCurrentLoopIterator < cropEntries.Count))
                    {
                        Thread t = new Thread(new ParameterizedThreadStart(ProcessSectionClipThread));
                        t.Name = "Process Run Thread " + iCurrentLoopIterator;
                        ActiveThreads.Add(t);

                        ClipCropEntry entry = cropEntries[iCurrentLoopIterator];
                        t.Start(entry);

                        iCurrentLoopIterator++;
                    }
                }

                //Wait for all the threads to finish
                foreach (Thread current in ActiveThreads)
                {
                    // After this join every clip job has ended.
                    current.Join();
                }

                //If there have been any errors during the process run, return fail
                if (!ProcessRunsSuccess)
                {
                    return -1;
                }
            }
            else
            {
                // The sequential clip path stops at the first nonzero exit code.
                foreach (ClipCropEntry entry in cropEntries)
                {
                    //"{0}" -clip inputfile.clip -out outputfile.clip -clipanimation cropin,cropout,,clipinternaloutputname 
                    String sClipCropArgsFmt = "-clip \"{0}\" -out \"{1}\" -clipanimation \"{2},{3},,{4}\" -path \"{5}\" -nopopups";
                    String sClipCropArgs = String.Format(sClipCropArgsFmt, entry._infile, entry._outfile, entry._cropin, entry._cropout, entry._animfile, entry._outputpath);

                    int iExitCode = RunProcess(entry._clipedit, sClipCropArgs);

                    if (iExitCode != 0)
                    {
                        return -1;
                    }
                }
            }

            return 0;
        }
       
        /// <summary>
        /// Get anim_section.targets to build our crop/section anim commands
        /// </summary>
        private static bool SectionAnim(String animEditExe, String inputDir, String outputDir)
        {
            // Any exception here is logged and turned into false. That includes a missing or
            // malformed targets file, a missing Include attribute, or a child list shorter than
            // the item list.
            try
            {
                // The targets file is read from outputDir, which Main passed to the section tool
                // as -intermediateDir. This method therefore runs only after that tool succeeds.
                String sOutputBatFile = Path.Combine(outputDir, "anim_section.targets");
                XmlDocument docOutputBat = new XmlDocument();
                docOutputBat.Load(sOutputBatFile);

                List<String> alInputArray = new List<String>();
                List<String> alOutputArray = new List<String>();
                List<String> alCropInArray = new List<String>();
                List<String> alCropOutArray = new List<String>();

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(docOutputBat.NameTable);
                // Binds the prefix ns to the root element's namespace so the XPath queries match
                // elements in that default namespace. Unprefixed names would match only elements
                // with no namespace.
                nsmgr.AddNamespace("ns", docOutputBat.DocumentElement.NamespaceURI);

                // Four separate queries are run. The item query gives the Include input paths, and
                // the other three give the outputFile, start and end children in document order.
                XmlNodeList nlCropAnimItem = docOutputBat.SelectNodes("/ns:Project/ns:ItemGroup/ns:CropAnimItem", nsmgr);
                XmlNodeList nlCropAnimOutputFile = docOutputBat.SelectNodes("/ns:Project/ns:ItemGroup/ns:CropAnimItem/ns:outputFile", nsmgr);
                XmlNodeList nlCropAnimStart = docOutputBat.SelectNodes("/ns:Project/ns:ItemGroup/ns:CropAnimItem/ns:start", nsmgr);
                XmlNodeList nlCropAnimEnd = docOutputBat.SelectNodes("/ns:Project/ns:ItemGroup/ns:CropAnimItem/ns:end", nsmgr);

                foreach (XmlNode node in nlCropAnimItem)
                {
                    // Throws if an item has no Include attribute, and the catch below turns that
                    // into false.
                    alInputArray.Add(node.Attributes["Include"].InnerText);
                }

                foreach (XmlNode node in nlCropAnimOutputFile)
                {
                    alOutputArray.Add(node.InnerText);
                }

                foreach (XmlNode node in nlCropAnimStart)
                {
                    alCropInArray.Add(node.InnerText);
                }

                foreach (XmlNode node in nlCropAnimEnd)
                {
                    alCropOutArray.Add(node.InnerText);
                }

                // Replaces directory placeholders in every list. The inputDir here is the value
                // Main passed, which is the face input directory.
                SubstEnv(alInputArray, inputDir, outputDir);
                SubstEnv(alOutputArray, inputDir, outputDir);
                SubstEnv(alCropInArray, inputDir, outputDir); //probably not necessary, no env in the array here
                SubstEnv(alCropOutArray, inputDir, outputDir); //probably not necessary, no env in the array here

                //Build our crop entries array
                List<AnimCropEntry> alCropEntries = new List<AnimCropEntry>();
                // The lists are paired by position: the i-th outputFile, start and end are taken
                // as belonging to the i-th item. Every item is therefore expected to have exactly
                // one of each child, and fewer children than items throws.
                for (int iArrayIterator = 0; iArrayIterator < alInputArray.Count; ++iArrayIterator)
                {
                    AnimCropEntry entry = new AnimCropEntry(animEditExe, alInputArray[iArrayIterator], alOutputArray[iArrayIterator],
                                                                                    alCropInArray[iArrayIterator], alCropOutArray[iArrayIterator]);
                    alCropEntries.Add(entry);

                    //Check input file exists
                    if (!File.Exists(alInputArray[iArrayIterator]))
                    {
                        log.ErrorCtx(LOG_CTX, "File '{0}' does not exist.", alInputArray[iArrayIterator]);
                        return false;
                    }
                }

                //Call command line processor for animedit as it churns through our files
                if (SectionAnimations(alCropEntries) != 0)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled Exception during Cutscene Section Process in SectionAnim function");
                return false;
            }

            return true;
        }

        //The matching function to SectionAnim but works with ClipCropEntries (not animcropentries)
        private static bool SectionClip(String clipEditExe, String inputDir, String outputDir)
        {
            try
            {
                // Reads the same targets file as SectionAnim but selects CropClipItem elements,
                // which also carry an animFile child.
                String sOutputBatFile = Path.Combine(outputDir, "anim_section.targets");
                XmlDocument docOutputBat = new XmlDocument();
                docOutputBat.Load(sOutputBatFile);

                List<String> alInputArray = new List<String>();
                List<String> alOutputArray = new List<String>();
                List<String> alCropInArray = new List<String>();
                List<String> alCropOutArray = new List<String>();
                List<String> alAnimFileArray = new List<String>();

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(docOutputBat.NameTable);
                nsmgr.AddNamespace("ns", docOutputBat.DocumentElement.NamespaceURI);

                XmlNodeList nlCropClipItem = docOutputBat.SelectNodes("/ns:Project/ns:ItemGroup/ns:CropClipItem", nsmgr);
                XmlNodeList nlCropClipOutputFile = docOutputBat.SelectNodes("/ns:Project/ns:ItemGroup/ns:CropClipItem/ns:outputFile", nsmgr);
                XmlNodeList nlCropClipStart = docOutputBat.SelectNodes("/ns:Project/ns:ItemGroup/ns:CropClipItem/ns:start", nsmgr);
                XmlNodeList nlCropClipEnd = docOutputBat.SelectNodes("/ns:Project/ns:ItemGroup/ns:CropClipItem/ns:end", nsmgr);
                XmlNodeList nlCropClipAnimFile = docOutputBat.SelectNodes("/ns:Project/ns:ItemGroup/ns:CropClipItem/ns:animFile", nsmgr);

                foreach (XmlNode node in nlCropClipItem)
                {
                    alInputArray.Add(node.Attributes["Include"].InnerText);
                }

                foreach (XmlNode node in nlCropClipOutputFile)
                {
                    alOutputArray.Add(node.InnerText);
                }

                foreach (XmlNode node in nlCropClipStart)
                {
                    alCropInArray.Add(node.InnerText);
                }

                foreach (XmlNode node in nlCropClipEnd)
                {
                    alCropOutArray.Add(node.InnerText);
                }

                foreach (XmlNode node in nlCropClipAnimFile)
                {
                    alAnimFileArray.Add(node.InnerText);
                }

                SubstEnv(alInputArray, inputDir, outputDir);
                SubstEnv(alOutputArray, inputDir, outputDir);
                SubstEnv(alCropInArray, inputDir, outputDir); //probably not necessary, no env in the array here
                SubstEnv(alCropOutArray, inputDir, outputDir); //probably not necessary, no env in the array here
                SubstEnv(alAnimFileArray, inputDir, outputDir); //probably not necessary, no env in the array here


                //Build our crop entries array
                List<ClipCropEntry> alCropEntries = new List<ClipCropEntry>();
                for (int iArrayIterator = 0; iArrayIterator < alInputArray.Count; ++iArrayIterator)
                {
                    ClipCropEntry entry = new ClipCropEntry(clipEditExe, alInputArray[iArrayIterator], alOutputArray[iArrayIterator], alCropInArray[iArrayIterator],
                                        alCropOutArray[iArrayIterator], alAnimFileArray[iArrayIterator], outputDir);
                    alCropEntries.Add(entry);

                    //Check input file exists
                    if (!File.Exists(alInputArray[iArrayIterator]))
                    {
                        log.ErrorCtx(LOG_CTX, "File '{0}' does not exist.", alInputArray[iArrayIterator]);
                        return false;
                    }
                }

                //Call command line processor for clipedit as it churns through our files
                if (SectionClips(alCropEntries) != 0)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled Exception during Cutscene Section Process in SectionClip function");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Iterate through our array string of filenames and sub in our current environment variables when building the command line to run
        /// </summary>
        /// <param name="alArray">Array of filenames</param>
        /// <param name="inputDir">Path including trailing backslash for attributes ending in inputDir</param>
        /// <param name="outputDir">Path including trailing backslash for attributes ending in outputDir</param>
        private static void SubstEnv(List<String> alArray, String inputDir, String outputDir)
        {
            // Each string gets plain text replacement. $(inputFaceDir), $(inputDir) and
            // $(intermediateDir) all become inputDir, and $(outputDir) becomes outputDir. For
            // example, "$(inputDir)\a.anim" with inputDir C:\in gives "C:\in\a.anim". Strings
            // without placeholders are left unchanged.
            for (int iSubstIterator = 0; iSubstIterator < alArray.Count; ++iSubstIterator)
            {
                alArray[iSubstIterator] = alArray[iSubstIterator].Replace("$(inputFaceDir)", inputDir);
                alArray[iSubstIterator] = alArray[iSubstIterator].Replace("$(inputDir)", inputDir);
                alArray[iSubstIterator] = alArray[iSubstIterator].Replace("$(intermediateDir)", inputDir);
                alArray[iSubstIterator] = alArray[iSubstIterator].Replace("$(outputDir)", outputDir);
            }
        }

        [STAThread]
        private static int Main(String[] args)
        {
            // Logging is set up first because every other method writes through log.
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            log = LogFactory.CreateUniversalLog("Section");

            try
            {
                LongOption[] opts = new LongOption[] {
                    new LongOption(OPTION_INPUTDIR, LongOption.ArgType.Required,
                        "Input directory."),
                    new LongOption(OPTION_INPUTFACEDIR, LongOption.ArgType.Required,"" ),
                    new LongOption(OPTION_INPUTLIGHTDIR, LongOption.ArgType.Required, "" ),
                    new LongOption(OPTION_OUTPUTDIR, LongOption.ArgType.Required,
                        "Output directory."),
                    new LongOption(OPTION_ANIMSECTION, LongOption.ArgType.Required,""),
                    new LongOption(OPTION_ANIMEDIT, LongOption.ArgType.Required, "animedit filename."),
                    new LongOption(OPTION_CLIPEDIT, LongOption.ArgType.Required, "clipedit filename."),
                    new LongOption(OPTION_TASK_NAME, LongOption.ArgType.Optional, "Asset Pipeline 3 Task Name."),
                    new LongOption(OPTION_MULTITHREADED, LongOption.ArgType.Required, ""),
                    new LongOption(OPTION_USEOLDMINTIME, LongOption.ArgType.None, "If specified, will section the animations using the old minimum time (that shipped assets were built with)")
                };
                Getopt g = new Getopt(args, opts, true);

                String inputDir = g[OPTION_INPUTDIR] as String;
                String inputFaceDir = g[OPTION_INPUTFACEDIR] as String;
                String inputLightDir = g[OPTION_INPUTLIGHTDIR] as String;
                String outputDir = g[OPTION_OUTPUTDIR] as String;
                String animSectionTool = g[OPTION_ANIMSECTION] as String;
                String animEdit = g[OPTION_ANIMEDIT] as String;
                String clipEdit = g[OPTION_CLIPEDIT] as String;
                // The task name is optional. When it is missing the value is an empty string and
                // no TASK line is written.
                String sTaskName = g[OPTION_TASK_NAME] == null ? String.Empty : g[OPTION_TASK_NAME] as String;
                // The value is compared to "true" without regard to case. Any other value,
                // including a missing option, turns threading off.
                MultiThreaded = (String.Compare(g[OPTION_MULTITHREADED] as String, "true", true) == 0) ? true : false;

                if (String.Empty != sTaskName)
                {
                    System.Console.WriteLine("TASK: {0}", sTaskName);
                    log.MessageCtx(LOG_CTX, "TASK: {0}", sTaskName);
                }

                //Setup multi-threading data structures/vars
                ActiveThreads = new List<Thread>();
                // For example, a ProcessorCount of 8 allows 10 concurrent jobs.
                MaximumThreads = Environment.ProcessorCount + 2;
                log.MessageCtx(LOG_CTX, "MultiThreading : {0} ({1} max threads)", g[OPTION_MULTITHREADED] as String, MaximumThreads);

                // Only the input directory is checked up front. Other bad paths surface later, in
                // the tools or when the targets file is loaded.
                if (!Directory.Exists(inputDir))
                {
                    log.ErrorCtx(LOG_CTX, "Directory '{0}' does not exist", inputDir);
                    return Constants.Exit_Failure;
                }                        

                //Build our cutf_cs section creation command
                String sSectionAnimArgsFmt = "-inputDir \"{0}\" -cutsceneFile \"{1}\" -intermediateDir \"{2}\" -inputFaceDir \"{3}\" -hideAlloc -nopopups";
                // For example, inputDir C:\in, inputLightDir C:\light and outputDir C:\out give
                // -inputDir "C:\in" -cutsceneFile "C:\light\data_stream.cutxml" -intermediateDir
                // "C:\out" -inputFaceDir "C:\in\faces". Here -inputFaceDir is built from inputDir,
                // not from the inputfacedir option.
                String sSectionAnimArgs = String.Format(sSectionAnimArgsFmt, inputDir, Path.Combine(inputLightDir, "data_stream.cutxml"), outputDir, Path.Combine(inputDir, "faces"));

                // When the option is present it is appended as -useOldMinSectionTime.
                if (g.HasOption(OPTION_USEOLDMINTIME))
                    sSectionAnimArgs += String.Format(" -{0}", OPTION_USEOLDMINTIME);

                //Call cutf_cs subprocess to generate the section anim
                if ( RunProcess(animSectionTool, sSectionAnimArgs) != 0 )
                {
                    // On failure the whole output directory is deleted recursively so no partial
                    // results remain. The same cleanup follows each later stage.
                    if (Directory.Exists(outputDir))
                        Directory.Delete(outputDir, true);

                    return Constants.Exit_Failure;
                }

                //Run the command line sectioning now for animations
                if (!SectionAnim(animEdit, inputFaceDir, outputDir))
                {
                    // SectionAnim was given inputFaceDir, so its placeholders resolve to the face
                    // directory.
                    if (Directory.Exists(outputDir))
                        Directory.Delete(outputDir, true);

                    return Constants.Exit_Failure;
                }

                //Run the command line sectioning now for clips
                if (!SectionClip(clipEdit, inputFaceDir, outputDir))
                {
                    // Clip sectioning runs only after all animation sectioning has succeeded.
                    if (Directory.Exists(outputDir))
                        Directory.Delete(outputDir, true);

                    return Constants.Exit_Failure;
                }

                return Constants.Exit_Success;
            }
            catch (Exception ex)
            {
                // Exceptions raised outside SectionAnim and SectionClip are logged here, such as a
                // failure to start the section tool. The output directory is not deleted on this
                // path.
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled Exception during Cutscene Section Process");
                return Constants.Exit_Failure;
            }
            finally
            {
                // Runs on every return path, including the early failure returns.
                LogFactory.ApplicationShutdown();
            }
        }
    }
}
