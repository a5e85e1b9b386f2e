using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using LORVIVIO.Base;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.ManagedRage;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Platform;
using File = System.IO.File;
using Directory = System.IO.Directory;

namespace LORVIVIO.Pipeline.Services.Platform
{
    /// <summary>
    /// Miscelaneous RPF functionality.
    /// </summary>
    public static class Rpf
    {
        #region Constants
        /// <summary>
        /// RPF7 Nameheap hard limit.
        /// </summary>
        /// See Also <see cref="LORVIVIO.Pipeline.Processor.Platform.PlatformDataRestructuringProcessor"/>
        public static readonly UInt32 RPF7_NAMEHEAP_LIMIT = 16384;

        /// <summary>
        /// Warning ratio of RPF7_NAMEHEAP_LIMIT.
        /// </summary>
        public static readonly float RPF_NAMEHEAP_WARNING_RATIO = 0.95f;

        /// <summary>
        /// Available disk space warning ratio; based on approx. RPF size.
        /// </summary>
        public static readonly float RPF_DISK_SIZE_WARNING_RATIO = 1.2f;

        private static readonly String LOG_CTX = "RPF";
        private static readonly String PATH_RPF_CREATE_TMP = "$(toolstemp)/rpf_create";
        #endregion // Constants

        #region Methods

        /// <summary>
        /// Returns true iff a specified filename is an RPF file.
        /// </summary>
        /// <param name="filename">Filename.</param>
        /// <param name="checkMagic">If the file should be checked for RPF magic (should be slower).</param>
        /// <returns></returns>
        public static bool
        IsRpf(String filename, bool checkMagic = false)
        {
            String extension = Path.GetExtension(filename);
            // The extension check runs first. With checkMagic false the file is never opened, and
            // a missing file still gives true.
            return (".rpf".Equals(extension, StringComparison.OrdinalIgnoreCase) &&
                (!checkMagic || IsRpfHeader(filename)));
        }

        /// <summary>
        /// Returns true iff a specified filename has an RPF header.
        /// </summary>
        /// <param name="filename">Filename.</param>
        /// <returns></returns>
        public static bool
        IsRpfHeader(String filename)
        {
            bool result = false;

            if (File.Exists(filename))
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    byte[] header = new byte[4];
                    fs.Read(header, 0, 4);
                    // Only the first three bytes are compared. The fourth byte is read but
                    // ignored, so any "RPF" header version is accepted. A file shorter than three
                    // bytes leaves zeros in the buffer and gives false.
                    if ('R' == header[0] &&
                        'P' == header[1] &&
                        'F' == header[2])
                        result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Basic algorithm to generate an RPF - most built-in science level RPFs use
        /// this as a base.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="filename"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        public static bool
        Create(IUniversalLog log, String filename, IEnumerable<String> files, ITarget target)
        {
            List<Pair<String, String>> fileList = new List<Pair<String, String>>();
            foreach (String file in files)
            {
                fileList.Add(new Pair<String, String>(file, Path.GetFileName(file)));
            }

            return Create(log, filename, fileList, target);
        }

        /// <summary>
        /// Basic algorithm to generate an RPF - most built-in science level RPFs use
        /// this as a base.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="filename"></param>
        /// <param name="files"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static bool
        Create(IUniversalLog log, String filename, IEnumerable<Pair<String, String>> files, ITarget target)
        {
            return Create(log, filename, files, target,
                String.Empty, String.Empty);
        }

        /// <summary>
        /// Basic algorithm to generate an RPF;
        /// </summary>
        /// <param name="log"></param>
        /// <param name="filename"></param>
        /// <param name="files"></param>
        /// <param name="target"></param>
        /// <param name="manifestFilename">Input manifest filename.</param>
        /// <returns></returns>
        public static bool
        Create(IUniversalLog log, String filename, IEnumerable<String> files, ITarget target,
            String itypFilename, String manifestFilename)
        {
            List<Pair<String, String>> fileList = new List<Pair<String, String>>();
            foreach (String file in files)
            {
                fileList.Add(new Pair<String, String>(file, Path.GetFileName(file)));
            }

            return Create(log, filename, fileList, target,
                itypFilename, manifestFilename);
        }
        /// <summary>
        /// This overload's fourth string is the metadata directory, whereas the string-list
        /// overload above calls it itypFilename and passes it straight through here.
        /// </summary>
        public static bool
        Create(IUniversalLog log, String filename, IEnumerable<Pair<String, String>> files, ITarget target,
            String metadataDirectory, String manifestFilename)
        {
            // It may not that easy to put these warnings here, but it's a good start
            // to highlight packages that require to be changed
            // The list of packages will slowly dwindle.
            UInt32 nameheapSize = GetNameheapSize(files);
            // These are only messages. Packing still goes ahead when the limit is exceeded, and
            // the outcome is left to the packer.
            if (nameheapSize > RPF7_NAMEHEAP_LIMIT)
            {
                log.ErrorCtx(LOG_CTX, "RPF7 nameheap limit exceeded for '{0}': {1} bytes with {2} files (limit: {3}).",
                    filename, nameheapSize, files.Count(), RPF7_NAMEHEAP_LIMIT);
            }
            else if (nameheapSize > (RPF_NAMEHEAP_WARNING_RATIO * RPF7_NAMEHEAP_LIMIT))
            {
                log.WarningCtx(LOG_CTX, "Nearing RPF7 nameheap limit for '{0}': {1} bytes with {2} files (limit: {3}).",
                    filename, nameheapSize, files.Count(), RPF7_NAMEHEAP_LIMIT);
            }

            // Sort files.
            IEnumerable<Pair<String, String>> sortedFiles;
            // Everything after this point uses the sorted list, including the size estimate and
            // packing. The name heap check above used the unsorted input.
            RpfSort.SortFileList(log, files, out sortedFiles, metadataDirectory);

            // Check Diskspace for output
            long approximatedRpfSize = GetApproximateRpfSize(sortedFiles);
            long availableDiskSpace = GetAvailableDiskSpace(filename);
            // For example, 100 MiB of inputs plus 2 MiB overhead gives 102 MiB. Times 1.2 that is
            // about 122 MiB, so the warning appears when free space is below that. A drive that
            // isn't found counts as 0 free space, which always warns.
            if ((approximatedRpfSize * RPF_DISK_SIZE_WARNING_RATIO) > availableDiskSpace)
            {
                log.WarningCtx(LOG_CTX, "Low on disk space for output RPF; {0}KiB available.", availableDiskSpace / 1024);
            }

            // Generate the RPF.
            log.MessageCtx(LOG_CTX, "Creating RPF: {0} with {1} files.", filename, files.Count());
            // Success means a zero exit code from the packer. Errors parsed from the packer's log
            // do not change the result.
            return (0 == PackRpf(log, target,
                filename, sortedFiles, manifestFilename, metadataDirectory));

        }

        /// <summary>
        /// Create XGE task for RPF Create (ragebuilder) invocation.
        /// </summary>
        /// <param name="log">Log object.</param>
        /// <param name="process">Reference to parent process object.</param>
        /// <param name="target">Platform target.</param>
        /// <param name="filename">Output RPF filename.</param>
        /// <param name="files">Input source filenames.</param>
        /// <param name="tool">XGE tool definition.</param>
        /// <returns></returns>
        public static ITask 
        GetXgeRpfPackTask(IUniversalLog log, IProcess process, ITarget target, 
            String filename, IEnumerable<Pair<String, String>> files, ITool tool)
        {
            if (!m_TargetRpfPackTaskCount.ContainsKey(target))
                m_TargetRpfPackTaskCount.Add(target, 0);

            // The counter gives each target its own sequence, so task names and log names are
            // unique within the process. The dictionary has no lock.
            String taskName = String.Format("RPF Create Packet {0} [{1}]", m_TargetRpfPackTaskCount[target]++, target.Platform);
            ITaskJob task = new TaskJob(taskName);
            try
            {
                String manifestFilename = String.Empty;
                IEnumerable<Asset> manifests = process.AdditionalDependentContent.OfType<Asset>().
                    Where(asset => (asset.AssetType == FileType.Manifest && asset.Platform == global::LORVIVIO.Platform.Platform.Independent));
                if (manifests.Count() > 0)
                {
                    Asset manifest = manifests.First();
                    manifestFilename = manifest.AbsolutePath;
                }

                String metadataDirectory = string.Empty;
                if (process.Parameters.ContainsKey(Constants.RpfProcess_MetadataDirectory))
                {
                    metadataDirectory = (String)process.Parameters[Constants.RpfProcess_MetadataDirectory];
                }

                // The task name is part of the log file name, so parallel XGE tasks don't
                // overwrite each other's packer logs.
                String rpfCreateLogDirectory = Path.Combine(XGEFactory.GetTempDirectory(target.Branch), "RagebuilderLogs");
                String logFilename = Path.Combine(rpfCreateLogDirectory, String.Format("RpfCreate_{0}_Ragebuilder.log", taskName.Replace(' ', '_')));
                String parameters = GetRpfCreateExecutableArguments(target,
                    filename, files, manifestFilename, metadataDirectory, logFilename, taskName);

                task.Caption = taskName;
                task.Parameters = parameters;
                task.InputFiles.AddRange(files.Select(p => p.First));
                task.OutputFiles.Add(filename);
                task.InheritParams = true;
                task.Tool = tool;

                // Dictionary.Add throws if the key is already there. Calling this twice on the
                // same process ends up in the catch block, and a partly filled task is still
                // returned.
                process.Parameters.Add(Constants.ProcessXGE_TaskName, taskName.Replace(' ', '_'));
                process.Parameters.Add(Constants.ProcessXGE_Task, task);
            }
            catch (Exception ex)
            {
                log.ExceptionCtx(LOG_CTX, ex,
                    "Exception creating XGE task: {0}.", taskName);
            }

            return task;
        }

        /// <summary>
        /// Extract the files within an RPF file.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="rpf"></param>
        /// <param name="outputDirectory"></param>
        /// <returns></returns>
        public static bool
        ExtractAll(IUniversalLog log, Packfile rpf, String outputDirectory, String rpfFilename, bool overwrite)
        {
            bool result = true;
            foreach (PackEntry entry in rpf.Entries)
            {
                String entryRelativeFilename = Path.Combine(entry.Path, entry.Name);
                String extractDirectory = Path.Combine(outputDirectory, rpfFilename);
                String entryOutputFilename = Path.Combine(extractDirectory, entry.Path);
                String destinationFilename = Path.Combine(entryOutputFilename,  entry.Name);
                // Entry paths come from the archive. Any that resolve outside
                // "<outputDirectory>/<rpfName>", for example through "..", are refused and make
                // the result false.
                if (!IsWithinDirectory(destinationFilename, extractDirectory))
                {
                    log.Error("Entry path is outside the output directory: {0}. Skipping.", entryRelativeFilename);
                    result = false;
                    continue;
                }
                if (!Directory.Exists(entryOutputFilename))
                {
                    Directory.CreateDirectory(entryOutputFilename);
                }
                try
                {
                    if (!overwrite && File.Exists(destinationFilename))
                    {
                        log.Error("File already exists: {0}. Skipping.", destinationFilename);
                        // A file skipped because it already exists is logged as an error, but the
                        // result still stays true.
                        continue;
                    }

                    byte[] buffer = rpf.Extract(entryRelativeFilename);
                    using (FileStream fs = File.Create(destinationFilename))
                    {
                        log.Message("Extracting: {0}.", destinationFilename);
                        fs.Write(buffer, 0, buffer.Length);
                    }
                }
                catch
                {
                    log.Error("Failed to create {0}.", destinationFilename);
                    result = false;
                }
            }
            return (result);
        }

        /// <summary>
        /// Extract RPF to a specified output directory.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="outputDir"></param>
        /// <returns></returns>
        public static bool
        ExtractAll(IUniversalLog log, String filename, String outputDir, bool overwrite)
        {
            Packfile rpf = new Packfile();
            rpf.Load(filename);
            // Each archive is extracted into its own subfolder, named after the archive without
            // its extension.
            String rpfName = Path.GetFileNameWithoutExtension(filename);
            bool success = ExtractAll(log, rpf, outputDir, rpfName, overwrite);
            // Close is skipped if extraction throws, since there is no try/finally here.
            rpf.Close();
            return (success);
        }

        /// <summary>
        /// Get the filename list within an RPF to be passed to RAGE to create a new RPF.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="filelist"></param>
        public static bool 
        GetFileList(String filename, out IEnumerable<String> filelist)
        {
            // The extension decides; the header is not checked. Both failure paths return an empty
            // list, not null.
            if (!IsRpf(filename))
            {
                filelist = new String[] {};
                return (false);
            }
            // Unlike ExtractAll, this Packfile is never closed.
            Packfile rpf = new Packfile();
            if (!rpf.Load(filename))
            {
                filelist = new String[] { };
                return (false);
            }

            filelist = rpf.Entries.Select(entry => Path.Combine(entry.Path, entry.Name)).ToList();
            return (true);
        }

        /// <summary>
        /// Retrieve the nameheap size for a list of filenames.
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public static UInt32 GetNameheapSize(IEnumerable<Pair<String, String>> files)
        {
            // Names are lowercased before counting, so names that differ only in case count once
            // as directories. File names are counted by their full path, though.
            IEnumerable<String> filenames = files.Select(f => (f.Second.ToLower()));

            UInt32 nameheapSize = 0;
            List<string> values = new List<string>();
            foreach (String filename in filenames)
            {
                if (filename.Contains(Path.DirectorySeparatorChar) || 
                    filename.Contains(Path.AltDirectorySeparatorChar))
                {
                    String[] split = filename.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
                    for (Int32 i = 0; i < split.Length; ++i)
                    {
                        // The last component of a nested path is added to values but adds no
                        // bytes. Only path components and names with no directory cost heap space.
                        if (i == (split.Length - 1))
                        {
                            // This is the filename itself.
                            values.Add(split[i]);
                        }
                        else // Path component.
                        {
                            // We only want to count a path once.
                            if (!values.Contains(split[i]))
                            {
                                values.Add(split[i]);
                                nameheapSize += (UInt32)split[i].Length + 1 /* NUL Byte */;
                            }
                        }
                    }
                }
                else // No path
                {
                    values.Add(filename);
                    nameheapSize += (UInt32)filename.Length + 1 /* NUL Byte */;
                }
            }
            return (nameheapSize);
        }

        /// <summary>
        /// Approximate the Input size for the RPF.
        /// </summary>
        /// <param name="files"></param>
        /// <returns>Size in bytes</returns>
        public static Int64 GetApproximateRpfSize(IEnumerable<Pair<String, String>> files)
        {
            // The sizes are read from the First item of each pair, which is the source path. A
            // missing source file makes FileInfo.Length throw.
            Int64 output = 2 * 1024 * 1024; // Estimate metadata and other overhead at 2MiB
            foreach (Pair<String, String> filename in files)
            {
                FileInfo fileInfo = new FileInfo(filename.First);
                output += fileInfo.Length;
            }
            return output;
        }

        /// <summary>
        /// Get Free Diskspace on the drive of the given output path
        /// </summary>
        /// <param name="output">Output Path</param>
        /// <returns>Free-Diskspace in bytes</returns>
        public static Int64 GetAvailableDiskSpace(String output)
        {
            Int64 free = 0L;

            // Collect all system drives
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            // Match drives with output, and save their avaiable free space
            foreach (DriveInfo drive in allDrives)
            {
                // The match is on the first character only. That fits drive-letter paths, but a
                // relative or UNC path matches no drive, or the wrong one. An empty output string
                // throws.
                if (drive.Name[0] == output[0])
                {
                    free = drive.AvailableFreeSpace;
                    break;
                }
            }
            return free;
        }

        /// <summary>
        /// Return RPF temporary directory to use for file storage.  This directory
        /// holds temporary text files that list input Files->RPF.
        /// </summary>
        /// <returns>Directory path</returns>
        public static String GetRpfCreateTempDir(IBranch branch)
        {
            return branch.Environment.Subst(PATH_RPF_CREATE_TMP);
        }
        #endregion // Methods

        #region Private Methods
        /// <summary>
        /// Returns true iff a path resolves to a location below a base directory.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="baseDirectory"></param>
        /// <returns></returns>
        private static bool
        IsWithinDirectory(String path, String baseDirectory)
        {
            // A trailing separator is added so that "C:\out\abc" is not counted as inside
            // "C:\out\ab". The comparison ignores case, as Windows paths do.
            String fullBase = Path.GetFullPath(baseDirectory).TrimEnd(
                Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            String fullPath = Path.GetFullPath(path);
            return (fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Return platform-specific ragebuilder bin.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private static String 
        GetRpfCreateExecutable(ITarget target)
        {
            IBranch branch = target.Branch;
            IConfig config = branch.Project.Config;

            return (Path.Combine(config.ToolsRootDirectory, "ironlib\\lib", "LORVIVIO.Pipeline.RpfCreate.exe"));
        }

        /// <summary>
        /// Return platform-specific RbParams.txt.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="rpfFilename">Output RPF Filename</param>
        /// <param name="files">Files to pack into RPF.</param>
        /// <param name="manifestFilename">Manifest filename.</param>
        /// <param name="metadataDirectory">Metadata directory.</param>
        /// <param name="logFilename">Log filename.</param>
        /// <returns></returns>
        private static String
        GetRpfCreateExecutableArguments(ITarget target,
            String rpfFilename, IEnumerable<Pair<String, String>> files,
            String manifestFilename, String metadataDirectory, 
            String logFilename, String taskname = "")
        {
            String rpfCreateInputsDir = Path.Combine(GetRpfCreateTempDir(target.Branch), target.Platform.ToString());
            if (!Directory.Exists(rpfCreateInputsDir))
            {
                Directory.CreateDirectory(rpfCreateInputsDir);
            }
            IConfig config = target.Branch.Project.Config;
            // The build root is taken out and the separators become underscores, which turns the
            // output path into a flat list name. Archives with the same base name in different
            // folders would share one list file and overwrite each other's.
            String baseRpfFilename = rpfFilename.Replace("/", "\\").
                Replace(config.Project.DefaultBranch.Build, "").Replace("\\", "_");
            String filelist = Path.Combine(rpfCreateInputsDir, 
                Path.GetFileNameWithoutExtension(baseRpfFilename) + ".txt");
            using (FileStream fs = new FileStream(filelist, FileMode.Create, FileAccess.Write))
            {
                ISet<String> inputDirectories = new HashSet<String>();
                inputDirectories.AddRange(files.Select(p => p.First));

                using (StreamWriter sw = new StreamWriter(fs, Encoding.ASCII))
                {
                    foreach (Pair<String, String> file in files)
                    {
                        // Each line is "source<TAB>name in archive". The file is written as ASCII,
                        // so non-ASCII characters in paths come out as '?'.
                        sw.WriteLine("{0}\t{1}", file.First, file.Second);
                    }
                }
            }

            StringBuilder args = new StringBuilder();
            if (!String.IsNullOrWhiteSpace(taskname))
                args.AppendFormat("-taskname {0} ", taskname.Replace(' ', '_'));
            args.AppendFormat("-branch {0} ", target.Branch.Name);
            args.AppendFormat("-platform {0} ", target.Platform);
            args.AppendFormat("-filelist {0} ", filelist);
            args.AppendFormat("-output {0} ", rpfFilename);
            if (!String.IsNullOrWhiteSpace(manifestFilename))
                args.AppendFormat("-manifest {0} ", manifestFilename);
            if (!String.IsNullOrEmpty(metadataDirectory))
                args.AppendFormat("-metadata {0} ", metadataDirectory);
            args.AppendFormat("-logfile {0} ", logFilename);
            return (args.ToString());
        }
        
        /// <summary>
        /// Pack the RPF file using RageBuilder
        /// </summary>
        /// <param name="log"></param>
        /// <param name="target"></param>
        /// <param name="rpfFilename"></param>
        /// <param name="files"></param>
        /// <param name="manifestFilename"></param>
        /// <param name="metadataDirectory"></param>
        /// <returns></returns>
        private static int 
        PackRpf(IUniversalLog log, ITarget target, 
            String rpfFilename, IEnumerable<Pair<String, String>> files, String manifestFilename, 
            String metadataDirectory)
        {
            String rpfCreateLogDirectory = Path.Combine(XGEFactory.GetTempDirectory(target.Branch), "RagebuilderLogs");
            // Every direct pack uses this one log file, so packs running at the same time would
            // overwrite it.
            String logFilename = Path.Combine(rpfCreateLogDirectory, String.Format("RpfCreate_Ragebuilder.log"));
            String args = GetRpfCreateExecutableArguments(target,
                rpfFilename, files, manifestFilename, metadataDirectory, logFilename);
            String executable = GetRpfCreateExecutable(target);

            Command cmd = new Command(executable, args);
            log.DebugCtx(LOG_CTX, "Command line: \"{0} {1}\".", executable, args);
            int result = cmd.Run(log);
            bool errors = false;
            // The parsed error flag is ignored. This call only forwards the packer's log into this
            // log.
            Ragebuilder.ParseRagebuilderOutput(target.Branch, log, logFilename, false, 0L, out errors);

            return (result);
        }

        private static IDictionary<ITarget, int> m_TargetRpfPackTaskCount = new Dictionary<ITarget, int>();
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Services.Platform namespace
