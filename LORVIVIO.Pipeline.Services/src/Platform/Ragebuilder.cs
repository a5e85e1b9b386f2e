/*
 * Groups conversion processes into packets, turns each packet into an XGE task job backed by a
 * generated Ragebuilder script, and later reads Ragebuilder log output back for errors, warnings
 * and resource bucket statistics. The expected order is: CreateXGEPacketsForRagebuilderProcesses
 * splits the processes into RagePacket objects, then GetXgeConvertTask is called with one packet's
 * processes, and after the job runs ParseRagebuilderOutput reads the log named on the task's
 * command line. GetXgeConvertTask writes the task back into each process's Parameters. The static
 * per-target counter is shared by every call for the lifetime of the process and numbers the task
 * captions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using ragLog = LORVIVIO.Base.Logging.Log;
using File = LORVIVIO.Pipeline.Content.File;
using Directory = LORVIVIO.Pipeline.Content.Directory;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Model.Statistics.Platform;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;

namespace LORVIVIO.Pipeline.Services.Platform
{
    /// <summary>
    /// Ragebuilder exposed methods.
    /// </summary>
    public static class Ragebuilder
    {
        #region Constants
        private static readonly String LOG_CTX = "Ragebuilder";

        /// <summary>
        /// Captures src, dst and platform from lines such as "Converting x:/a/b.in to x:/c/b.out
        /// [plat]"; the path character classes allow no spaces or hyphens, so such paths stop the
        /// line from matching and the previous context is kept.
        /// </summary>
        private static readonly String CONTEXT = @"Converting (?<src>[:\.\\/\w]*) to (?<dst>[:\.\\/\w]*) \[(?<platform>[\w]+)\]";
        private static readonly Regex REGEX_CONTEXT = new Regex(CONTEXT, RegexOptions.IgnoreCase|RegexOptions.Compiled|RegexOptions.Singleline);

        /// <summary>
        /// These patterns are unanchored; the callers first test the lowercased line prefix, so
        /// they only run on lines that start with the keyword, and Match.Value then includes the
        /// keyword and everything after it.
        /// </summary>
        private static readonly Regex REGEX_FATAL_ERROR = new Regex(@"Fatal Error: (.*)", RegexOptions.IgnoreCase|RegexOptions.Compiled|RegexOptions.Singleline);
        private static readonly Regex REGEX_ERROR = new Regex(@"Error: (.*)", RegexOptions.IgnoreCase|RegexOptions.Compiled|RegexOptions.Singleline);
        private static readonly Regex REGEX_WARN = new Regex(@"Warning: (.*)", RegexOptions.IgnoreCase|RegexOptions.Compiled|RegexOptions.Singleline);

        /// <summary>
        /// The stat group holds everything after the first "STAT: " found anywhere in the line; it
        /// is only tested when stats capture is on.
        /// </summary>
        private static readonly Regex REGEX_STAT = new Regex(@"STAT: (?<stat>.*)", RegexOptions.IgnoreCase|RegexOptions.Compiled|RegexOptions.Singleline);
        /// <summary>
        /// Example: "x:/out/crate.res physical: Bucket 2 size 4096/8192 used" gives resource
        /// "x:/out/crate.res", index 2, size 4096 and capacity 8192; a space must follow the
        /// capacity digits for the trailing " .*" to match.
        /// </summary>
        private static readonly Regex REGEX_STAT_PHYSICAL_BUCKET = new Regex(@"(?<resource>[:\.\\/\w\+_]*) physical: Bucket (?<index>[\d]+) size (?<size>[\d]+)\/(?<capacity>[\d]+) .*", 
                                                                     RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex REGEX_STAT_VIRTUAL_BUCKET = new Regex(@"(?<resource>[:\.\\/\w\+_]*) virtual: Bucket (?<index>[\d]+) size (?<size>[\d]+)\/(?<capacity>[\d]+) .*",
                                                               RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Counted in kilobytes: the packet builder multiplies it by 1024, giving a default limit
        /// of 8,388,608, and the task caption divides sizes by 1024 to print KB.
        /// </summary>
        public static readonly int DEFAULT_PACKET_SIZE = 8192;
        /// <summary>
        /// Process count at which the packet builder starts a new packet when the processor gives
        /// no file limit.
        /// </summary>
        public static readonly int DEFAULT_PACKET_MAX_FILES = 10;
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Number of convert tasks created per target.
        /// </summary>
        private static IDictionary<ITarget, int> m_TargetConvertTaskCount = new Dictionary<ITarget, int>();
        #endregion // Member Data

        #region Enumerations
        /// <summary>
        /// Chooses between writing one convert2directory command and one convert2 command per
        /// process into the packet script.
        /// </summary>
        private enum ConversionType
        {
            DirectoryToDirectory = 0,
            FileToFile,
        } // ConversionType
        #endregion // Enumerations

        #region Static Controller Methods
        /// <summary>
        /// Create a number of XGE packets for the input complex processes.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="processor"></param>
        /// <param name="processes"></param>
        /// <param name="target"></param>
        /// <param name="packets"></param>
        public static void CreateXGEPacketsForRagebuilderProcesses(
            IEngineParameters param, IProcessor processor, IEnumerable<IProcess> processes, ITarget target, ICollection<RagePacket> packets)
        {
            // The parameter values are unboxed to int, so a value stored as any other type throws
            // InvalidCastException here.
            int maxPacketFiles = processor.Parameters.ContainsKey(Constants.RageProcess_XGEFileLimit) ?
                ((int)processor.Parameters[Constants.RageProcess_XGEFileLimit]) : DEFAULT_PACKET_MAX_FILES;
            // A configured packet size is used as given, while the default is 8192 × 1024 =
            // 8,388,608.
            long maxPacketSize = processor.Parameters.ContainsKey(Constants.RageProcess_XGEPacketSize) ?
                ((int)processor.Parameters[Constants.RageProcess_XGEPacketSize]) : ((long)DEFAULT_PACKET_SIZE * 1024);

            // Find the data size for each process so we can then start queueing them into packets
            // lists.
            RagePacket current = new RagePacket(target);
            // Running totals for the packet being filled; they are reset only when a new packet is
            // started.
            long currentPacketSize = 0;
            int currentPacketFiles = 0;
            foreach (IProcess process in processes)
            {
                // First() throws InvalidOperationException when a process has no inputs or no
                // outputs, which aborts the whole call.
                IContentNode firstInput = process.Inputs.First();
                IContentNode firstOutput = process.Outputs.First();
                // Only File-to-Asset processes are batched under the size and count limits.
                if (firstInput is File && firstOutput is Asset)
                {
                    // Totals are added before the limit test, so the process that crosses a limit
                    // opens the new packet but is not counted in its totals. Trace with a limit of
                    // 10 files: the tenth process raises the count to 10, a new packet starts with
                    // count 0 and takes that process, so the first packet holds 9 processes and
                    // later ones hold 10.
                    currentPacketSize += RagePacket.GetDataSize(process);
                    currentPacketFiles += RagePacket.GetInputCount(process);

                    // Reorganise packet into sizes limits and into different platforms.
                    if ((currentPacketSize > maxPacketSize) ||
                        (currentPacketFiles >= maxPacketFiles))
                    {
                        // When the current packet is still empty, a single process over the size
                        // limit stays in it instead of leaving an empty packet behind; the totals
                        // are then not reset, so the next process starts a new packet.
                        if (current.Processes.Count > 0)
                        {
                            current = new RagePacket(target);
                            currentPacketSize = 0;
                            currentPacketFiles = 0;
                        }
                    }
                    current.Processes.Add(process);

                    // Add packet to the list if its not already there.
                    if (!packets.Contains(current))
                    {
                        packets.Add(current);
                    }
                }
                else if (firstInput is Directory && firstOutput is Directory)
                {
                    // We handle these too.
                    RagePacket directoryPacket = new RagePacket(target);
                    directoryPacket.Processes.Add(process);
                    packets.Add(directoryPacket);
                }
                else
                {
                    // Any other input/output pairing is logged and left out of every packet.
                    param.Log.WarningCtx(LOG_CTX, "Unsupported conversion type: {0} => {1}.",
                        firstInput.GetType().ToString(), firstOutput.GetType().ToString());
                }
            }
        }

        /// <summary>
        /// Builds one task job for a packet's processes, writes its .rbs script, and links the task
        /// into each process's Parameters; the task is returned even when setup throws.
        /// </summary>
        public static ITask GetXgeConvertTask(IUniversalLog log, ITarget target, IEnumerable<IProcess> processes, ITool tool)
        {
            // Counters are keyed by target and kept across calls, so captions keep numbering up
            // for as long as the static class lives.
            if (!m_TargetConvertTaskCount.ContainsKey(target))
            {
                m_TargetConvertTaskCount.Add(target, 0);
            }
            ConversionType type = ConversionType.FileToFile;
            // Directory mode requires exactly one process with a single Directory input and a
            // single Directory output; anything else, including a batch that contains directory
            // processes, is written as file conversions.
            if ((1 == processes.Count()) &&
                (1 == processes.First().Inputs.Count()) && (processes.First().Inputs.First() is Directory) &&
                (1 == processes.First().Outputs.Count() && (processes.First().Outputs.First() is Directory)))
            {
                type = ConversionType.DirectoryToDirectory;
            }

            // Create agreggated packet task.
            String taskCaption = null;
            if (ConversionType.FileToFile == type)
            {
                // The post-increment makes a target's first caption "Rage Packet 0"; integer
                // division truncates the size, for example 3,500,000 / 1024 prints 3417KB.
                long packetSize = RagePacket.GetDataSize(processes);
                int fileCount = RagePacket.GetInputCount(processes);
                taskCaption = String.Format("Rage Packet {0} [{1} {2} files {3}KB]",
                    m_TargetConvertTaskCount[target]++, target.Platform, fileCount, packetSize / 1024);
            }
            else
            {
                taskCaption = String.Format("Rage Packet {0} [{1} (directory conversion)]",
                    m_TargetConvertTaskCount[target]++, target.Platform);
            }

            // Created outside the try so the caller still receives a task if any later step
            // throws.
            ITaskJob task = new TaskJob(taskCaption);
            try
            {
                // Setup some paths.
                String tempLogDirectory = Path.Combine(XGEFactory.GetTempDirectory(target.Branch), @"RagebuilderLogs");
                // The log name comes from the caption with spaces turned into underscores, for
                // example "Convert_Rage_Packet_0_[P_3_files_12KB]_Ragebuilder.log" for platform P.
                String xgeLogFile = Path.Combine(tempLogDirectory,
                    String.Format("Convert_{0}_Ragebuilder.log", taskCaption.Replace(' ', '_')));
                String ragebuilderExecutable = target.Environment.Subst(target.GetRagebuilderConvertXGEScript());
                // The script path is subst'ed for the target environment and written with forward
                // slashes inside require("...") as the script's first line.
                String ragebuilderScriptWrapper = String.Format(@"require(""{0}"")", 
                    ragebuilderExecutable.Replace('\\', '/'));
                String ragebuilderArgs = target.GetRagebuilderConvertXGEArguments();
                String platform = PlatformUtils.PlatformToRagebuilderPlatform(target.Platform);

                // Setup temp log directory
                if (!System.IO.Directory.Exists(tempLogDirectory))
                    System.IO.Directory.CreateDirectory(tempLogDirectory);

                // Setup XGE Ragebuilder packet file.
                String filename = Path.ChangeExtension(taskCaption.Replace(' ', '_'), @"rbs");
                // Packet scripts share the branch's XGE temp directory with the logs; the .rbs
                // name is the underscored caption.
                String ragebuilderPacket = Path.Combine(XGEFactory.GetTempDirectory(target.Branch), @"RagebuilderPackets", filename);
                String ragebuilderPacketDir = Path.GetDirectoryName(ragebuilderPacket);
                if (!System.IO.Directory.Exists(ragebuilderPacketDir))
                    System.IO.Directory.CreateDirectory(ragebuilderPacketDir);
                // StreamWriter overwrites any existing script of the same name.
                using (TextWriter writer = new StreamWriter(ragebuilderPacket))
                {
                    writer.WriteLine(ragebuilderScriptWrapper);
                    // The TASK print uses the same underscored caption as the log and script
                    // names.
                    writer.WriteLine(@"print( ""TASK: {0}"" )", taskCaption.Replace(' ', '_'));

                    // Either add convert or convert directory commands.
                    if (ConversionType.FileToFile == type)
                    {
                        foreach (IProcess process in processes)
                        {
                            // These casts throw InvalidCastException when a process's first input
                            // or output is not a filesystem node; the catch below then logs the
                            // failure.
                            IFilesystemNode input = (IFilesystemNode)process.Inputs.First();
                            IFilesystemNode output = (IFilesystemNode)process.Outputs.First();
                            String srcFile = input.AbsolutePath.Replace(
                                '\\', '/');
                            String dstFile = output.AbsolutePath.Replace(
                                '\\', '/');
                            String platformSharedPath = target.Branch.Project.Config.ToolsConfigDirectory.Replace(
                                '\\', '/');

                            // Records every non-directory input and output path of the process on
                            // the task.
                            AddProcessInputsAndOutputsToTask(process, ref task);
                        
                            // Add file conversion command to the packet.
                            writer.WriteLine(@"convert2(""{0}"", ""{1}"", ""{2}"", build, materials, procedurals, shader, shaderdb, options, ""{3}"", core_assets, assets, metadata_definitions)",
                                srcFile, dstFile, platform, platformSharedPath);

                            // Whack original task skeleton and whole new task in there.
                            process.Parameters.Add(Constants.ProcessXGE_TaskName, taskCaption.Replace(' ', '_'));
                            // Every process in the packet receives the same task instance and task
                            // name.
                            process.Parameters.Add(Constants.ProcessXGE_Task, task);
                        }
                    }
                    else
                    {
                        IProcess process = processes.First();
                        // The directory test above guarantees these casts succeed in this branch.
                        Directory input = (Directory)process.Inputs.First();
                        Directory output = (Directory)process.Outputs.First();
                        String srcDir = input.AbsolutePath.Replace(
                            '\\', '/');
                        // The input directory's wildcard is passed to the script unchanged.
                        String wildcard = input.Wildcard;
                        String dstDir = output.AbsolutePath.Replace(
                            '\\', '/');
                        String platformSharedPath = target.Branch.Project.Config.ToolsConfigDirectory.Replace(
                            '\\', '/');

                        // Stays empty when the process has no resource prefix parameter, and an
                        // empty string is then written into the command.
                        String resourcePrefix = String.Empty;
                        if (process.Parameters.ContainsKey(Constants.RageProcess_ResourcePrefix))
                            resourcePrefix = (string)process.Parameters[Constants.RageProcess_ResourcePrefix];

                        AddProcessInputsAndOutputsToTask(process, ref task);

                        // Add directory convert command to the packet.
                        writer.WriteLine(@"convert2directory(""{0}"", ""{1}"", ""{2}"", ""{3}"", build, materials, procedurals, shader, shaderdb, options, ""{4}"", core_assets, assets, metadata_definitions, ""{5}"")",
                            srcDir, wildcard, dstDir, platform, platformSharedPath, resourcePrefix);

                        // Whack original task skeleton and whole new task in there.
                        process.Parameters.Add(Constants.ProcessXGE_TaskName, taskCaption.Replace(' ', '_'));
                        process.Parameters.Add(Constants.ProcessXGE_Task, task);
                    }
                }

                // Setup main task.
                task.Caption = taskCaption;
                // The task's command line is the script path, the target's Ragebuilder arguments,
                // and -logfile with the path ParseRagebuilderOutput can later read.
                task.SourceFile = ragebuilderPacket;
                task.Parameters = String.Format("{0} {1} -logfile {2}",
                    ragebuilderPacket, ragebuilderArgs, xgeLogFile);
                task.Tool = tool;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a returned task may lack its Tool
                // and Parameters if setup failed before those lines.
                log.ExceptionCtx(LOG_CTX, ex, "Exception creating XGE task: {0}.", taskCaption);
            }

            return (task);
        }

        /// <summary>
        /// Add the file inputs and outputs from a process to a task.
        /// </summary>
        /// <param name="process"></param>
        /// <param name="task"></param>
        private static void AddProcessInputsAndOutputsToTask(IProcess process, ref ITaskJob task)
        {
            // Directory nodes are skipped and only file paths are added, with backslashes turned
            // into forward slashes; task is passed by ref but only its collections are changed.
            foreach (IContentNode n in process.Inputs)
            {
                if ((n is IFilesystemNode) && !(n is Directory))
                {
                    IFilesystemNode input = (n as IFilesystemNode);
                    task.InputFiles.Add(input.AbsolutePath.Replace(
                        '\\', '/'));
                }
            }

            foreach (IContentNode n in process.Outputs)
            {
                if ((n is IFilesystemNode) && !(n is Directory))
                {
                    IFilesystemNode output = (n as IFilesystemNode);
                    task.OutputFiles.Add(output.AbsolutePath.Replace(
                        '\\', '/'));
                }
            }
        }

        /// <summary>
        /// Parse Ragebuilder output logfile for warnings and errors.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="log"></param>
        /// <param name="logfile"></param>
        /// <param name="rollingStatsSize">Size of the rolling in megabytes.</param>
        /// <param name="hasErrors"></param>
        public static void ParseRagebuilderOutput(IBranch branch, IUniversalLog log, String logfile, bool captureStatsOutput, long rollingStatsSize, out bool hasErrors)
        {
            // The profile scope opened here is closed in the finally block whether parsing
            // succeeds, throws or finds no file.
            log.ProfileCtx(LOG_CTX, "Parsing: {0}.", logfile);
            hasErrors = false;
            try
            {
                if (System.IO.File.Exists(logfile))
                {
                    // Statistics go to a fixed file name in the tools logs directory; the rolling
                    // size and 100 are passed through as given.
                    string resourceStatsFile = Path.Combine(branch.Project.Config.ToolsLogsDirectory, ResourceStatsLogFile.RESOURCE_STATS_LOGFILE_FILENAME);
                    ResourceStatsLogFile resourceLogFile = new ResourceStatsLogFile(resourceStatsFile, rollingStatsSize, 100);
                    // Read in the ragebuilder log line by line.
                    using (StreamReader reader = new StreamReader(logfile))
                    {                        
                        String contextSource = String.Empty;
                        String contextDestination = String.Empty;
                        String contextPlatform = String.Empty;

                        String line = String.Empty;
                        bool noErrors = true;
                        // Each non-blank line gets a fresh stats list that is handed to the stats
                        // file right away.
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (String.IsNullOrWhiteSpace(line))
                                continue;
                            ICollection<ResourceBucketStat> stats = new List<ResourceBucketStat>();
                            // Once any line reports an error, noErrors stays false, but every
                            // remaining line is still parsed so all errors and warnings get
                            // logged.
                            noErrors &= !ParseRagebuilderOutputLine(log, stats, line, captureStatsOutput, ref contextSource, ref contextDestination, ref contextPlatform);
                            resourceLogFile.AddResourceBucketStats(stats);                            
                        }
                        hasErrors = !noErrors;
                    }
                }
                else
                {
                    // A missing log only warns, and hasErrors stays false.
                    log.WarningCtx(LOG_CTX, "Ragebuilder log: {0} does not exist.", logfile);
                }
            }
            catch (Exception ex)
            {
                log.ExceptionCtx(LOG_CTX, ex, "Exception parsing Ragebuilder log: {0}.", logfile);
            }
            finally
            {
                log.ProfileEnd();
            }
        }

        /// <summary>
        /// Same parsing as the file overload but over lines already in memory, without a profile
        /// scope.
        /// </summary>
        public static void ParseRagebuilderOutput(IBranch branch, IUniversalLog log, IEnumerable<String> logData, bool captureStatsOutput, long rollingStatsSize, out bool hasErrors)
        {
            hasErrors = false;
            try
            {
                string resourceStatsFile = Path.Combine(branch.Project.Config.ToolsLogsDirectory, ResourceStatsLogFile.RESOURCE_STATS_LOGFILE_FILENAME);
                ResourceStatsLogFile resourceLogFile = new ResourceStatsLogFile(resourceStatsFile, rollingStatsSize, 100);
                // Read in the ragebuilder log line by line.
                String contextSource = String.Empty;
                String contextDestination = String.Empty;
                String contextPlatform = String.Empty;

                bool noErrors = true;
                foreach (String line in logData)
                {
                    if (String.IsNullOrWhiteSpace(line))
                        continue;
                    ICollection<ResourceBucketStat> stats = new List<ResourceBucketStat>();
                    noErrors &= !ParseRagebuilderOutputLine(log, stats, line, captureStatsOutput, ref contextSource, ref contextDestination, ref contextPlatform);
                    resourceLogFile.AddResourceBucketStats(stats);
                }
                hasErrors = !noErrors;
            }
            catch (Exception ex)
            {
                // hasErrors is assigned only after the loop finishes, so an exception partway
                // through leaves it false.
                log.ExceptionCtx(LOG_CTX, ex, "Exception parsing Ragebuilder output.");
            }
        }
        #endregion

        #region Private Static Methods
        /// <summary>
        /// Parse a single ragebuilder output log line.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="line"></param>
        private static bool ParseRagebuilderOutputLine(IUniversalLog log, ICollection<ResourceBucketStat> resourceStats, String line, bool captureStatsOutput, ref String contextSource, ref String contextDestination, ref String contextPlatform)
        {
            // Context lines update the ref strings, which carry over to every later line until the
            // next context line, so errors are tied to the most recent conversion.
            Match contextMatch = REGEX_CONTEXT.Match(line);
            if (contextMatch.Success)
            {
                contextSource = contextMatch.Groups["src"].Value;
                contextDestination = contextMatch.Groups["dst"].Value;
                contextPlatform = contextMatch.Groups["platform"].Value;

                // This is not an error line so return, no errors.
                return (false);
            }

            // Check for fatal error line..if its found we will just stop and log that an error occured.
            String loweredLine = line.ToLower();
            // The prefix tests use the lowercased line and need the keyword at the very start, so
            // a line with leading spaces is neither an error nor a warning.
            if (loweredLine.StartsWith("fatal error"))
            {
                // If the prefix matches but the "Fatal Error: " pattern does not, as in "Fatal
                // error - x", the line falls through to the later checks and counts as no error.
                Match m = REGEX_FATAL_ERROR.Match(line);
                if (m.Success)
                {
                    // m.Value keeps the "Fatal Error: " prefix because the whole match is logged,
                    // not the captured group.
                    String message = ragLog.EscapeMessage(m.Value);
                    // The conversion context is reported only when both source and destination
                    // have been seen.
                    if (!String.IsNullOrEmpty(contextSource) && !String.IsNullOrEmpty(contextDestination))
                    {
                        log.ErrorCtx(LOG_CTX, "Fatal error converting asset: {0} to {1} for {2}.",
                            contextSource, contextDestination, contextPlatform);
                    }
                    log.ErrorCtx(LOG_CTX, message);
                    return true;
                }
            }

            // Lines starting "fatal error" never reach here with a match, because they either
            // returned above or do not start with "error".
            if (loweredLine.StartsWith("error"))
            {
                Match m = REGEX_ERROR.Match(line);
                if (m.Success)
                {
                    String message = ragLog.EscapeMessage(m.Value);
                    if (!String.IsNullOrEmpty(contextSource) && !String.IsNullOrEmpty(contextDestination))
                    {
                        log.ErrorCtx(LOG_CTX, "Error converting asset: {0} to {1} for {2}.",
                            contextSource, contextDestination, contextPlatform);
                    }
                    log.ErrorCtx(LOG_CTX, message);
                    return true;
                }
            }

            // Warnings are logged with the same context but return false, so they never set
            // hasErrors.
            if (loweredLine.StartsWith("warning"))
            {
                Match m = REGEX_WARN.Match(line);
                if (m.Success)
                {
                    String message = ragLog.EscapeMessage(m.Value);
                    if (!String.IsNullOrEmpty(contextSource) && !String.IsNullOrEmpty(contextDestination))
                    {
                        log.WarningCtx(LOG_CTX, "Warning converting asset: {0} to {1} for {2}.",
                            contextSource, contextDestination, contextPlatform);
                    }
                    log.WarningCtx(LOG_CTX, message);

                    // Its just a warning not an error...
                    return (false);
                }
            }

            // Stat lines are only examined when capture is on; the platform comes from the most
            // recent context line.
            if (captureStatsOutput)
            {
                Match statMatch = REGEX_STAT.Match(line);
                if (statMatch.Success)
                {
                    LORVIVIO.Platform.Platform platform = PlatformUtils.RagebuilderPlatformToPlatform(contextPlatform);
                    ParseStatsOutput(resourceStats, statMatch, contextSource, contextDestination, platform);
                    return false;
                }
            }

            // The line is not an ragebuilder error or warning.. no errors.
            return (false);
        }

        /// <summary>
        /// Tests the stat text against the physical and the virtual bucket patterns independently
        /// and adds one ResourceBucketStat for each that matches.
        /// </summary>
        private static void ParseStatsOutput(ICollection<ResourceBucketStat> resourceStats, Match match, String source, String dest, LORVIVIO.Platform.Platform platform)
        {
            if (!match.Success)
                return;

            String stat = match.Groups["stat"].Value;
            Match physicalMatch = REGEX_STAT_PHYSICAL_BUCKET.Match(stat);
            if (physicalMatch.Success)
            {
                String resourceName = physicalMatch.Groups["resource"].Value;
                // For "x:/out/crate.res" the extension is ".res" and the stored name is "crate",
                // lowercased and without its directory.
                String extension = Path.GetExtension(resourceName);
                resourceName = Path.GetFileNameWithoutExtension(resourceName).ToLower();
                FileType fileType = FileTypeUtils.ConvertExtensionToFileType(extension);

                uint index = 0;
                // TryParse leaves 0 when a value does not fit in a uint (above 4,294,967,295); the
                // digit-only groups rule out negative values.
                uint.TryParse(physicalMatch.Groups["index"].Value, out index);
                uint size = 0;
                uint.TryParse(physicalMatch.Groups["size"].Value, out size);
                uint capacity = 0;
                uint.TryParse(physicalMatch.Groups["capacity"].Value, out capacity);
                
                ResourceBucketStat resourceBucketStat = new ResourceBucketStat(platform, fileType, resourceName, source, dest, index, ResourceBucketType.Physical, size, capacity);
                resourceStats.Add(resourceBucketStat);
            }

            Match virtualMatch = REGEX_STAT_VIRTUAL_BUCKET.Match(stat);
            if (virtualMatch.Success)
            {
                // Same extraction as the physical branch, recorded as a Virtual bucket.
                String resourceName = virtualMatch.Groups["resource"].Value;
                String extension = Path.GetExtension(resourceName);
                resourceName = Path.GetFileNameWithoutExtension(resourceName).ToLower();
                FileType fileType = FileTypeUtils.ConvertExtensionToFileType(extension);

                uint index = 0;
                uint.TryParse(virtualMatch.Groups["index"].Value, out index);
                uint size = 0;
                uint.TryParse(virtualMatch.Groups["size"].Value, out size);
                uint capacity = 0;
                uint.TryParse(virtualMatch.Groups["capacity"].Value, out capacity);

                ResourceBucketStat resourceBucketStat = new ResourceBucketStat(platform, fileType, resourceName, source, dest, index, ResourceBucketType.Virtual, size, capacity);
                resourceStats.Add(resourceBucketStat);
            }

        }
        #endregion // Private Methods
    }

    /// <summary>
    /// Data structure
    /// </summary>
    public class RagePacket
    {
        #region Properties
        /// <summary>
        /// Build configuration target.
        /// </summary>
        public ITarget Target { get; private set; }

        /// <summary>
        /// Collection of complex processes.
        /// </summary>
        public ICollection<IProcess> Processes { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="target"></param>
        public RagePacket(ITarget target)
        {
            // Every packet starts with an empty list, which the packet builder fills one process
            // at a time.
            this.Target = target;
            this.Processes = new List<IProcess>();
        }

        /// <summary>
        /// Constructor; from a process collection.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="processes"></param>
        public RagePacket(ITarget target, IEnumerable<IProcess> processes)
            : this(target)
        {
            this.Processes.AddRange(processes);
        }
        #endregion // Constructor(s)

        #region Static Controller Methods
        /// <summary>
        /// Return the total data size for a collection of processes.
        /// </summary>
        /// <param name="processes"></param>
        /// <returns></returns>
        public static long GetDataSize(IEnumerable<IProcess> processes)
        {
            // Each process contributes the size of its first filesystem input only; First() throws
            // when a process has none, and Sum on long values throws OverflowException rather than
            // wrapping.
            IEnumerable<long> fileSizes =
                from p in processes
                select ((from i in p.Inputs.OfType<IFilesystemNode>() select i).First().GetSize());

            return (fileSizes.Sum());
        }

        /// <summary>
        /// Return the total data size for a process.
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        public static long GetDataSize(IProcess process)
        {
            // Single-process form of the size used by the packet builder for its running total.
            return ((from i in process.Inputs.OfType<IFilesystemNode>() select i).First().GetSize());
        }

        public static int GetInputCount(IEnumerable<IProcess> processes)
        {
            // Counts processes, not their inputs, so a packet of three processes reports three
            // files whatever inputs each has.
            return (processes.Count());
        }

        public static int GetInputCount(IProcess process)
        {
            // Returns 1 for any process, so each batched process adds exactly one to the packet's
            // file count.
            return (1);
        }

        /// <summary>
        /// Return a collection of valid filesystem inputs from collection of processes. This is
        /// required as we do not want to include Directory based content-nodes.
        /// </summary>
        /// <param name="processes"></param>
        /// <returns></returns>
        private static IEnumerable<IFilesystemNode> GetValidFilesystemInputs(IEnumerable<IProcess> processes)
        {
            // Flattens the filesystem inputs of all processes, in process order.
            return (from p in processes
                from i in GetValidFilesystemInputs(p)
                select i);
        }

        /// <summary>
        /// Return a collection of valid filesystem inputs from a process. This is
        /// required as we do not want to include Directory based content-nodes.
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private static IEnumerable<IFilesystemNode> GetValidFilesystemInputs(IProcess process)
        {
            // Returns every input that is an IFilesystemNode, with no further filtering.
            return (from i in process.Inputs.OfType<IFilesystemNode>()
                select i);
        }
        #endregion // Static Controller Methods
    }
} // LORVIVIO.Pipeline.Services.Platform namespace
