using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using LORVIVIO.Base.OS;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace BootStrapper
{
    public static class BootstrapperApp
    {
        #region Constants

        private const String OPT_TOOLSCONFIG = "toolsconfig";

        #endregion

        #region Static Controller Methods

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static int Main(String[] args)
        {
            int exitCode = 0;

            try
            {
                // Parse the options and make sure we got the things we need.
                LORVIVIO.Base.OS.LongOption[] opts = new LORVIVIO.Base.OS.LongOption[] { 
                    new LongOption(OPT_TOOLSCONFIG, 
                                   LongOption.ArgType.None,
                                   "Import core tools configuration variables.")
                };
                Getopt getOpt = new Getopt(args, opts);
                if (getOpt.TrailingOptions.Length < 1)
                    throw new ArgumentException("Not enough arguments provided.");

                String appLocation = getOpt.TrailingOptions[0];
                if (!File.Exists(appLocation))
                    throw new FileNotFoundException("Specified application does not exist: " + appLocation);

                // Setup the paths we'll need for the rest of setup.
                String workingDir = Path.GetDirectoryName(Path.GetFullPath(appLocation));
                String appname = Path.GetFileNameWithoutExtension(appLocation);
                String appDataDir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Copies are grouped per tool name, so tools with the same file name share this
                // parent folder.
                String bootstrapperDir = Path.Combine(appDataDir, "Contoso Studio", "Boot Strapper", appname);

                // The child gets the arguments that follow the app path; our own options stay here.
                String[] processedArgs = args.Skip(Array.IndexOf(args, appLocation) + 1).ToArray();

                do
                {
                    // Copy all of our parent directories files into the new directory.
                    Guid id = Guid.NewGuid();
                    String tempAppDir = Path.Combine(bootstrapperDir, id.ToString());
                    // The child runs from this copy, so the files in workingDir stay unlocked and
                    // can be replaced while it runs.
                    DirectoryCopy(workingDir, tempAppDir);
                    // Copied files keep their read-only flag, which would make the recursive
                    // delete below fail.
                    ClearReadOnlyFlags(tempAppDir);
                    Directory.SetCurrentDirectory(workingDir);

                    // Load any tools config variables
                    if (getOpt.HasOption(OPT_TOOLSCONFIG))
                        ImportToolsConfig();
                    
                    // Spawn the process.
                    Process process = new Process();
                    process.StartInfo.FileName = Path.Combine(tempAppDir, Path.GetFileName(appLocation));
                    process.StartInfo.Arguments = String.Join(" ", processedArgs.Select(QuoteArgument));
                    // The working directory stays the original folder, so relative paths resolve
                    // there rather than in the copy.
                    process.StartInfo.WorkingDirectory = workingDir;
                    process.Start();

                    // Wait for the process to finish
                    process.WaitForExit();

                    exitCode = process.ExitCode;

                    // Remove the temporary directory if we can.
                    try
                    {
                        // Failure is ignored because the child or a process it spawned may still
                        // hold files. Such a copy is left behind under bootstrapperDir.
                        Directory.Delete(tempAppDir, true);
                    }
                    catch
                    {

                    }
                }
                while (exitCode == ExitCode.Restart); // 0x40000000 (1073741824)
            }
            catch (Exception ex)
            {
                // Errors from setup, the copy or the launch all end with exit code 1 and a dialog.
                // Nothing is written to the console.
                exitCode = ExitCode.Failure;
                ExceptionFormatter formatter = new ExceptionFormatter(ex);
                String heading = formatter.FormatHeading();
                String message = String.Format("{0}\n\n{1}", ex.Message, String.Join(Environment.NewLine, formatter.Format()));
                System.Windows.Forms.MessageBox.Show(message, heading);
            }

            return (exitCode);
        }
        #endregion Static Controller Methods

        #region Private Methods

        /// <summary>
        ///	Copy all files and sub-directories of a directory
        /// </summary>
        /// <param name="sourceDirName">
        ///		The source directory.
        /// </param>
        /// <param name="destDirName">
        ///		The destination directory.
        /// </param>
        private static void DirectoryCopy(String sourceDirName, String destDirName)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                String temppath = Path.Combine(destDirName, file.Name);
                // overwrite is false. This holds because the destination is always a brand-new
                // GUID folder.
                file.CopyTo(temppath, false);
            }

            // Copy the sub directories
            DirectoryInfo[] dirs = dir.GetDirectories();
            foreach (DirectoryInfo subdir in dirs)
            {
                String temppath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, temppath);
            }
        }

        /// <summary>
        /// Recursive read only flag clear
        /// </summary>
        private static void ClearReadOnlyFlags(System.String directory)
        {
            DirectoryInfo dir = new DirectoryInfo(directory);
            // The directory's own flag is cleared only at the top level. Subfolders keep theirs,
            // and only files below are cleared.
            dir.Attributes &= ~FileAttributes.ReadOnly;
            foreach (FileInfo file in dir.GetFiles("*", SearchOption.AllDirectories))
            {
                file.Attributes &= ~FileAttributes.ReadOnly;
            }
        }

        /// <summary>
        /// Imports Tools Config variables into the local process environment. 
        /// </summary>
        private static void ImportToolsConfig()
        {
            LORVIVIO.Configuration.ToolsConfig config = new ToolsConfig();
            System.Environment.SetEnvironmentVariable("RS_TOOLSROOT", config.ToolsRootDirectory, EnvironmentVariableTarget.Process);
        }

        /// <summary>
        /// Quotes a single argument so that it reaches the spawned process unchanged.
        /// </summary>
        private static String QuoteArgument(String arg)
        {
            // Empty arguments and ones with spaces, tabs or quotes must be quoted. An empty
            // argument would otherwise vanish from the command line.
            if (arg.Length > 0 && arg.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
                return arg;

            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in arg)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes are literal unless they precede a quote. Before a quote they are
                // doubled and one more escapes the quote, so a\"b becomes "a\\\"b".
                sb.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(ch);
            }
            // Trailing backslashes are doubled so the closing quote is not escaped, e.g. C:\dir\
            // becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2).Append('"');
            return sb.ToString();
        }

        #endregion Private Methods

    } // BootstrapperApp
} // BootStrapper
