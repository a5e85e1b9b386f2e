/*
 * Configures the base launcher to run Python on Windows x64. GetAdditionalTokens adds fixed
 * platform tokens and depot-root tokens, which come from Perforce when it is enabled and otherwise
 * stay as fixed X: drive defaults. It also derives the current stream from where the executing
 * assembly sits under the techart root. PreLaunch sets PYTHONHOME and PYTHONPATH, then chooses
 * between a visible interactive console and a hidden, redirected one based on the native
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.TechArt.Launcher.Exceptions;
using LORVIVIO.TechArt.Utilities;

using Environment = System.Environment;

namespace LORVIVIO.TechArt.Launcher.Python
{
    public sealed class PythonLauncherCore : LauncherBase
    {
        public override string AppDeveloperFriendlyName => null;
        public override string AppDeveloperName => null;
        public override string AppFriendlyName => "Python";
        public override string AppName => "python";
        protected override bool ToolsVersionCheckEnabled { get; set; }
        protected override bool SetupFirewallRule => false;

        public override Dictionary<string, string> GetAdditionalTokens()
        {
            var additionalTokens = base.GetAdditionalTokens();

            additionalTokens.Add("ta_cpu_isa", "x64");
            additionalTokens.Add("ta_operating_system", "Windows");

            // Defaults are designed to be network agnostic.
            var depotRootApplications = @"X:\applications";
            var depotRootWildwest = @"X:\wildwest";
            var depotRootTechart = @"X:\techart";

            if (Parameters.PerforceEnabled)
            {
                try
                {
                    using (P4 p4 = LauncherBase.P4Connect(PerforceRootDir, Log))
                    {
                        // Results are read by position, so their order must match the three depot
                        // paths passed here. TrimEnd strips the trailing "..." and separator, e.g.
                        // "D:\p4\techart\..." becomes "D:\p4\techart".
                        var localPaths = p4.Run("where", "//applications/...", "//wildwest/...", "//techart/...");
                        char[] trimmedCharacters = { '.', Path.DirectorySeparatorChar };

                        depotRootApplications = localPaths[0]["path"].TrimEnd(trimmedCharacters);
                        depotRootWildwest = localPaths[1]["path"].TrimEnd(trimmedCharacters);
                        depotRootTechart = localPaths[2]["path"].TrimEnd(trimmedCharacters);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning("Failed to get local paths for depot roots from Perforce: " + ex.Message);
                }
            }

            additionalTokens.Add("ta_applications_root", depotRootApplications);
            additionalTokens.Add("ta_wildwest_root", depotRootWildwest);
            // The streams token carries the techart depot root.
            additionalTokens.Add("ta_streams_root", depotRootTechart);

            var assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (PathUtilities.IsFilePathWithinDirectory(assemblyDirectory, depotRootTechart))
            {
                char[] pathSeparators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                // The root's segment count is the index of the first segment below it. E.g. root
                // "D:\p4\techart" has 3 segments, so "D:\p4\techart\main\bin" gives segment 3,
                // "main", and a stream root of "D:\p4\techart\main".
                int depotRootSegmentCount = depotRootTechart.Split(pathSeparators).Length;
                string currentStream = assemblyDirectory.Split(pathSeparators)[depotRootSegmentCount];

                additionalTokens.Add("ta_current_stream_name", currentStream);
                additionalTokens.Add("ta_current_stream_root", Path.Combine(depotRootTechart, currentStream));
            }

            // Return our complete tokens.
            return additionalTokens;
        }

        protected override string ParseNativeArgs(string nativeArgs)
        {
            LogAndDisplayProgressMessage("Parsing native args.");
            return Tokenizer.Detokenize(nativeArgs, true);
        }

        protected override void PreLaunch()
        {
            base.PreLaunch();

            // Set up python paths. Other python environment variables can be tokenized in the per-branch configurations if needed.
            Process.StartInfo.EnvironmentVariables["PYTHONHOME"] = Build.ResolveRootDirectoryPath();
            var configurationPathRoot = Path.GetDirectoryName(ConfigurationFilePath); // This should always succeed, because a valid file has already been passed into the launcher.
            // Entries are joined with ';', the Windows path-list separator. Placing the
            // configuration directory first makes its modules take precedence over later
            // PYTHONPATH entries.
            if (Process.StartInfo.EnvironmentVariables.ContainsKey("PYTHONPATH"))
                // Prepend core tools configuration path. Will be the effective path for further Python environment manipulation while running launcher.
                Process.StartInfo.EnvironmentVariables["PYTHONPATH"] = configurationPathRoot + ";" + Process.StartInfo.EnvironmentVariables["PYTHONPATH"];
            else // Use core tools configuration path for added confidence, but usually only reached if a user messes with their environment.
                Process.StartInfo.EnvironmentVariables["PYTHONPATH"] = configurationPathRoot;

            if (ShouldRunInteractivePython())
            {
                // An interactive session waits for user input, so it is refused under automation
                // before the process starts.
                if (Parameters.AutomationMode)
                    throw new PreLaunchException("Python interactive sessions should not be started in automation mode. Check command-line: " + Environment.CommandLine);

                Log.Message("Starting Python in interactive mode.");
                // The console stays visible and unredirected so the user can type directly into
                // the interpreter.
                Parameters.KeepVisible = true;
                ProcessRedirectConsole = false;
                Parameters.WaitForWindow = false;
            }
            else
            {
                // Non-interactive runs have their output captured through redirection, with no
                // visible window.
                ProcessRedirectConsole = true;
                Process.StartInfo.CreateNoWindow = true;
                Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
        }

        public override bool ToolsConfigRequired()
        {
            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string rootPath = Path.GetPathRoot(assemblyPath);

            // Walk up the tree looking for a .tools file.
            bool treeUnderToolsControl = false;
            // Checks the assembly directory and each ancestor for a .tools marker and returns true
            // at the first hit. The loop stops before the drive root itself is checked. The null
            // check covers GetParent returning null.
            while (assemblyPath != rootPath)
            {
                if (assemblyPath == null)
                    break;

                var toolsFilePath = Path.Combine(assemblyPath, ".tools");
                if (File.Exists(toolsFilePath))
                {
                    treeUnderToolsControl = true;
                    break;
                }

                assemblyPath = Directory.GetParent(assemblyPath)?.FullName;
            }

            return treeUnderToolsControl;
        }

        private bool ShouldRunInteractivePython()
        {
            // Python.exe has never affirmatively passed the `-i` switch to launch an interactive session, but rather performs this action implicitly if no other arguments are specified.

            string command = Parameters.NativeCommandLineArguments;
            // With no arguments python.exe starts its REPL on its own, so an empty command counts
            // as interactive.
            if (String.IsNullOrEmpty(command))
                return true;

            // Matches a standalone i switch written with exactly one prefix of "-", "--" or "/",
            // at the start or after a non-word character and followed by a non-word character or
            // the end. E.g. "-i run.py" and "/i" match, while "run.py", "-ix" and "---i" do not.
            Regex regex = new Regex(@"(^|\W)(?<!-|--|\/)(-|--|\/)(?!-|--|\/)i(\W|$)", RegexOptions.Compiled);
            if (regex.IsMatch(command))
                return true;

            return false;
        }
    }
}
