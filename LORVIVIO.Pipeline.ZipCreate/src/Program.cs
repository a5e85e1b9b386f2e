using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ionic.Zip;

using LORVIVIO.Base.OS;
using LORVIVIO.Base.Collections;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Pipeline.Services.AssetPack;

namespace LORVIVIO.Pipeline.ZipCreate
{
    class Program
    {
        #region Constants
        private static readonly string OPTION_OUTPUT = "output";
        private static readonly string OPTION_FILELIST = "filelist";
        private static readonly string OPTION_DUPE_BEHAVIOUR = "dupebehaviour";
        private static readonly string ZIP_PARAM_RECURSIVE = "recursive";
        #endregion // Constants

        #region Static Methods
        /// <summary>
        /// Recursively search files from a root directory
        /// </summary>
        private static void RecurseDirectory(IEnumerable<Pair<string, string>> files, string root, string directory, string wildcard, IUniversalLog log)
        {
            // A missing directory is only warned about, so a bad list entry shrinks the archive
            // without failing the build.
            if(Directory.Exists(directory))
            {
                foreach (string file in Directory.EnumerateFiles(directory, wildcard))
                {
                    // Second holds the file's path relative to the search root, so recursion
                    // keeps the folder structure inside the archive.
                    Pair<string, string> filepair = new Pair<string, string>(file, Path.Combine(GetRelativeDir(root, file), Path.GetFileName(file)));
                    (files as List<Pair<string, string>>).Add(filepair);
                }

                foreach (string dir in Directory.GetDirectories(directory))
                {
                    RecurseDirectory(files, root, dir, wildcard, log);
                }
            }
            else
            {
                log.Warning( "Directory does not exist: {0}.", directory );
            }
        }

        /// <summary>
        /// Utility method to calculate relative directory within a zip file
        /// </summary>
        private static string GetRelativeDir(string root, string absolute)
        {
            // Both paths are lowered and given the system's separators so the root text matches the
            // file path regardless of case or slash style.
            string lroot = root.ToLower().Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
            string labsolute = absolute.ToLower().Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);

            // Removes every occurrence of the lowered root from the lowered directory, not just a
            // leading one, and the result is lower-cased without a leading separator. For root
            // "C:\Src" and file "C:\Src\A\b.txt" this gives "a".
            return Path.GetDirectoryName(labsolute).Replace(lroot, String.Empty).TrimStart(Path.DirectorySeparatorChar);
        }

        #endregion // Static Methods

        /// <param name="args">
        /// -output (path to zip file to construct)
        /// -filelist (path to file containing a list of files to pak)
        /// -dupeBehaviour (determine what logic to follow when a duplicate file is encountered)
        /// </param>
        [STAThread]
        static int Main(string[] args)
        {
            // List of possible command arguments that our application can take
            LongOption[] lopts = new LongOption[] {
                new LongOption(OPTION_OUTPUT, LongOption.ArgType.Required,
                    "Specify output ZIP file."),
                new LongOption(OPTION_FILELIST, LongOption.ArgType.Required,
                    "Specify input file listing source and destination files."), 
                new LongOption(OPTION_DUPE_BEHAVIOUR, LongOption.ArgType.Required,
                    "Specify what to do if duplicate is encountered")
            };

            // Initialize assets + logging (for assert dialogs).
            LogFactory.Initialize();
            LogFactory.CreateApplicationConsoleLogTarget();
            IUniversalLog log = LogFactory.CreateUniversalLog("ZipCreate");

            // Parse the command line arguments to retrieve our core settings
            CommandOptions options = new CommandOptions(args, lopts);
            if (options.ContainsOption("help"))
            {
                log.Message(options.GetUsage());
                // Asking for help exits with the failure code, so a build step that only prints
                // usage still stops.
                return (Constants.Exit_Failure);
            }

            // Check that the user has specified required options.
            if (!options.ContainsOption(OPTION_FILELIST))
            {
                log.Error("'{0}' is a required option.", OPTION_FILELIST);
                log.Message(options.GetUsage());
                return (Constants.Exit_Failure);
            }
            if (!options.ContainsOption(OPTION_OUTPUT))
            {
                log.Error("'{0}' is a required option.", OPTION_OUTPUT);
                log.Message(options.GetUsage());
                return (Constants.Exit_Failure);
            }
            if (!options.ContainsOption(OPTION_DUPE_BEHAVIOUR))
            {
                log.Error("'{0}' is a required option.", OPTION_DUPE_BEHAVIOUR);
                log.Message(options.GetUsage());
                return (Constants.Exit_Failure);
            }
            
            int exitCode = Constants.Exit_Success;
            // These casts assume the parsed option values are strings.
            String listfile = (String)options[OPTION_FILELIST];
            String output = (String)options[OPTION_OUTPUT];

            // Determine the duplicate behaviour
            DuplicateBehaviour behaviour = AssetPackScheduleFile.ResolveDupeBehaviourString((String)options[OPTION_DUPE_BEHAVIOUR]);

            try
            {
                IEnumerable<Pair<string, string>> files = new List<Pair<string, string>>();
                using (FileStream fs = new FileStream(listfile, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        UInt32 line = 0;
                        String content = String.Empty;
                        while ((content = sr.ReadLine()) != null)
                        {
                            // Commas and semicolons are interchangeable separators. One field is a
                            // source file; two are source plus archive path or folder plus
                            // wildcard; three are folder, wildcard and a target directory or the
                            // word "recursive".
                            String[] split = content.Split(new char[] { ',', ';' });
                            // An empty line splits into one empty field and is added as a file
                            // pair with an empty source path.
                            if (split.Length > 0 && split.Length <= 2)
                            {
                                // Wildcard 
                                if (split.Length > 1 && split[1].Contains("*"))
                                {
                                    if (Directory.Exists(split[0]))
                                    {
                                        foreach (String file in Directory.EnumerateFiles(split[0], split[1]))
                                        {
                                            // Files matched by a two-field wildcard take just
                                            // their file name as Second.
                                            Pair<string, string> filepair = new Pair<string, string>(file, Path.GetFileName(file));
                                            (files as List<Pair<string, string>>).Add(filepair);
                                        }
                                    }
                                    else
                                    {
                                        log.Warning("Directory does not exist: {0}.", split[0]);
                                    }
                                }
                                else
                                {
                                    Pair<string, string> pair = new Pair<string, string>();
                                    pair.First = split[0];
                                    if (split.Length > 1)
                                        pair.Second = split[1];
                                    else
                                        pair.Second = Path.GetFileName(split[0]);
                                    (files as List<Pair<string, string>>).Add(pair);
                                }
                            }
                            else if (split.Length > 0 && split.Length == 3)//Directory version
                            {
                                
                                // Second field without a wildcard: the pair below takes that field
                                // as Second and the third field is not used, because split.Length
                                // is always 3 here.
                                if (split[1].Contains("*")) //Wildcard and directory
                                {
                                    
                                    if (Directory.Exists(split[0]))
                                    {
                                        // The literal "recursive" in the third field selects a
                                        // recursive search; any other value is used as the archive
                                        // directory for every match.
                                        if (split[2] == ZIP_PARAM_RECURSIVE)
                                        {
                                            // The folder is passed as both root and start
                                            // directory so relative paths are measured from it.
                                            RecurseDirectory(files, split[0], split[0], split[1], log);
                                        }
                                        else
                                        {
                                            foreach (String file in Directory.EnumerateFiles(split[0], split[1]))
                                            {
                                                Pair<string, string> filepair = new Pair<string, string>(file, Path.Combine(split[2], Path.GetFileName(file)));
                                                (files as List<Pair<string, string>>).Add(filepair);
                                            }
                                        }
                                        
                                    }
                                    else
                                    {
                                        log.Warning("Directory does not exist: {0}.", split[0]);
                                    }

                                }
                                else
                                {
                                    Pair<string, string> pair = new Pair<string, string>();
                                    pair.First = split[0];
                                    if (split.Length > 1)
                                        pair.Second = split[1];
                                    else
                                        pair.Second = Path.Combine(split[2], Path.GetFileName(split[0]));
                                    (files as List<Pair<string, string>>).Add(pair);
                                }
                            }
                            else
                            {
                                // A line with four or more fields is logged and skipped; reading
                                // goes on and the exit code stays success.
                                log.Error("Invalid filelist line [{0}]: \"{1}\".", line, content);
                            }
                            // Line counts from zero and counts skipped lines too, so the logged
                            // index is zero-based.
                            ++line;
                        }
                    }
                }

                // If we are following the last file wins approach then reverse the order all the files are
                // passed to zip in so that way zip reading the file list from the beyond does what we want it to
                if (behaviour == DuplicateBehaviour.LastFileWins)
                {
                    (files as List<Pair<string, string>>).Reverse();
                }

                // Do duplicate testing
                List<Pair<string, string>> filtered = new List<Pair<string, string>>();
                foreach (Pair<string, string> filepair in files)
                {
                    // An entry is a duplicate only when both the archive directory (Second) and
                    // the source file name match; the same name under different directories is
                    // kept. The scan is linear per entry, so the check is quadratic in the list
                    // size. Earlier entries win, which is why the list is reversed beforehand for
                    // last-file-wins.
                    if (filtered.Where(f => f.Second == filepair.Second && Path.GetFileName(f.First) == Path.GetFileName(filepair.First)).Count() == 0)
                    {
                        filtered.Add(filepair);
                    }
                    else
                    {
                        // if there is already a entry with out path then we have a duplicate entry
                        // and the behaviour now decided by the users selection
                        if (behaviour == DuplicateBehaviour.AbortConstruction)
                        {
                            log.Error("Duplicate file detected: {0}.  Attempting to construct {1}", filepair.Second, output);
                            exitCode = Constants.Exit_Failure;
                            // Aborting returns before the output check, so no archive is written
                            // when a duplicate is found.
                            return exitCode;
                        }
                        else
                        {
                            // The duplicate is skipped but we still need to warn of it.
                            log.Warning("Duplicate file detected: {0}.  Using duplicate behaviour {1}.", filepair.Second, behaviour.ToString());
                        }
                    }
                }

                // Reverse list after removing duplicate files
                if (behaviour == DuplicateBehaviour.LastFileWins)
                {
                    // Restores the original list order after the reversed pass, so the surviving
                    // entries reach the zip in file-list order.
                    filtered.Reverse();
                }

                // An existing output file is never overwritten; this is reported as failure.
                if (File.Exists(output))
                {
                    log.Error("{0} already exists.", output);
                    exitCode = Constants.Exit_Failure;
                }
                else if (!LORVIVIO.Pipeline.Services.Zip.Create(options.Branch, output, filtered))
                {
                    log.Error("Error constructing zip file: {0}.", output);
                    exitCode = Constants.Exit_Failure;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception while reading the list or building the zip is logged and turned
                // into a failure exit code instead of escaping Main.
                log.Exception(ex, "Error constructing zip file: {0}.", output);
                exitCode = Constants.Exit_Failure;
            }
            return exitCode;
        }
    }

} // LORVIVIO.Pipeline.ZipCreate namespace
