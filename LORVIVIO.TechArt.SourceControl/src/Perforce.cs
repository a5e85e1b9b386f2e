using P4API;
using LORVIVIO.Configuration;
using LORVIVIO.SourceControl.Perforce;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace LORVIVIO.TechArt.SourceControl
{
    public static class Perforce
    {

        #region Private Fields

        private static P4 _p4;

        private static String AddCommand = "add";
        private static String SubmitCommand = "submit";
        private static String SyncCommand = "sync";
        private static String EditCommand = "edit";
        private static String RevertCommand = "revert";

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Runs once, on first use of any member. Every call below shares this one connection,
        /// whose working directory is the project root, so relative file arguments resolve against
        /// that root.
        /// </summary>
        static Perforce()
        {
            IConfig config = ConfigFactory.CreateConfig();
            _p4 = config.Project.SCMConnect();
            _p4.CWD = config.Project.RootDirectory;
        }

        #endregion

        #region Public Static Methods


        /// <summary>
        /// Blocks until the connection is valid and returns only then. RetryTime is in minutes, so
        /// the default waits 10 minutes between attempts.
        /// </summary>
        public static void WaitForConnection(String Password, int RetryTime = 10)
        {
            while (true)
            {
                Console.WriteLine("Waiting for P4 connection.");
                try
                {
                    // Checking first skips the login when a session is already valid.
                    if (_p4.IsValidConnection(true, true))
                        break;
                    _p4.Login(Password);
                    // Checks again after logging in, because the login call itself is not relied
                    // on to report success.
                    if (_p4.IsValidConnection(true, true))
                        break;
                    Thread.Sleep(TimeSpan.FromMinutes(RetryTime));
                }
                catch
                {
                    // Any exception is handled like a failed login: wait for the same interval,
                    // then try again.
                    Thread.Sleep(TimeSpan.FromMinutes(RetryTime));
                }
            }
        }

        public static bool IsValidConnection()
        {
            // Uses the same arguments as the checks in WaitForConnection, so both report the same
            // state.
            return _p4.IsValidConnection(true, true);
        }
        /// <summary>
        /// Syncs the specific files to the latest revision the root is mapped to.
        /// </summary>
        /// <param name="FileArgs"></param>
        public static void GetHeadRevision(params String[] FileArgs)
        {
            _p4.Run(SyncCommand, FileArgs);
        }

        /// <summary>
        /// Prints a file to an output file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="FileArg"></param>
        public static void PrintFile(String filePath, String FileArg)
        {
            List<String> args = new List<string>();
            // The -o flag and its path must come before the file argument. The file's content is
            // written to filePath.
            args.Add("-o");
            args.Add(filePath);
            args.Add(FileArg);
            _p4.Run("print", args.ToArray());
        }

        /// <summary>
        /// Syncs the specific files to the latest revision the root is mapped to.
        /// </summary>
        /// <param name="FileArgs"></param>
        public static void GetHeadRevision(bool Force, params String[] FileArgs)
        {
            if (Force)
            {
                // The -f flag resyncs even files the client already has at head. Without it,
                // locally damaged copies stay as they are.
                List<String> args = new List<string>();
                args.Add("-f");
                args.AddRange(FileArgs);
                _p4.Run(SyncCommand, args.ToArray());
            }
            else
            {
                GetHeadRevision(FileArgs);
            }
        }

        /// <summary>
        /// Returns the file state of the passed in path.
        /// </summary>
        /// <param name="FileArgs">The path to resolve against the server.</param>
        /// <returns></returns>
        public static FileState[] GetFileState(params String[] FileArgs)
        {
            return FileState.Create(_p4, FileArgs);
        }

        /// <summary>
        /// Adds files to the default changelist.
        /// </summary>
        /// <param name="FileArgs"></param>
        public static void Add(params String[] FileArgs)
        {
            _p4.Run(AddCommand, FileArgs);
        }

        /// <summary>
        /// Add files to a specfic changelist
        /// </summary>
        /// <param name="ChangelistNumber">The changelist to use.</param>
        /// <param name="FileArgs"></param>
        public static void Add(int ChangelistNumber, params String[] FileArgs)
        {
            List<String> args = new List<string>();
            args.Add("-c");
            // The changelist number is sent as text after -c. For example, 1234 becomes "-c",
            // "1234".
            args.Add(ChangelistNumber.ToString());
            args.AddRange(FileArgs);
            _p4.Run(AddCommand, args.ToArray());
        }

        /// <summary>
        /// Add files to a specific changelist using a certain filetype, ie. textuteFile, binaryFile
        /// </summary>
        /// <param name="ChangelistNumber"></param>
        /// <param name="FileType"></param>
        /// <param name="FileArgs"></param>
        public static void Add(int ChangelistNumber, FileCoreType FileType, params String[] FileArgs)
        {
            List<String> args = new List<string>();
            args.Add("-c");
            args.Add(ChangelistNumber.ToString());
            args.Add("-t");
            // The enum member name, lowercased, becomes the type name. For example, a member named
            // Binary is sent as "binary".
            args.Add(FileType.ToString().ToLower());
            args.AddRange(FileArgs);
            _p4.Run(AddCommand, args.ToArray());
        }

        /// <summary>
        /// Reverts specific files.
        /// </summary>
        /// <param name="FileArgs"></param>
        public static void Revert(params String[] FileArgs)
        {
            _p4.Run(RevertCommand, FileArgs);
        }

        /// <summary>
        /// Attempts to revert all unchanged files in a particular changelist.
        /// </summary>
        /// <param name="ChangelistNumber">The changelist to revert on.</param>
        /// <param name="FileArgs">Passed in, ignored</param>
        public static void RevertUnchanged(int ChangelistNumber, params String[] FileArgs)
        {
            List<String> args = new List<string>();
            // The -a flag reverts only files whose content is unchanged. No file arguments are
            // passed, so it applies to every file open in the changelist.
            args.Add("-a");
            args.Add("-c");
            args.Add(ChangelistNumber.ToString());
            _p4.Run(RevertCommand, args.ToArray());
        }

        /// <summary>
        /// Opens a file for edit to the default changelist.
        /// </summary>
        /// <param name="FileArgs"></param>
        public static void Edit(params String[] FileArgs)
        {
            _p4.Run(EditCommand, FileArgs);
        }

        /// <summary>
        /// Opens a file for edit to a changelist.
        /// </summary>
        /// <param name="FileArgs"></param>
        public static void Edit(int ChangelistNumber, params String[] FileArgs)
        {
            List<String> args = new List<string>();
            args.Add("-c");
            args.Add(ChangelistNumber.ToString());
            args.AddRange(FileArgs);
            _p4.Run(EditCommand, args.ToArray());
        }

        public static int CreatePendingChangelist(String Description)
        {
            // Connects before creating the changelist, so this works even if no command has run
            // yet.
            _p4.Connect();
            // Returns the number the server assigned. Pass it as ChangelistNumber to Add, Edit,
            // RevertUnchanged and Submit.
            return _p4.CreatePendingChangelist(Description).Number;
        }

        public static void Submit(int ChangelistNumber)
        {
            List<String> args = new List<string>();
            args.Add("-c");
            args.Add(ChangelistNumber.ToString());
            // Submits the whole changelist given after -c.
            _p4.Run(SubmitCommand, args.ToArray());
        }

        /// <summary>
        /// NOT IMPLEMENTED!
        /// </summary>
        public static void MoveToChangelist() { }

        #endregion
    }
}
