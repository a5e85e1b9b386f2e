/*
 * Builds an animation clip output directory from an input that is either an archive or a
 * directory, and can also pack that output into an archive. Main parses the options, checks that
 * the input exists and lists its entries. If any entry ends in ".clipxml", the input is grouped or
 * extracted and then converted by running the clipxmledit executable once over every extracted
 * .clipxml file; the .clipxml files are then deleted and, if requested, the directory is zipped
 * through RecurseFolder. Otherwise the .clip files are only grouped or extracted. Every file in
 * the output directory is made writable before Main returns 0; failures return 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Diagnostics;
using LORVIVIO.Configuration;
using LORVIVIO.Base.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Util.Animation;
using System.Linq;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Pipeline.Animation.ClipDictionary
{
    sealed class Program
    {
        #region Constants
        /// <summary>
        /// Process exit codes returned by Main.
        /// </summary>
        private static readonly int EXIT_SUCCESS = 0;
        private static readonly int EXIT_ERROR = 1;

        /// <summary>
        /// Long option names, used both to declare the options to Getopt and as keys when reading
        /// the parsed values.
        /// </summary>
        private static readonly String OPTION_CLIPXMLEDIT_EXE = "clipxmledit";
        private static readonly String OPTION_INPUTZIP = "inputzip";
        private static readonly String OPTION_OUTPUTDIR = "outputdir";
        private static readonly String OPTION_OUTPUTZIP = "outputzip";
        private static readonly String OPTION_GROUPDATA = "group";
        private static readonly String OPTION_MODDIR = "moddir";
        private static readonly String OPTION_TEMPLATEDIR = "templatedir";
        private static readonly String OPTION_SKELDIR = "skeldir";
        private static readonly String OPTION_CLIP_FIXUP = "cliprename";
        private static readonly String OPTION_DEFAULTSKEL = "defaultskeleton";
        private static readonly String OPTION_DLCPREFIX = "dlcprefix";
        private static readonly String OPTION_TASK_NAME = "taskname";
        /// <summary>
        /// Context tag passed to every log call in this class.
        /// </summary>
        private static readonly String LOG_CTX = "Clip Dictionary";
        #endregion // Constants

        #region Private Methods

        /// <summary>
        /// Starts the executable without a window or shell, since UseShellExecute must be false to
        /// redirect standard output. It logs the command line and then the captured standard
        /// output, and returns the child's exit code; standard error is not captured.
        /// </summary>
        private static int RunProcess(String strExe, String strArgs, IUniversalLog log)
        {
            ProcessStartInfo psi = new ProcessStartInfo();            
            psi.Arguments = strArgs;
            psi.FileName = strExe;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            log.MessageCtx(LOG_CTX, strExe + " " + strArgs);
            
            Process p = Process.Start(psi);            
            // Standard output is read to the end before WaitForExit, so a child that fills the
            // pipe buffer cannot block while this process waits for it to exit.
            String outputMsg = p.StandardOutput.ReadToEnd();

            p.WaitForExit();
            
            log.MessageCtx(LOG_CTX, outputMsg);
            return (p.ExitCode);
        }

        /// <summary>
        /// Collects (source path, archive path) pairs for every file under folder, depth first,
        /// appending to fileList so the same list can be passed to Zip.Create.
        /// </summary>
        private static void RecurseFolder(String folder, String parentFolder, List<Pair<String, String>> fileList)
        {
            String[] files = Directory.GetFiles(folder);

            foreach (String f in files)
            {
                // Example: with parentFolder empty, as Main passes it, file "a.clip" maps to
                // "/a.clip" and "sub/b.clip" maps to "/sub/b.clip", so every archive path starts
                // with '/'.
                String destFile = String.Format("{0}/{1}", parentFolder, Path.GetFileName(f));
                fileList.Add(new Pair<String, String>(f, destFile));
            }

            String[] folders = Directory.GetDirectories(folder);

            foreach (String f in folders)
            {
                String childFolder = parentFolder + "/" + Path.GetFileName(f);
                RecurseFolder(f, childFolder, fileList);
            }
        }

        /// <summary>
        /// An archive input is extracted whole. A directory input has its files from all
        /// subdirectories copied flat into outputDirectory by file name only, so two files with the
        /// same name in different subfolders make File.Copy throw, because it does not overwrite.
        /// An empty input directory leaves outputDirectory uncreated.
        /// </summary>
        private static void ExtractData(String inputZip, String outputDirectory)
        {
            if (!GroupFactory.IsDirectory(inputZip))
            {
                Zip.ExtractAll(inputZip, outputDirectory, true);
            }
            else
            {
                String[] files = Directory.GetFiles(inputZip, "*.*", System.IO.SearchOption.AllDirectories);
                foreach (String f in files)
                {
                    // The destination folder is created when it does not exist yet.
                    if (!Directory.Exists(outputDirectory))
                    {
                        Directory.CreateDirectory(outputDirectory);
                    }

                    File.Copy(f, Path.Combine(outputDirectory, Path.GetFileName(f)));
                }
            }        
        }

        /// <summary>
        /// Sets every file under the directory, at any depth, to FileAttributes.Normal, which
        /// clears read-only flags that extracted or copied files may carry. It throws if the
        /// directory does not exist.
        /// </summary>
        private static void MakeFilesInDirectoryWritable(String directory)
        {
            String[] files = Directory.GetFiles(directory, "*.*", System.IO.SearchOption.AllDirectories);
            foreach (String f in files)
            {
                System.IO.File.SetAttributes(f, System.IO.FileAttributes.Normal);
            }
        }
        #endregion // Private Methods

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {   
            // Logging is set up before the try so the catch block can log, and the finally block
            // shuts it down on every return path.
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.CreateUniversalLog("ClipDictionary");

            try
            {
                Getopt getOptions = new Getopt(args, 
                    new LongOption[] {
                            new LongOption(OPTION_CLIPXMLEDIT_EXE, LongOption.ArgType.Required, ""),
                            new LongOption(OPTION_INPUTZIP, LongOption.ArgType.Required, "Input ZIP file."),
                            new LongOption(OPTION_OUTPUTDIR, LongOption.ArgType.Required, "Output directory."),
                            new LongOption(OPTION_OUTPUTZIP, LongOption.ArgType.Required, "Output ZIP file."),
                            new LongOption(OPTION_TASK_NAME, LongOption.ArgType.Required, "Asset Pipeline 3 Task Name"),
                            new LongOption(OPTION_GROUPDATA, LongOption.ArgType.NoArgument, ""),
                            new LongOption(OPTION_MODDIR, LongOption.ArgType.Required, ""),
                            new LongOption(OPTION_TEMPLATEDIR, LongOption.ArgType.Required, "Template directory."),
                            new LongOption(OPTION_SKELDIR, LongOption.ArgType.Required, "Skeleton directory."),
                            new LongOption(OPTION_CLIP_FIXUP, LongOption.ArgType.Required, ""),
                            new LongOption(OPTION_DEFAULTSKEL, LongOption.ArgType.Required, "Default skeleton file."),
                            new LongOption(OPTION_DLCPREFIX, LongOption.ArgType.Required, "DLC prefix for animations/clips."),
                        }, true);

                String clipXmlEditExe = getOptions[OPTION_CLIPXMLEDIT_EXE] as String;
                String inputZip = getOptions[OPTION_INPUTZIP] as String;
                String outputDirectory = getOptions[OPTION_OUTPUTDIR] as String;
                // Absent optional values become String.Empty so later comparisons against
                // String.Empty work; the options read with a bare "as String" stay null when
                // absent.
                String outputZip = (getOptions[OPTION_OUTPUTZIP] == null ? String.Empty : getOptions[OPTION_OUTPUTZIP] as String);
                Boolean groupData = getOptions.HasOption(OPTION_GROUPDATA);
                String modsDir = getOptions[OPTION_MODDIR] as String;
                String templateDir = getOptions[OPTION_TEMPLATEDIR] as String;
                String skelDir = getOptions[OPTION_SKELDIR] as String;
                String clipFixupFile = getOptions[OPTION_CLIP_FIXUP] as String;
                String defaultSkel = (getOptions[OPTION_DEFAULTSKEL] == null ? String.Empty : getOptions[OPTION_DEFAULTSKEL] as String);
                String dlcPrefix = (getOptions[OPTION_DLCPREFIX] == null ? String.Empty : getOptions[OPTION_DLCPREFIX] as String);
                String taskName = (getOptions[OPTION_TASK_NAME] == null ? String.Empty : getOptions[OPTION_TASK_NAME] as String);
                if (string.Empty != taskName)
                {
                    System.Console.WriteLine("TASK: {0}", taskName);
                    log.MessageCtx(LOG_CTX, "TASK: {0}", taskName);
                }

                // A directory input is not checked here; only an archive path must exist as a
                // file.
                if (!GroupFactory.IsDirectory(inputZip) && !File.Exists(inputZip))
                {
                    log.ErrorCtx(LOG_CTX, "Zip file '{0}' does not exist", inputZip);
                    return (EXIT_ERROR);
                }

                IEnumerable<String> zipFiles = new List<String>();

                if (!GroupFactory.IsDirectory(inputZip))
                {
                    Zip.GetFileList(inputZip, out zipFiles);
                }
                else
                {
                    zipFiles = Directory.GetFiles(inputZip, "*.*", System.IO.SearchOption.AllDirectories).ToList();
                }

                log.MessageCtx(LOG_CTX, "Checking '{0}' for '*.clipxml' files", inputZip);
                Boolean processXml = false;
                // The input is treated as .clipxml as soon as one entry ends in ".clipxml". The
                // test is case-sensitive, so "a.CLIPXML" does not count and the input would take
                // the .clip path.
                foreach (String s in zipFiles)
                {
                    if (s.EndsWith(".clipxml"))
                    {
                        processXml = true;
                        break;
                    }
                }

                log.MessageCtx(LOG_CTX, "Processing '{0}'", inputZip);
                if (processXml)
                {
                    log.MessageCtx(LOG_CTX, "Processing '*.clipxml' files");
                    if (groupData)
                    {
                        log.MessageCtx(LOG_CTX, "Performing grouping");
                        // This call differs from the one in the .clip branch only in its final
                        // argument, true here and false there. A false result ends the run with
                        // EXIT_ERROR without deleting the output directory.
                        if (!GroupFactory.ExtractAndCreateClipGroups(log, inputZip, outputDirectory, modsDir, templateDir, skelDir, clipFixupFile, defaultSkel, dlcPrefix, true))
                        {
                            return (EXIT_ERROR);
                        }
                    }
                    else
                    {
                        ExtractData(inputZip, outputDirectory);
                    }

                    // The scan runs after extraction, so it finds the extracted copies, including
                    // any that were already in the output directory. Example: files x/a.clipxml
                    // and x/b.clipxml give "-toclip -clips=x/a.clipxml,x/b.clipxml". If none are
                    // found, the argument is "-clips=" with nothing after it.
                    String[] clipXmlFiles = Directory.GetFiles(outputDirectory, "*.clipxml", SearchOption.AllDirectories);
                    String arguments = String.Format("-toclip -clips={0}", String.Join(",", clipXmlFiles));
                    int exitCode = Program.RunProcess(clipXmlEditExe, arguments, log);
                    // On a nonzero exit code the whole output directory is removed recursively, so
                    // no partly converted output is left behind.
                    if (exitCode != 0)
                    {
                        if (Directory.Exists(outputDirectory))
                        {
                            Directory.Delete(outputDirectory, true);
                        }

                        return (EXIT_ERROR);
                    }
                    else
                    {
                        log.MessageCtx(LOG_CTX, "Deleting '*.clipxml' files");
                        // The .clipxml sources are removed once conversion succeeds, so they do
                        // not appear in the output directory or in the archive built below.
                        for (int i = 0; i < clipXmlFiles.Length; i++)
                        {
                            File.Delete(clipXmlFiles[i]);
                        }
                        // The archive is built only in the .clipxml branch; the .clip branch never
                        // zips, even when outputzip is given.
                        if (outputZip != String.Empty)
                        {
                            log.MessageCtx(LOG_CTX, "Creating output zip file '{0}'", outputZip);
                            List<Pair<String, String>> outputFiles = new List<Pair<String, String>>();
                            // Starting from an empty parent gives archive paths relative to
                            // outputDirectory, each with a leading '/'.
                            Program.RecurseFolder(outputDirectory, string.Empty, outputFiles);

                            // Local Config is fine for this; this process is within the asset pipeline.
                            IConfig config = ConfigFactory.CreateConfig();
                            IBranch branch = config.Project.DefaultBranch;
                            // If the archive cannot be created, the output directory is deleted
                            // just as it is when conversion fails, so a failed run leaves no
                            // output.
                            if (false == Zip.Create(branch, outputZip, outputFiles))
                            {
                                log.ErrorCtx(LOG_CTX, "Unable to create '{0}'", outputZip);
                                if (Directory.Exists(outputDirectory))
                                {
                                    Directory.Delete(outputDirectory, true);
                                }

                                return (EXIT_ERROR);
                            }
                        }
                    }
                }
                else
                {
                    log.MessageCtx(LOG_CTX, "Processing '*.clip' files");
                    if (groupData)
                    {
                        log.MessageCtx(LOG_CTX, "Performing grouping");
                        if (!GroupFactory.ExtractAndCreateClipGroups(log, inputZip, outputDirectory, modsDir, templateDir, skelDir, clipFixupFile, defaultSkel, dlcPrefix, false))
                        {
                            return (EXIT_ERROR);
                        }
                    }
                    else
                    {
                        ExtractData(inputZip, outputDirectory);
                    }
                }

                // Both branches reach this step on success; the .clipxml branch gets here after
                // its conversion and optional archive.
                Program.MakeFilesInDirectoryWritable(outputDirectory);
                return (EXIT_SUCCESS);
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into EXIT_ERROR. Unlike the checked failures,
                // this path does not delete the output directory.
                log.ToolExceptionCtx(LOG_CTX, ex, "Unhandled Exception during animation Clip Dictionary Process");
                return (EXIT_ERROR);
            }
            finally
            {
                // Runs after every return in the try, including the early error returns, so the
                // logging shutdown always happens.
                LORVIVIO.Base.Logging.LogFactory.ApplicationShutdown();
            }
        }
    }
}
