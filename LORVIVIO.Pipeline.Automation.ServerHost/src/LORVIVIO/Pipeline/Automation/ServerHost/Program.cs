/*
 * Runs the automation server process: it parses command-line options, turns a list of role names
 * into a capability flag set, titles the console and creates the log, starts the web service on a
 * background thread, then opens two WCF hosts and starts the automation service. The static fields
 * hold the service, both hosts and the log, and the entry point, the shutdown routine, the
 * exit-code calculation and the Ctrl-C handler all share them. The log field stays null until
 * InitialiseConsole runs, so code that can run earlier checks it first. Shutdown runs from the
 * finally block in Main and also from the Ctrl-C handler. The process exit code is built from the
 * shutdown flags that the automation service reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Reflection;
using System.Windows;

using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using LORVIVIO.Base.OS;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.ServerHost.WCFExtensions;
using LORVIVIO.Pipeline.Automation.ServerHost.Services;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Organisation;

namespace LORVIVIO.Pipeline.Automation.ServerHost
{
    /// <summary>
    /// Program class for <see cref="ServiceHost"/> business logic.
    /// </summary>
    class Program
    {

        #region Command Options
        /// <summary>
        /// Role option label.
        /// </summary>
        private static readonly string OPT_ROLE =
            "role";

        /// <summary>
        /// Web-server root directory option label.
        /// </summary>
        private static readonly string OPT_WEB_ROOT =
            "webroot";

        /// <summary>
        /// Optionally disable tools config syncing.
        /// </summary>
        private static readonly string OPT_DISABLE_CONFIG_SYNC =
            "disable_config_sync";
        #endregion // Command Options

        #region Roles Option
        /// <summary>
        /// Default role when no role is specified.
        /// </summary>
        private static readonly string OPT_ROLE_DEFAULT =
            "none";

        /// <summary>
        /// Map Exporter role label.
        /// </summary>
        private static readonly string OPT_ROLE_MAPEXPORT =
            "mapexport";

        /// <summary>
        /// Cutscene Exporter role label.
        /// </summary>
        private static readonly string OPT_ROLE_CUTSCENEEXPORT =
            "cutsceneexport";

        /// <summary>
        /// Asset Builder role label.
        /// </summary>
        private static readonly string OPT_ROLE_ASSETBUILDER =
            "assetbuilder";

        /// <summary>
        /// Map Network Role
        /// </summary>
        private static readonly string OPT_ROLE_MAPEXPORT_NETWORK = 
            "mapexport_network";

        /// <summary>
        /// Cutscene Network Role
        /// </summary>
        private static readonly string OPT_ROLE_CUTSCENEEXPORT_NETWORK =
            "cutsceneexport_network";

        /// <summary>
        /// Cutscene Package Role
        /// </summary>
        private static readonly string OPT_ROLE_CUTSCENEPACKAGE =
            "cutscenepackage";

        /// <summary>
        /// Mapsection GTXD Task Role
        /// </summary>
        private static readonly string OPT_ROLE_MAPGTXDTASK = 
            "mapgtxdexport";

        /// <summary>
        /// Code Builder role label.
        /// </summary>
        private static readonly string OPT_ROLE_CODEBUILDER =
            "codebuilder";

        /// <summary>
        /// Test role label.
        /// </summary>
        private static readonly string OPT_ROLE_TEST =
            "test";

        /// <summary>
        /// Integrator role label.
        /// </summary>
        private static readonly string OPT_ROLE_INTEGRATOR =
            "integrator";

        /// <summary>
        /// Second Code Builder role label.
        /// </summary>
        private static readonly string OPT_ROLE_CODEBUILDER2 =
            "codebuilder2";

        /// <summary>
        /// Smoke tester role label.
        /// </summary>
        private static readonly string OPT_ROLE_SMOKETESTER =
            "smoketester";

        /// <summary>
        /// Script Builder role label.
        /// </summary>
        private static readonly string OPT_ROLE_SCRIPTBUILDER =
            "scriptbuilder";
        
        /// <summary>
        /// Cutscene Scripter role label.
        /// </summary>
        private static readonly string OPT_ROLE_CUTSCENESCRIPTER =
            "cutscenescripter";

        /// <summary>
        /// Command Runner role label.
        /// </summary>
        private static readonly string OPT_ROLE_COMMANDRUNNER =
            "commandrunner";

        /// <summary>
        /// Texture Processor Role Label
        /// </summary>
        private static readonly string OPT_ROLE_TEXTUREPROCESSOR =
            "textureprocessor";

        /// <summary>
        /// Face Animation Processor Role Label
        /// </summary>
        private static readonly string OPT_ROLE_FACEANIMATIONPROCESSOR =
            "faceanimationprocessor";

        /// <summary>
        /// Navmesh Generator Role Label
        /// </summary>
        private static readonly string OPT_ROLE_NAVMESHGENERATOR =
            "navmeshgenerator";

        /// <summary>
        /// Ptfx Package Role Label
        /// </summary>
        private static readonly string OPT_ROLE_PTFXPACKAGE =
            "ptfxpackage";

        /// <summary>
        /// Database manager role label
        /// </summary>
        private static readonly string OPT_ROLE_DATABASEMANAGER =
            "databasemanager";

        /// <summary>
        /// Cutscene RPF builder role label
        /// </summary>
        private static readonly string OPT_ROLE_CUTSCENERPFBUILDER =
            "cutscenerpfbuilder";

        /// <summary>
        /// Cutscene Frame Capture role label
        /// </summary>
        private static readonly string OPT_ROLE_FRAMECAPTURE =
            "framecapture";
        #endregion // Roles Option

        #region Member Data
        /// <summary>
        /// Created in Main before the hosts; ComputeExitCode and Shutdown both read it. While it
        /// is null, ComputeExitCode returns a failure code.
        /// </summary>
        private static Services.AutomationService m_AutomationService;

        /// <summary>
        /// Host built around the existing automation service instance; Main opens it and Shutdown
        /// closes it last.
        /// </summary>
        private static ServiceHost m_HostAutomation;

        /// <summary>
        /// Host built from the FileTransferService type rather than an instance, so WCF creates the
        /// service objects itself; Shutdown closes it before the automation host.
        /// </summary>
        private static ServiceHost m_HostFileTransfer;

        /// <summary>
        /// Private universal log.
        /// </summary>
        private static LORVIVIO.Base.Logging.Universal.IUniversalLog log;
        #endregion
        
        /// <summary>
        /// Application entry point.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Any exception in start-up reaches the outer catch, including the port clash rethrown
            // below. The finally block then calls Shutdown whether start-up succeeded or failed.
            try
            {
                // Only the log factory is set up here; the universal log itself is created later
                // in InitialiseConsole, so an exception before that point finds log still null.
                LogFactory.Initialize();
                // The role and webroot options need a value; the argument to disable_config_sync
                // may be left out.
                LongOption[] longOptions = new LongOption[] 
                {
                    new LongOption(OPT_ROLE, LongOption.ArgType.Required, "Automation role."),
                    new LongOption(OPT_WEB_ROOT, LongOption.ArgType.Required, "Automation Monitor web-service root directory."),
                    new LongOption(OPT_DISABLE_CONFIG_SYNC, LongOption.ArgType.Optional, "Optionally disable tools config syncing."),
                };
                CommandOptions options = new CommandOptions(args, longOptions);
                options.NoPopups = true;

                // When webroot is absent, webRoot stays null and the tools-root default below is
                // used instead.
                string webRoot = (options.ContainsOption(OPT_WEB_ROOT) ? (string)options[OPT_WEB_ROOT] : null);
                // The default "none" matches no role label, so with no role option the
                // capabilities end up as CapabilityType.None.
                string roles = (options.ContainsOption(OPT_ROLE) ? (string)options[OPT_ROLE] : OPT_ROLE_DEFAULT);
                // Commas, semicolons and periods all separate roles, e.g. "mapexport;codebuilder"
                // yields two entries. Names are not trimmed, so " codebuilder" with a leading
                // space matches nothing.
                string[] roleOptions = roles.Split(new char[] { ',', ';', '.' });
                // Example: "assetbuilder,test" gives MapBuilder | ProcessBuilder | TestCapability,
                // because the assetbuilder role sets two flags.
                CapabilityType capabilities = DeriveCapabilitiesFromRoles(roleOptions);
                // The flag is true only when the option is present, so syncing is enabled unless
                // disable_config_sync is passed.
                bool disableConfigSync = options.ContainsOption(OPT_DISABLE_CONFIG_SYNC) ? true : false;

                // This must come before the first log call, since InitialiseConsole is what
                // assigns the log field; calling log.Message earlier would throw a
                // NullReferenceException.
                InitialiseConsole(capabilities);

                log.Message("Web Server Startup");
                IConfig config = options.Config;
                if (webRoot != null)
                {
                    WebService.WebRootDir = webRoot;
                }
                else
                {
                    // Example default: a tools root of C:\tools gives C:\tools\web\release.
                    WebService.WebRootDir = Path.Combine(config.ToolsRoot, "web", "release");
                }
                WebService.SetConfigDir(config.ToolsConfig);

                // The thread is a background thread, so it does not keep the process alive once
                // Main returns.
                Thread webServiceThread = new Thread(new ThreadStart(WebService.Start)) { IsBackground = true };
                webServiceThread.Start();

                log.Message("WCF Host Initialisation.");
                // The service is assigned before the hosts are built, so a later failure can still
                // send the exception alert and ComputeExitCode can still read its shutdown flags.
                m_AutomationService = new AutomationService(options, config, capabilities, disableConfigSync);
                // One log line is written for each base address the host exposes.
                m_HostAutomation = new CorsEnabledServiceHost(m_AutomationService);
                foreach (Uri baseAddress in m_HostAutomation.BaseAddresses)
                    log.Message("Automation Service hosted at {0}", baseAddress.AbsoluteUri);
                m_HostFileTransfer = new CorsEnabledServiceHost(typeof(FileTransferService));
                foreach (Uri baseAddress in m_HostFileTransfer.BaseAddresses)
                    log.Message("File Transfer Service hosted at {0}", baseAddress.AbsoluteUri);
        
                log.Message("WCF Host Startup.");
                try
                {
                    // Both hosts are opened before the service starts. A port that is already
                    // bound throws AddressAlreadyInUseException, which is handled just below.
                    m_HostAutomation.Open();
                    m_HostFileTransfer.Open();

                    m_AutomationService.Start();
                }
                catch (AddressAlreadyInUseException ex)
                {
                    // The prompt waits for Enter so the message can be read at the console. The
                    // exception is then rethrown to the outer catch, which logs it again and sends
                    // the alert.
                    log.ToolException(ex,
                        "Port already in use : please close any other instances of the server process. If this persists a machine reboot will be required.");
                    log.Warning("Press Enter to terminate the server");
                    Console.ReadLine();
                    throw ex;
                }            
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.Exception(ex, "Hosting exception");
                // The alert is only sent once the automation service has been constructed.
                if (m_AutomationService != null)
                    m_AutomationService.ExceptionAlert(log, ex, String.Format("Top Level Hosting Exception: {0}", Environment.MachineName));
            }
            finally
            {
                // If start-up failed before the service or hosts existed, the null dereferences
                // inside Shutdown are caught by its own handler. That handler logs only when the
                // log has been created.
                Shutdown(ShutdownType.ConsoleKill);
            }
            
            // The exit code is read after Shutdown has stopped the automation service.
            int exitCode = ComputeExitCode();
            if (log != null)
                log.Message("Shutting down with exit code {0}", exitCode);
            // The one-second pause comes after the final log message and before the process exits.
            Thread.Sleep(1000);

            return (exitCode);
        }

        /// <summary>
        /// Each role is compared case-sensitively against the role labels, and the matching
        /// capability flags are ORed together. A name with no matching branch, such as "none", an
        /// empty entry from ",,", or any other unrecognised text, adds nothing. Repeating a role
        /// has no further effect, because ORing a flag in again leaves the result unchanged.
        /// </summary>
        private static CapabilityType DeriveCapabilitiesFromRoles(String[] roles)
        {
            CapabilityType capabilities = CapabilityType.None;
            foreach (String role in roles)
            {
                if (String.Compare(role, OPT_ROLE_MAPEXPORT) == 0)
                    capabilities |= CapabilityType.MapExport;
                else if (String.Compare(role, OPT_ROLE_MAPEXPORT_NETWORK) == 0)
                    capabilities |= CapabilityType.MapExportNetwork;
                else if (String.Compare(role, OPT_ROLE_ASSETBUILDER) == 0)
                    capabilities |= CapabilityType.MapBuilder | CapabilityType.ProcessBuilder;
                else if (String.Compare(role, OPT_ROLE_CUTSCENEEXPORT) == 0)
                    capabilities |= CapabilityType.CutsceneExport;
                else if (String.Compare(role, OPT_ROLE_CUTSCENEEXPORT_NETWORK) == 0)
                    capabilities |= CapabilityType.CutsceneExportNetwork;
                else if (String.Compare(role, OPT_ROLE_TEST) == 0)
                    capabilities |= CapabilityType.TestCapability;
                else if (String.Compare(role, OPT_ROLE_CUTSCENEPACKAGE) == 0)
                    capabilities |= CapabilityType.CutscenePackage;
                else if (String.Compare(role, OPT_ROLE_MAPGTXDTASK) == 0)
                    capabilities |= CapabilityType.MapGTXDTask;
                else if (String.Compare(role, OPT_ROLE_CODEBUILDER) == 0)
                    capabilities |= CapabilityType.CodeBuilder;
                else if (String.Compare(role, OPT_ROLE_INTEGRATOR) == 0)
                    capabilities |= CapabilityType.Integrator;
                else if (String.Compare(role, OPT_ROLE_CODEBUILDER2) == 0)
                    capabilities |= CapabilityType.CodeBuilder2;
                else if (String.Compare(role, OPT_ROLE_SCRIPTBUILDER) == 0)
                    capabilities |= CapabilityType.ScriptBuilder;
                else if (String.Compare(role, OPT_ROLE_SMOKETESTER) == 0)
                    capabilities |= CapabilityType.SmokeTester;
                else if (String.Compare(role, OPT_ROLE_COMMANDRUNNER) == 0)
                    capabilities |= CapabilityType.CommandRunner;
                else if (String.Compare(role, OPT_ROLE_DATABASEMANAGER) == 0)
                    capabilities |= CapabilityType.DatabaseManager;
                else if (String.Compare(role, OPT_ROLE_CUTSCENERPFBUILDER) == 0)
                    capabilities |= CapabilityType.CutsceneRpfBuilder;
                else if (String.Compare(role, OPT_ROLE_FRAMECAPTURE) == 0)
                    capabilities |= CapabilityType.FrameCapture;
                else if (String.Compare(role, OPT_ROLE_CUTSCENESCRIPTER) == 0)
                    capabilities |= CapabilityType.CutsceneScripter;
            }
            return (capabilities);
        }

        /// <summary>
        /// Computes the overall exit code for this automation host process
        /// </summary>
        private static int ComputeExitCode()
        {
            // Success is the starting value, and one bit is ORed in for each shutdown flag that is
            // present. Example: Resume together with ConfigUpdated gives Exit_Success |
            // Exit_Resume | Exit_SyncConfig.
            int exitCode = Constants.Exit_Success;
            // Hosting failed before the automation service was constructed.
            if (null == m_AutomationService)
            {
                // On this path no shutdown message is logged and no shutdown alert is sent.
                return (Constants.Exit_Failure);
            }
            if (m_AutomationService.ShutdownType.HasFlag(ShutdownType.Resume))
            {
                exitCode |= Constants.Exit_Resume;
            }
            if (m_AutomationService.ShutdownType.HasFlag(ShutdownType.HeadUpdated))
            {
                exitCode |= Constants.Exit_SyncHead;
            }
            if (m_AutomationService.ShutdownType.HasFlag(ShutdownType.LabelUpdated))
            {
                exitCode |= Constants.Exit_SyncLabel;
            }
            if (m_AutomationService.ShutdownType.HasFlag(ShutdownType.ConfigUpdated))
            {
                exitCode |= Constants.Exit_SyncConfig;
            }
            if (m_AutomationService.ShutdownType.HasFlag(ShutdownType.ContentUpdated))
            {
                exitCode |= Constants.Exit_SyncContent;
            }
            if (m_AutomationService.ShutdownType.HasFlag(ShutdownType.CleanRequested))
            {
                exitCode |= Constants.Exit_CleanCache;
            }
            log.Message("Shutting down with exit code {0}", exitCode);
            // The shutdown alert carries the final shutdown type and the machine name, and it is
            // sent after the exit code has been fixed.
            m_AutomationService.ShutdownAlert(log, m_AutomationService.ShutdownType, String.Format("Shutdown Complete: {0}", Environment.MachineName));
            Thread.Sleep(1000);

            return (exitCode);
        }

        /// <summary>
        /// Initialise console.
        /// </summary>
        private static void InitialiseConsole(CapabilityType role)
        {
            // The console title is set only when the entry assembly has a description attribute.
            // It shows that description followed by the capability value's string form.
            AssemblyDescriptionAttribute descAttr = Enumerable.FirstOrDefault(
                Enumerable.OfType<AssemblyDescriptionAttribute>(
                    Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)));
            if (null != descAttr)
                Console.Title = String.Format("{0} Role: {1}", descAttr.Description, role);

            // This is the assignment that makes the log usable; the console target and the log
            // file are attached to it straight afterwards.
            log = LogFactory.CreateUniversalLog("Automation_ServerHost");
            LogFactory.CreateApplicationConsoleLogTarget();
            LogFactory.CreateUniversalLogFile(log);

            // Pressing Ctrl-C or Ctrl-Break runs ShutdownKill, which starts the same stop sequence
            // that Main's finally block uses.
            Console.CancelKeyPress += ShutdownKill;
        }

        /// <summary>
        /// Shutdown procedure.
        /// </summary>
        private static void Shutdown(ShutdownType shutdownType)
        {
            // Order: stop the web service, stop the automation service with the given type, close
            // the file-transfer host, then close the automation host. An exception at any step
            // skips every step after it; for example, if Stop throws, neither host is closed.
            try
            {
                log.Message("Stopping services.");
                WebService.Stop();
                m_AutomationService.Stop(shutdownType);

                log.Message("WCF Host Shutdown.");
                m_HostFileTransfer.Close();
                m_HostAutomation.Close();
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.ToolException(ex, "Server host encountered an error while shutting down.");
            }
        }

        /// <summary>
        /// Ctrl-C shutdown procedure.
        /// </summary>
        private static void ShutdownKill(Object sender, EventArgs e)
        {
            // Shutdown can run twice, once here and once from Main's finally block. The event
            // arguments are typed as plain EventArgs, so this handler cannot cancel the console's
            // own termination.
            log.Warning("Host process being killed; WCF host cleanup...");
            Shutdown(ShutdownType.ConsoleKill);
        }
    }

} // LORVIVIO.Pipeline.Automation.ServerHost namespace
