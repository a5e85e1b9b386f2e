/*
 * Compresses animation files by running an external compressor executable once per file, with
 * fixed tolerance and cost settings passed on its command line. Main parses the options and then
 * builds batches of CompressionEntry objects. The batches come from a cliplists.xml file in the
 * input directory or, when there is none, from each subdirectory whose name encodes the rules
 * template and skeleton. Each batch goes to CompressAnimations, which runs the entries in sequence
 * or on worker threads, and the clip files are then copied next to the compressed output. The
 * thread list, thread cap, multi-threaded flag and success flag are statics shared by Main,
 * CompressAnimations and the workers, so Main must set them before any batch runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Animation.Coalesce
{
    sealed class Program
    {
        /// <summary>
        /// Exit codes returned from Main; EXIT_ERROR covers every failure path, including a nonzero
        /// exit from any compressor run.
        /// </summary>
        static readonly int EXIT_SUCCESS                                    = 0;
        static readonly int EXIT_ERROR                                      = 1;

        /// <summary>
        /// Long option names given to the option parser and used again as keys to read the parsed
        /// values back.
        /// </summary>
        static readonly String OPTION_COMPRESS_EXE                          = "compress";
        static readonly String OPTION_TEMPLATE_PATH                         = "templatepath";
        static readonly String OPTION_SKELETON_PATH                         = "skeletonpath";
        static readonly String OPTION_INPUTDIR                              = "inputdir";
        static readonly String OPTION_OUTPUTDIR                             = "outputdir";
        static readonly String OPTION_DEFAULTSKEL                           = "defaultskeleton";
        static readonly String OPTION_TASK_NAME                             = "taskname";
        static readonly String OPTION_MAX_BLOCK_SIZE                        = "maxblocksize";
        static readonly String OPTION_MULTITHREADED                         = "multithreaded";

        static readonly String LOG_CTX                                      = "Compress";
        
        /// <summary>
        /// Default for the -maxblocksize compressor argument, used only when the maxblocksize
        /// option is absent.
        /// </summary>
        static readonly Int32 COMPRESS_SETTING_MAXBLOCK                     = 65536;
        /// <summary>
        /// Fixed tolerances and costs inserted into every compressor command line by
        /// RunCompressionProcess; no command-line option overrides them.
        /// </summary>
        static readonly float COMPRESS_SETTING_TRANSLATION                  = 0.0005f;
        static readonly float COMPRESS_SETTING_ROTATION                     = 0.0005f;
        static readonly float COMPRESS_SETTING_SCALE                        = 0.0005f;
        static readonly float COMPRESS_SETTING_DEFAULT                      = 0.005f;
        static readonly Int32 COMPRESS_SETTING_COMPRESS_COST                = 60;
        static readonly Int32 COMPRESS_SETTING_DECOMPRESS_COST              = 80;

        #region Compression Statics

        /// <summary>
        /// Worker threads started by CompressAnimations that have not yet been seen as finished;
        /// created in Main and cleared at the start of each multi-threaded batch.
        /// </summary>
        private static List<Thread> ActiveThreads;
        /// <summary>
        /// Cap on concurrently running worker threads, set in Main to the processor count plus two,
        /// so an 8-core machine allows 10.
        /// </summary>
        private static int MaximumThreads;

        /// <summary>
        /// Cleared by any worker whose compressor run fails or throws; CompressAnimations sets it
        /// to true before starting a batch and reads it once every thread has been joined.
        /// </summary>
        private static bool ProcessRunsSuccess;
        /// <summary>
        /// Set from the multithreaded option; only the text "true", in any letter case, enables the
        /// threaded path.
        /// </summary>
        private static bool MultiThreaded;

        /// <summary>
        /// Bundles everything one compressor run needs, so the whole run can be handed to a thread
        /// as the single object argument of ProcessCompressionThread.
        /// </summary>
        public class CompressionEntry
        {
            public string _compressExe;
            public string _inFile;
            public string _skelFilePath;
            public string _outFile;
            /// <summary>
            /// The rules text, already built from the template file's trimmed lines, which is
            /// passed in quotes as the -compressionrules argument.
            /// </summary>
            public string _compressionRules;
            public int _maxBlockSizeValue;
            public LORVIVIO.Base.Logging.Universal.IUniversalLog _log;

            public CompressionEntry(string compressExe, string inFile, string skelFilePath, string outFile, string compressionRules, int maxBlockSizeValue, LORVIVIO.Base.Logging.Universal.IUniversalLog log)
            {
                _compressExe = compressExe;
                _inFile = inFile;
                _skelFilePath = skelFilePath;
                _outFile = outFile;
                _compressionRules = compressionRules;
                _maxBlockSizeValue = maxBlockSizeValue;
                _log = log;
            }
        }

        /// <summary>
        /// Runs the compressor for one animation and returns its exit code. Standard output is read
        /// to the end before WaitForExit, so the child cannot stall on a full output pipe while
        /// this method waits for it. Non-empty output is logged first, then the full command line.
        /// </summary>
        private static int RunCompressionProcess(string compressExe, string inFile, string skelFilePath, string outFile, string compressionRules, int 
            maxBlockSize, LORVIVIO.Base.Logging.Universal.IUniversalLog log)
        {
            // Paths and the rules text are wrapped in quotes so that values containing spaces stay
            // a single argument; the rules text is inserted exactly as loaded.
            string argumentsFormat = "-anim=\"{0}\" -skel=\"{1}\" -out=\"{2}\" -maxblocksize={3} -compressionrotation={4} -compressiontranslation={5} -compressionscale={6} -compressiondefault={7} -compressioncost={8} -decompressioncost={9} -compressionrules=\"{10}\" -nopopups";
            // The floats are formatted with the current culture, so 0.0005f appears as "0.0005"
            // only where the decimal separator is a period.
            string arguments = String.Format(argumentsFormat, inFile, skelFilePath, outFile, maxBlockSize, COMPRESS_SETTING_ROTATION, COMPRESS_SETTING_TRANSLATION, COMPRESS_SETTING_SCALE, COMPRESS_SETTING_DEFAULT, COMPRESS_SETTING_COMPRESS_COST, COMPRESS_SETTING_DECOMPRESS_COST, compressionRules);
            ProcessStartInfo procStartInfo = new ProcessStartInfo();
            procStartInfo.Arguments = arguments;
            procStartInfo.FileName = compressExe;
            procStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            procStartInfo.CreateNoWindow = true;
            procStartInfo.RedirectStandardOutput = true;
            // UseShellExecute must be false for RedirectStandardOutput to work, and it makes
            // FileName launch directly as an executable.
            procStartInfo.UseShellExecute = false;

            Process p = Process.Start(procStartInfo);
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();

            if (output != String.Empty)
            {
                log.MessageCtx(LOG_CTX, output);
            }

            log.MessageCtx(LOG_CTX, "{0} {1}", compressExe, arguments);
            return p.ExitCode;
        }

        /// <summary>
        /// Worker thread entry point; the argument must be a CompressionEntry. An exception from
        /// starting or reading the process is logged and counted as a failed run (-1), so a failure
        /// reaches the batch only through ProcessRunsSuccess and does not end the thread with an
        /// unhandled exception.
        /// </summary>
        public static void ProcessCompressionThread(Object run)
        {
            CompressionEntry actionEntry = run as CompressionEntry;
            int result;
            try
            {
                result = RunCompressionProcess(actionEntry._compressExe, actionEntry._inFile, actionEntry._skelFilePath, actionEntry._outFile, actionEntry._compressionRules, actionEntry._maxBlockSizeValue, actionEntry._log);
            }
            catch (Exception ex)
            {
                actionEntry._log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled Exception during animation compression");
                result = -1;
            }
            if (result != 0)
            {
                ProcessRunsSuccess = false;
            }
        }

        /// <summary>
        /// Compresses one batch and returns 0 when every run exits with 0, otherwise -1. The
        /// single-threaded path stops at the first failing entry. The multi-threaded path starts
        /// every entry regardless of failures and reports only after all threads have finished.
        /// </summary>
        public static int CompressAnimations(List<CompressionEntry> compressionEntries)
        {
            if (MultiThreaded)
            {
                // Multi-threaded
                int processCount = 0;
                ProcessRunsSuccess = true;

                // Threads from an earlier batch were all joined before that batch returned, so
                // clearing drops only finished threads.
                ActiveThreads.Clear();

                // Loops until every entry has been handed to a thread; each pass first prunes
                // finished threads, then fills the pool back up to MaximumThreads.
                while (processCount < compressionEntries.Count)
                {
                    for (int i = 0; i < ActiveThreads.Count; i++)
                    {
                        Thread thread = ActiveThreads[i];
                        if (!thread.IsAlive)
                        {
                            // Stepping i back after RemoveAt stops the next thread, which has
                            // shifted into slot i, from being skipped.
                            ActiveThreads.RemoveAt(i);
                            i--;
                        }
                    }

                    while (ActiveThreads.Count < MaximumThreads && processCount < compressionEntries.Count)
                    {
                        Thread thread = new Thread(ProcessCompressionThread);
                        thread.Name = @"Process Run Thread " + processCount;
                        ActiveThreads.Add(thread);

                        CompressionEntry compressEntry = compressionEntries[processCount];
                        // processCount is incremented before the progress line prints, so the
                        // count is 1-based, e.g. "Compressing: a.anim - 1 / 12" for the first of
                        // twelve entries.
                        processCount++;

                        System.Console.WriteLine("Compressing: {0} - {1} / {2}", Path.GetFileName(compressEntry._inFile), processCount, compressionEntries.Count);
                        thread.Start(compressEntry);
                    }
                }

                // wait for all the threads to finish
                foreach (Thread thread in ActiveThreads)
                {
                    // Joining only the threads still in the list is enough, because any thread
                    // removed earlier had already finished; ProcessRunsSuccess is final once this
                    // loop ends.
                    thread.Join();
                }

                if (!ProcessRunsSuccess)
                {
                    return -1;
                }
            }
            else
            {
                // Single-threaded
                foreach (CompressionEntry compressEntry in compressionEntries)
                {
                    // Runs on the calling thread with no exception handling here, so a failure to
                    // start the compressor goes up to Main's catch block.
                    int result = RunCompressionProcess(compressEntry._compressExe, compressEntry._inFile, compressEntry._skelFilePath, compressEntry._outFile, compressEntry._compressionRules, compressEntry._maxBlockSizeValue, compressEntry._log);
                    if (result != 0)
                    {
                        return -1; // Error while compressing
                    }
                }
            }

            return 0; // Success
        }
        #endregion // Compression Statics

        [STAThread]
        static int Main(string[] args)
        {
            // Logging is initialised before the console target and log are created.
            // ApplicationShutdown in the finally block pairs with this on every exit path, early
            // returns included.
            LORVIVIO.Base.Logging.LogFactory.Initialize();
            LORVIVIO.Base.Logging.LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LORVIVIO.Base.Logging.LogFactory.CreateUniversalLog("Compress");

            int exitCode = EXIT_SUCCESS;

            try
            {
                #region Command Options Processing

                // Every option takes a value; the code below treats an option left off as null, so
                // taskname becomes empty and maxblocksize falls back to its default.
                LORVIVIO.Base.OS.Getopt options = new LORVIVIO.Base.OS.Getopt(args, new LORVIVIO.Base.OS.LongOption[] {
                    new LORVIVIO.Base.OS.LongOption(OPTION_COMPRESS_EXE, LORVIVIO.Base.OS.LongOption.ArgType.Required, @"compress filename."),
                    new LORVIVIO.Base.OS.LongOption(OPTION_TEMPLATE_PATH, LORVIVIO.Base.OS.LongOption.ArgType.Required, @""),
                    new LORVIVIO.Base.OS.LongOption(OPTION_SKELETON_PATH, LORVIVIO.Base.OS.LongOption.ArgType.Required, @""),
                    new LORVIVIO.Base.OS.LongOption(OPTION_INPUTDIR, LORVIVIO.Base.OS.LongOption.ArgType.Required, @"Input directory."),
                    new LORVIVIO.Base.OS.LongOption(OPTION_OUTPUTDIR, LORVIVIO.Base.OS.LongOption.ArgType.Required, @"Output directory."),
                    new LORVIVIO.Base.OS.LongOption(OPTION_DEFAULTSKEL, LORVIVIO.Base.OS.LongOption.ArgType.Required, @"Default skeleton filename."),
                    new LORVIVIO.Base.OS.LongOption(OPTION_TASK_NAME, LORVIVIO.Base.OS.LongOption.ArgType.Required, @"Asset Pipeline 3 Task Name."),
                    new LORVIVIO.Base.OS.LongOption(OPTION_MAX_BLOCK_SIZE, LORVIVIO.Base.OS.LongOption.ArgType.Required, @""),
                    new LORVIVIO.Base.OS.LongOption(OPTION_MULTITHREADED, LORVIVIO.Base.OS.LongOption.ArgType.Required, @"")
                }, true);
                String compressExe = options[OPTION_COMPRESS_EXE] as String;
                String input_dir = options[OPTION_INPUTDIR] as String;
                String output_dir = options[OPTION_OUTPUTDIR] as String;
                String template_path = options[OPTION_TEMPLATE_PATH] as String;
                String skeleton_path = options[OPTION_SKELETON_PATH] as String;
                String default_filename = options[OPTION_DEFAULTSKEL] as String;
                String maxBlockSizeArg = options[OPTION_MAX_BLOCK_SIZE] as String;
                String taskName = (null == options[OPTION_TASK_NAME]) ? String.Empty : (options[OPTION_TASK_NAME] as String);

                // String.Compare with ignoreCase true returns 0 for "true", "TRUE" or "True"; a
                // missing option gives null, which compares unequal and leaves the run
                // single-threaded.
                MultiThreaded = (0 == String.Compare((options[OPTION_MULTITHREADED] as String), "true", true));
                if (String.Empty != taskName)
                {
                    System.Console.WriteLine("TASK: {0}", taskName);
                    log.MessageCtx(LOG_CTX, "TASK: {0}", taskName);
                }

                #endregion // Command Options Processing
                
                #region MultiThreading Set Up
                
                ActiveThreads = new List<Thread>();
                // Set even in single-threaded mode, because the log line below reports it either
                // way.
                MaximumThreads = System.Environment.ProcessorCount + 2;
                log.MessageCtx(LOG_CTX, "MultiThreading : {0} ({1} max threads)", options[OPTION_MULTITHREADED] as String, MaximumThreads.ToString());
                
                #endregion // MultiThreading Set Up

                log.MessageCtx(LOG_CTX, "Compressing '{0}' to '{1}'", input_dir, output_dir);

                if (!Directory.Exists(input_dir))
                {
                    log.ErrorCtx(LOG_CTX, "Coalesce pool missing from cache '{0}'.", input_dir);
                    exitCode = EXIT_ERROR;
                    return exitCode;
                }

                #region Max Block Size Arg
                // TryParse sets maxBlockSizeValue to 0 on failure, but the method returns in that
                // case, so the default survives only when the option is absent.
                Int32 maxBlockSizeValue = COMPRESS_SETTING_MAXBLOCK;
                if (maxBlockSizeArg != null)
                {
                    if (!Int32.TryParse(maxBlockSizeArg, out maxBlockSizeValue))
                    {
                        log.ErrorCtx(LOG_CTX, "Max block size argumment is not a valid integer: '{0}'.", options[OPTION_MAX_BLOCK_SIZE]);
                        exitCode = EXIT_ERROR;
                        return exitCode;
                    }
                }
                #endregion // Max Block Size Arg

                List<string> compression = new List<string>();
                List<string> additive = new List<string>();
                List<string> skeletons = new List<string>();
                List<List<string>> ClipLists = new List<List<string>>();

                // A cliplists.xml file in the input directory switches on clip-list mode; without
                // one, each subdirectory of the input directory becomes a batch.
                string clipListsFilePath = Path.Combine(input_dir, @"cliplists.xml");
                if (File.Exists(clipListsFilePath))
                {
                    #region Read ClipLists XML
                    XmlDocument xml = new XmlDocument();
                    xml.Load(clipListsFilePath);
                    // The four queries run independently. The i-th entries of the resulting lists
                    // describe the same List element only when every List element has one child of
                    // each kind; with two such elements, compression[1], skeletons[1], additive[1]
                    // and ClipLists[1] all come from the second.
                    XmlNodeList compressionList = xml.SelectNodes(@"/Lists/List/Compression");
                    XmlNodeList additiveList = xml.SelectNodes(@"/Lists/List/Additive");
                    XmlNodeList skeletonList = xml.SelectNodes(@"/Lists/List/Skeleton");
                    XmlNodeList clipsList = xml.SelectNodes(@"/Lists/List/Clips");

                    foreach (XmlNode node in compressionList)
                    {
                        compression.Add(node.InnerText);
                    }

                    foreach (XmlNode node in additiveList)
                    {
                        additive.Add(node.InnerText);
                    }

                    foreach (XmlNode node in skeletonList)
                    {
                        skeletons.Add(node.InnerText);
                    }

                    for (int i = 0; i < clipsList.Count; i++)
                    {
                        ClipLists.Add(new List<string>());

                        XmlNode clipList = clipsList[i];
                        // The InnerText of each child node of a Clips element is taken as one clip
                        // path.
                        foreach (XmlNode node in clipList.ChildNodes)
                        {
                            ClipLists[i].Add(node.InnerText);
                        }
                    }
                    #endregion // Read ClipLists XML
                }

                if (ClipLists.Count > 0)
                {
                    #region ClipLists Compression
                    for (int i = 0; i < ClipLists.Count; i++)
                    {
                        #region Process Compression Input

                        // The template is a base name under template_path with ".txt" appended;
                        // for example, "fast" resolves to fast.txt in that folder.
                        String compressionRulesFullFileName = Path.Combine(template_path, compression[i]+".txt");
                        
                        // An empty Skeleton element selects the defaultskeleton option value
                        // exactly as given; otherwise the name becomes a .skel file under
                        // skeleton_path.
                        string skelFilePath = (skeletons[i] == string.Empty) ?
                                                default_filename : Path.Combine(skeleton_path, skeletons[i] + @".skel");

                        // Convert.ToBoolean accepts "true" or "false" in any letter case and
                        // throws FormatException for other text, which ends in the outer catch
                        // block.
                        bool additiveClipList = System.Convert.ToBoolean(additive[i]);

                        if (!File.Exists(compressionRulesFullFileName))
                        {
                            log.ErrorCtx(LOG_CTX, "Couldn't find compression file '{0}'.", compressionRulesFullFileName);

                            exitCode = EXIT_ERROR;
                            return exitCode;
                        }

                        // Lines are trimmed and joined with no separator, so "a = 1" followed by "
                        // b = 2" becomes "a = 1b = 2", passed as one quoted command-line value.
                        string compressionRules = "";
                        // load the compression rules
                        using (FileStream fileStream = new FileStream(compressionRulesFullFileName, FileMode.Open, FileAccess.Read)) 
                        {
                            using (StreamReader reader = new StreamReader(fileStream))
                            {
                                while (!reader.EndOfStream)
                                {
                                    compressionRules += reader.ReadLine().Trim();
                                }
                            }
                        }

                        // Find input files

                        List<string> fileNames = new List<string>();
                        List<string> relativePaths = new List<string>();

                        foreach (string clip in ClipLists[i])
                        {
                            // Each clip path maps to the animation with the same path and base
                            // name, e.g. "clips/walk.clip" becomes "clips/walk.anim".
                            fileNames.Add(Path.ChangeExtension(clip, ".anim"));
                            relativePaths.Add(clip);
                        }
                        // An empty Clips element fails the whole run, not just this list.
                        if (fileNames.Count == 0)
                        {
                            log.ErrorCtx(LOG_CTX, "Nothing to compress from '{0}'.", input_dir);

                            exitCode = EXIT_ERROR;
                            return exitCode;
                        }

                        #endregion

                        #region Compression

                        List<CompressionEntry> compressionEntries = new List<CompressionEntry>();
                        foreach (string fileName in fileNames)
                        {
                            // Only the file name is kept, so the input folder structure is
                            // flattened into output_dir.
                            string anim_output = Path.GetFileName(fileName);
                            anim_output = Path.Combine(output_dir, anim_output);

                            CompressionEntry compressEntry = new CompressionEntry(compressExe, fileName, skelFilePath, anim_output, compressionRules, maxBlockSizeValue, log);
                            compressionEntries.Add(compressEntry);
                        }

                        // A failed batch stops all processing: later lists are not compressed, and
                        // this list's clip files are not copied.
                        if (CompressAnimations(compressionEntries) != 0)
                        {
                            exitCode = EXIT_ERROR;
                            return exitCode;
                        }

                        #endregion // Compression

                        #region Copy clip list to output dir

                        // Clips are copied only after their batch succeeds. File.Delete comes
                        // first because File.Copy without overwrite throws when the target exists,
                        // while Delete does nothing when no file is there.
                        foreach (string relativePath in relativePaths)
                        {
                            string fileName = Path.GetFileName(relativePath);
                            fileName = Path.Combine(output_dir, fileName);
                            File.Delete(fileName);
                            File.Copy(relativePath, fileName);
                        }
                        #endregion // Copy clip list to output dir
                    }
                    #endregion
                }
                else
                {
                    #region Single CLip Compression
                    // Get a list of sub directories in the input directory
                    string[] subDirs = Directory.GetDirectories(input_dir);

                    // Without cliplists.xml, at least one subdirectory is required; an input
                    // directory holding only loose files is an error.
                    if (subDirs.Length == 0)
                    {
                        log.ErrorCtx(LOG_CTX, "No directories under '{0}' to compress from.", input_dir);
                        exitCode = EXIT_ERROR;

                        return exitCode;
                    }

                    foreach (string subDir in subDirs)
                    {
                        String dirName = Path.GetFileName(subDir);
                        // Directory names encode the batch settings as "rules@skeleton@additive".
                        // For example, "fast@hero@0" uses fast.txt, hero.skel and additive 0, and
                        // "fast@@0" uses the default skeleton. A name with fewer than three parts
                        // throws IndexOutOfRangeException, which the outer catch logs.
                        String[] splitName = dirName.Split('@');

                        string compressionRulesFullFileName = Path.Combine(template_path, splitName[0] + ".txt");
                        string skelFilePath = (splitName[1] == string.Empty) ? default_filename : Path.Combine(skeleton_path, splitName[1] + @".skel");

                        // Convert.ToInt32 throws FormatException for non-numeric text, which ends
                        // in the outer catch block.
                        Int32 additiveValue = System.Convert.ToInt32(splitName[2]);

                        // Read the compression template file.
                        string compressionRules = "";

                        // load the compression rules
                        using (FileStream fileStream = new FileStream(compressionRulesFullFileName, FileMode.Open, FileAccess.Read))
                        using (StreamReader reader = new StreamReader(fileStream))
                        {
                            // Lines are trimmed and joined the same way as in clip-list mode. Here
                            // the template is not checked beforehand, so a missing file throws
                            // FileNotFoundException when opened and is logged by the outer catch.
                            while (!reader.EndOfStream)
                            {
                                compressionRules += reader.ReadLine().Trim();
                            }
                        }

                        // In this mode the output directory is created on demand before any output
                        // is written.
                        if (!Directory.Exists(output_dir))
                        {
                            Directory.CreateDirectory(output_dir);
                        }

                        // Only .anim files directly in the subdirectory are collected, because
                        // GetFiles defaults to the top directory only.
                        string[] filePaths = Directory.GetFiles(subDir, @"*.anim");

                        if (filePaths.Length == 0)
                        {
                            log.ErrorCtx(LOG_CTX, "Nothing to compress from '{0}'.", subDir);
                            exitCode = EXIT_ERROR;

                            return exitCode;
                        }

                        #region Compression

                        List<CompressionEntry> compressionEntries = new List<CompressionEntry>();
                        foreach (string filePath in filePaths)
                        {
                            string anim_output = Path.GetFileName(filePath);
                            anim_output = Path.Combine(output_dir, anim_output);

                            CompressionEntry compressEntry = new CompressionEntry(compressExe, filePath, skelFilePath, anim_output, compressionRules, maxBlockSizeValue, log);
                            compressionEntries.Add(compressEntry);
                        }

                        if (CompressAnimations(compressionEntries) != 0)
                        {
                            exitCode = EXIT_ERROR;
                            return exitCode;
                        }

                        #endregion // Compression

                        #region Copy clip files to output dir

                        // After the subdirectory's animations compress successfully, its .clip
                        // files are copied to output_dir; delete-then-copy replaces any copy
                        // already there.
                        string[] clipFiles = Directory.GetFiles(subDir, @"*.clip");
                        foreach (string clipFile in clipFiles)
                        {
                            string fileName = Path.GetFileName(clipFile);
                            fileName = Path.Combine(output_dir, fileName);
                            File.Delete(fileName);
                            File.Copy(clipFile, fileName);
                        }
                        #endregion // Copy clip files to output dir
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any exception, including bad XML, bad directory names or unreadable templates,
                // turns into exit code 1; the logging shutdown in the finally block still runs.
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled Exception during animation compression");
                exitCode = EXIT_ERROR;
            }
            finally
            {
                LORVIVIO.Base.Logging.LogFactory.ApplicationShutdown();
            }

            return exitCode;
       }
    }
}
