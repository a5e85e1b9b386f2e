/*
 * Prepares and supervises a Motionbuilder launch through the hooks of AutodeskLauncherCore.
 * Initialize creates a unique pipe name when RPC is enabled and adds a tray menu item for sending
 * logs. PreLaunch passes build, profile, plugin, script and pipe details to the child process as
 * environment variables. It then rewrites the per-machine configuration files in the user
 * configuration directory by applying the profile's property overrides through ConfigurationFile.
 * PostLaunch opens the RPC server on that same pipe name around base.PostLaunch and shuts it down
 * afterwards, and the log-sending handler relies on that RPC connection to collect Motionbuilder's
 * own logs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.IO;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Base.Logging;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Launcher.Autodesk;
using LORVIVIO.TechArt.Launcher.Exceptions;
using LORVIVIO.TechArt.Launcher.IPC;

#endregion // Using Directives

namespace LORVIVIO.TechArt.Launcher.Motionbuilder
{
    /// <summary>
    /// The Motionbuilder launcher core.
    /// </summary>
    public sealed class MotionbuilderLauncherCore : AutodeskLauncherCore
    {
        #region Properties

        /// <inheritdoc/>
        public override String AppFriendlyName
        {
            get { return "Motionbuilder"; }
        }

        /// <inheritdoc/>
        public override String AppName
        {
            get { return "motionbuilder"; }
        }

        /// <summary>
        /// The motionbuilder specific launcher rpc.
        /// </summary>
        private MotionbuilderLauncherRpc MobuRpc { get; set; }

        /// <summary>
        /// The pipe name that we will be rpc'ing over.
        /// </summary>
        private String RpcPipeName { get; set; }

        /// <inheritdoc/>
        protected override Boolean RdpHandlingSupported
        {
            get { return true; }
        }
        #endregion // Properties

        /// <summary>
        /// Send Logs To TechArt event handler.  This gathers the current
        /// log file(s), lets the user add optional text and emails them.
        /// Failures to fetch the application's logs are logged as warnings.
        /// </summary>
        public async void OnSendLogsToTechArt(Object parameter)
        {
            List<string> attachmentFilePaths = new List<string>();

            // Motionbuilder's logs are requested only over a live connection. If that call fails,
            // a warning is logged and the email goes ahead with just the launcher's own log.
            if (Parameters.RpcEnabled && MobuRpc != null && MobuRpc.IsConnected)
            {
                try
                {
                    attachmentFilePaths.AddRange(await MobuRpc.FlushAndGetAllLogs());
                }
                catch (Exception e)
                {
                    Log.Warning("Failed to get ULogs from Motionbuilder: " + e.Message);
                }
            }

            LogFactory.FlushApplicationLog();
            if (File.Exists(LogFactory.ApplicationLogFilename))
            {
                attachmentFilePaths.AddIfUnique(LogFactory.ApplicationLogFilename);
            }

            String subject = $"[{AppFriendlyName}Logs] {AppFriendlyName} {ActiveBuildMajor.Id} {ActiveBuildMinor.FriendlyName} - {Environment.UserName}";
            String emailBody = String.Empty;
            // Stays false when there is no UiService, so without a dialog the method returns below
            // and no mail is sent.
            bool sendReport = false;
            if (UiService != null)
            {
                // Use UiService to show the dialog box allowing the user to manually edit.
                string reportWindowTitle = "Email Logs";
                string reportWindowHeader = $"{AppFriendlyName} {ActiveBuildMajor.Id} {ActiveBuildMinor.FriendlyName}";
                string reportWindowPreamble = "Log files have been gathered ready to send to the Tools and TechArt team. Please add any additional information and then click to send the email.";
                IEmailReportInfo emailInfo = UiService.ShowEmailReportDialog(reportWindowTitle, reportWindowHeader, reportWindowPreamble, attachmentFilePaths);
                emailBody = emailInfo.EmailBody;
                sendReport = emailInfo.SendReport;
                // The dialog's list replaces the gathered one, so attachments the user removes or
                // adds in the dialog are what actually get mailed.
                attachmentFilePaths = emailInfo.AttachmentFilePaths.ToList();
            }

            // If the user didnt send the bug then just exit
            if (!sendReport)
            {
                return;
            }

            SendMail(emailBody, subject, attachmentFilePaths);

            if (!Parameters.AutomationMode)
            {
                UiService?.ShowBalloonTip("Logs Sent", $"{AppFriendlyName} logs were sent to Tech Art.\n\nThank you.");
            }
        }

        /// <inheritdoc/>
        protected override string GetCrashCallStack()
        {
            // Takes the first *.log file that Directory.GetFiles returns from the parent of the
            // user configuration path. FirstOrDefault yields null when there is none, which falls
            // through to the base implementation.
            string currentLocalLogPath = Directory.GetFiles(Directory.GetParent(ActiveProfile.ResolveUserConfigurationPath()).FullName, "*.log").FirstOrDefault();

            if (!string.IsNullOrEmpty(currentLocalLogPath))
            {
                return File.ReadAllText(currentLocalLogPath);
            }

            return base.GetCrashCallStack();
        }

        /// <inheritdoc/>
        protected override IEnumerable<string> GetCrashFilePaths()
        {
            // Dump files and log files both come from the parent of the user configuration path,
            // and all dumps are listed before the logs.
            string crashLogsDirectory = Directory.GetParent(ActiveProfile.ResolveUserConfigurationPath()).FullName;

            var result = new List<string>();
            result.AddRange(Directory.GetFiles(crashLogsDirectory, "*.dmp"));
            result.AddRange(Directory.GetFiles(crashLogsDirectory, "*.log"));

            return result;
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
            base.Initialize();
            if (Parameters.RpcEnabled)
            {
                // A new GUID makes the name unique per launch, e.g.
                // "MotionbuilderLauncherRpcPipe_" followed by the GUID. PreLaunch exports this
                // exact value and PostLaunch serves on it.
                RpcPipeName = $"{this.AppFriendlyName.Replace(" ", "")}LauncherRpcPipe_{Guid.NewGuid()}";
            }

            this.UiService?.AddTrayIconMenuItem("Send Logs to TechArt", OnSendLogsToTechArt);
        }

        /// <inheritdoc/>
        protected override String ParseNativeArgs(String nativeArgs)
        {
            LogAndDisplayProgressMessage("Parsing native args.");
            // Splits on spaces, lowercases each argument and drops duplicates. For example,
            // "Console  console Batch" becomes ["console", "batch"], and the loop below turns that
            // into "-console -batch".
            List<String> formattedArgs = nativeArgs.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(nativeArg => nativeArg.ToLower()).Distinct().ToList();

            String args = String.Empty;
            foreach (String arg in formattedArgs)
            {
                args += "-" + arg + " ";
            }
            args = args.TrimEnd(new Char[] { ' ' });

            // The check is a substring test on the joined string. Traced through, "-console
            // -batch" becomes "-verbosepython -console -batch", and empty input gives
            // "-verbosepython " with a trailing space.
            if (!args.Contains("-verbosepython"))
            {
                args = "-verbosepython " + args;
            }

            if (Parameters.TrailingArguments != null && Parameters.TrailingArguments.Any())
            {
                // Only the first trailing argument is passed on, wrapped in double quotes.
                args += " \"" + Parameters.TrailingArguments.First() + "\"";
            }

            return args;
        }

        /// <inheritdoc/>
        protected override void PostLaunch()
        {
            if (Parameters.AutoCpuAffinityEnabled)
            {
                // Builds the affinity handler around the launched Process, leaving the first
                // processor free, requiring at least two processors per instance and raising
                // priority to above normal.
                AutoAffinityHandler = new AutoCpuAffinity(Log, Process)
                {
                    KeepFirstProcessorFree = true,
                    MinimumProcessorsPerInstance = 2,
                    AdditionalPriority = AdditionalPriorityType.AboveNormal
                };
            }

            if (Parameters.RpcEnabled)
            {
                // Must use the same pipe name that PreLaunch exported as
                // RS_LAUNCHER_RPC_PIPE_NAME, or Motionbuilder cannot find the server. Initialise
                // registers the callable methods before base.PostLaunch runs.
                ITransport transport = new NamedPipeServer(Log, RpcPipeName);
                IRpcProtocol protocol = new JsonRpcProtocol(Log, transport);
                MobuRpc = new MotionbuilderLauncherRpc(protocol, this);
                MobuRpc.Initialise();
            }
            base.PostLaunch();

            if (Parameters.RpcEnabled)
            {
                // The RPC link is shut down only after base.PostLaunch has returned.
                MobuRpc.Shutdown();
            }
        }

        /// <inheritdoc/>
        protected override void PreLaunch()
        {
            base.PreLaunch();

            Process.StartInfo.EnvironmentVariables["MOTIONBUILDER_ASSEMBLY_PATH"] = ActiveProfile.ResolveAssemblyPath();
            Process.StartInfo.EnvironmentVariables["MOTIONBUILDER_MAJOR_VERSION"] = this.ActiveBuildMajor.Id;
            Process.StartInfo.EnvironmentVariables["MOTIONBUILDER_MINOR_VERSION"] = this.ActiveBuildMinor.FriendlyName;
            Process.StartInfo.EnvironmentVariables["MOTIONBUILDER_PROFILE"] = this.ActiveProfile.Id;

            String[] pluginPaths = ActiveProfile.ResolvePluginPaths().ToArray();
            if (pluginPaths.Any())
            {
                // The paths are joined with ';'. When the profile yields no plugin paths, the
                // variable is not set at all.
                Process.StartInfo.EnvironmentVariables["MOTIONBUILDER_PLUGIN_PATH"] = String.Join(";", pluginPaths);
            }

            Process.StartInfo.EnvironmentVariables["MB_CONFIG_DIR"] = ActiveProfile.ResolveUserConfigurationPath();

            LogAndDisplayProgressMessage("Verifying startup script.");
            string projectStartupScriptFile = this.ActiveProfile.ResolveProjectStartupScriptFilePath();
            if (!String.IsNullOrEmpty(projectStartupScriptFile))
            {
                if (File.Exists(projectStartupScriptFile))
                {
                    // This variable gets the script's directory with a trailing backslash, whereas
                    // the tech art variable below gets the full file path.
                    Process.StartInfo.EnvironmentVariables["MOTIONBUILDER_PYTHON_STARTUP"] = Path.GetDirectoryName(projectStartupScriptFile) + "\\";
                }
                else
                {
                    // A configured but missing script aborts the launch, while an empty path
                    // simply skips the variable.
                    throw new PreLaunchException($"Missing startup script file - {projectStartupScriptFile}");
                }
            }

            var techArtStartupScriptFile = this.ActiveProfile.ResolveTechArtStartupScriptFilePath();
            if (!String.IsNullOrEmpty(techArtStartupScriptFile))
            {
                if (File.Exists(techArtStartupScriptFile))
                {
                    Process.StartInfo.EnvironmentVariables["MOTIONBUILDER_PYTHON_TECHART_STARTUP"] = techArtStartupScriptFile;
                }
                else
                {
                    throw new PreLaunchException($"Missing techart startup script file - [{techArtStartupScriptFile}]");
                }
            }

            if (Parameters.RpcEnabled)
            {
                Process.StartInfo.EnvironmentVariables["RS_LAUNCHER_RPC_PIPE_NAME"] = RpcPipeName;
                Process.StartInfo.EnvironmentVariables["RS_MOBU_LAUNCHER_RPC_VERSION"] = MotionbuilderLauncherRpc.VERSION;
            }

            // Output is redirected unless running in automation mode or the arguments contain
            // "console". That test is a case-sensitive substring match.
            ProcessRedirectConsole = !Parameters.AutomationMode;
            if (ProcessRedirectConsole && Process.StartInfo.Arguments.Contains("console"))
            {
                ProcessRedirectConsole = false;
            }

            Log.Message(ProcessRedirectConsole ? "Redirecting output." : "Not redirecting output.");

            LogAndDisplayProgressMessage("Processing user configuration files.");
            String userConfigurationPath = ActiveProfile.ResolveUserConfigurationPath();
            // Creating the directory first keeps Directory.GetFiles from failing on a fresh
            // profile.
            Directory.CreateDirectory(userConfigurationPath);
            Dictionary<String, ConfigurationFile> userConfigFilesBySuffix = new Dictionary<String, ConfigurationFile>();
            foreach(string configFile in Directory.GetFiles(userConfigurationPath, $"{Environment.MachineName}.*.txt"))
            {
                // Derives the suffix by splitting the upper-cased file name on the machine name,
                // "TXT" and ".". For example, "PC01.application.txt" on machine PC01 gives
                // "PC01.APPLICATION.TXT", which splits to "APPLICATION".
                string suffix = Path.GetFileName(configFile).ToUpper()
                    .Split(new string[] { Environment.MachineName.ToUpper(), "TXT", "."}, StringSplitOptions.RemoveEmptyEntries)
                    .FirstOrDefault();
                // A file that fails to load is left out of the map. It is then untouched on disk
                // unless an override group names its suffix, in which case it is rebuilt from an
                // empty ConfigurationFile.
                try
                {
                    ConfigurationFile configurationFile = new ConfigurationFile();
                    configurationFile.Load(configFile);
                    userConfigFilesBySuffix[suffix] = configurationFile;
                }
                catch
                {
                    Log.Warning("Failed to parse configuration file - {0}", configFile);
                }
            }

            // Cleanup
            if (userConfigFilesBySuffix.ContainsKey("APPLICATION"))
            {
                // ResolveSection creates PYTHON if it is absent, so the saved APPLICATION file may
                // gain an empty [PYTHON] header.
                userConfigFilesBySuffix["APPLICATION"].RemoveSection("ADDITIONNALPLUGINPATH");
                userConfigFilesBySuffix["APPLICATION"].RemoveSection("SOLVITRA");
                userConfigFilesBySuffix["APPLICATION"].ResolveSection("PYTHON").RemoveProperty("PYTHONSTARTUP");
            }

            // Modify relevant configuration files with the overrides.
            try
            {
                // Group overrides by file (MACHINENAME.SUFFIX.TXT)
                foreach (var overrideGroup in this.ActiveProfile.ResolvePropertyOverrides().GroupBy(
                    processedPropertyOverride => processedPropertyOverride.FileName, StringComparer.InvariantCultureIgnoreCase))
                {
                    // Grouping is case-insensitive, and upper-casing the key lines it up with the
                    // suffix keys taken from the file names.
                    if (!userConfigFilesBySuffix.ContainsKey(overrideGroup.Key.ToUpper()))
                    {
                        // Create file
                        userConfigFilesBySuffix[overrideGroup.Key.ToUpper()] = new ConfigurationFile();
                    }

                    ConfigurationFile configFile = userConfigFilesBySuffix[overrideGroup.Key.ToUpper()];

                    // Update properties
                    foreach (var propertyOverride in overrideGroup)
                    {
                        // Overrides replace existing values or create the section and property.
                        // Lookups ignore case, while newly created entries keep the override's
                        // spelling.
                        configFile.ResolveSection(propertyOverride.SectionName).ResolveProperty(propertyOverride.Name).Value = propertyOverride.Value;
                    }
                }   

                // Re-write configuration files
                foreach (var kvp in userConfigFilesBySuffix)
                {
                    // Every loaded or newly created file is written back as MACHINENAME.SUFFIX.txt
                    // in upper case. Save rewrites it with a version line followed by sections and
                    // properties sorted by name.
                    string fileName = Path.Combine(userConfigurationPath, Environment.MachineName.ToUpper() + "." + kvp.Key.ToUpper() + ".txt");
                    kvp.Value.Save(fileName);
                }
            }
            catch (Exception ex)
            {
                // Any failure while applying overrides or saving stops the launch with a
                // PreLaunchException that keeps the original exception as its inner cause.
                throw new Exceptions.PreLaunchException("Error during processing of configuration file property overrides - likely a configuration file error.", ex);
            }
        }

        /// <summary>
        /// Shows a balloon tip message inside the notification icon.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        internal void ShowBalloonTip(string title, string message)
        {
            // This is the target of the RPC ShowBalloonTip call. It does nothing in automation
            // mode or when there is no UiService.
            if (!this.Parameters.AutomationMode && this.UiService != null)
            {
                this.UiService.ShowBalloonTip(title, message);
            }
        }
    }
}
