using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Targets;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Reflection;
using LORVIVIO.Configuration;
using LORVIVIO.Platform;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.Deployment;
using LORVIVIO.Services.Deployment.Clients;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Shared;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tracking;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.TechArt.DirectoryManifest;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interop.Microsoft.Utilities;
using LORVIVIO.TechArt.Launcher.Database;
using LORVIVIO.TechArt.Launcher.Exceptions;
using LORVIVIO.TechArt.SourceControl;
using PerforceUtility = LORVIVIO.TechArt.SourceControl.PerforceUtility;
using LORVIVIO.TechArt.Utilities;
using P4API;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.TechArt.Launcher
{
/// <summary>
/// Launcher base class - this base class will handle a lot of leg-work.
/// - Logging to file
/// - Logging warnings and errors to database
/// - P4 handling
/// </summary>
public abstract class LauncherBase : ILauncher
{
    #region Fields

    /// <summary>
    /// 
    /// </summary>
    private Task _populateSessionTask;
    
    /// <summary>
    /// 
    /// </summary>
    private EventLogForwarder _eventLogForwarder;

    /// <summary>
    ///
    /// </summary>
    private readonly ManualResetEvent _processLaunchedOrErrorResetEvent = new ManualResetEvent(false);

    /// <summary>
    /// A regular expression that can be used to detect if the string contains any environment variables.
    /// </summary>
    private readonly Regex _envVarRegex =
        new Regex(@"\%([^\%\:\=]+)\%", RegexOptions.Compiled);

    /// <summary>
    ///
    /// </summary>
    private Tokenizer _tokenizerCache;

    #endregion // Fields

    #region Abstract Properties

    /// <summary>
    /// 
    /// </summary>
    public abstract String AppDeveloperFriendlyName { get; }

    /// <summary>
    /// 
    /// </summary>
    public abstract String AppDeveloperName { get; }
    
    /// <summary>
    /// 
    /// </summary>
    public abstract String AppFriendlyName { get; }
    
    /// <summary>
    /// 
    /// </summary>
    public abstract String AppName { get; }

    #endregion // Abstract Properties

    #region Interface Properties

    /// <summary>
    /// A tokenizer that is made available to the launcher for converting recognised tokens within strings.
    /// </summary>
    public Tokenizer Tokenizer
    {
        get
        {
            if (this._tokenizerCache == null)
            {
                Tokenizer tokenizer;
                if (this.ConfigProvider == null)
                {
                    // The warning appears only when this launcher requires the tools
                    // configuration. Without a provider, the tokenizer is built without project
                    // tokens.
                    if (this.ToolsConfigRequired())
                    {
                        this.Log.Warning("IConfigProvider is not available. Project-based tokens will not be resolved.");
                    }

                    tokenizer = new Tokenizer();
                }
                else
                {
                    tokenizer = new Tokenizer(this.ConfigProvider);
                }

                Dictionary<string, string> additionalTokens = this.GetAdditionalTokens();
                tokenizer.AddTokens(additionalTokens);
                this._tokenizerCache = tokenizer;
            }

            return this._tokenizerCache;
        }
    }

    /// <summary>
    /// Gets or sets the session info object created by the launcher base that the sub-classes can
    /// use to log.
    /// </summary>
    public DbSessionInfo DbSessionInfo { get; private set; }

    #endregion // Interface Properties

    #region Properties

    /// <summary>
    /// 
    /// </summary>
    protected DateTime AppStartTime { get; private set; }

    /// <summary>
    /// Gets or sets the auto CPU affinity handling instance.
    /// </summary>
    protected AutoCpuAffinity AutoAffinityHandler { get; set; }
    
    /// <summary>
    /// Gets or sets the command options instance used to create this launcher.
    /// </summary>
    protected CommandOptions CommandOptions { get; set; }

    /// <summary>
    /// 
    /// </summary>
    protected ConfigurationBuildMajor ActiveBuildMajor => this.LauncherConfig?.ActiveBuildMajor;

    /// <summary>
    /// Gets or sets the build major that should be used from the available configuration.
    /// </summary>
    protected ConfigurationBuildMinor ActiveBuildMinor => this.LauncherConfig?.ActiveBuildMinor;
    
    /// <summary>
    /// Gets or sets the profile that should be used from the available configuration.
    /// </summary>
    protected ConfigurationProfile ActiveProfile => this.LauncherConfig?.ActiveProfile;

    /// <summary>
    /// Gets or sets the tools configuration data that the launcher can use.
    /// </summary>
    protected IConfigProvider ConfigProvider { get; set; }

    /// <summary>
    /// 
    /// </summary>
    protected virtual Boolean ToolsVersionCheckEnabled { get; set; } = true;
    
    /// <summary>
    /// Gets or sets the launcher configuration which will be initialised when the built in technical artists configuration system is used.
    /// </summary>
    private Configuration LauncherConfig { get; set; }

    /// <summary>
    /// Gets the build contained within the current launcher configuration (download, shared, install, etc.).
    /// </summary>
    protected ConfigurationBuild Build => this.LauncherConfig?.Build;

    /// <summary>
    /// Gets a value indicating whether especially python related environment variables should be cleared from the
    /// sub-process before it is launched.
    /// </summary>
    /// <remarks>
    /// This can be removed once the Environment Variable setting logic is active in the binaries. We simply need
    /// to set PYTHON_HOME etc... with empty variables and the system will remove them.
    /// </remarks>
    [Obsolete(
        "This can be removed once the Environment Variable setting logic is active in the binaries. We simply need to set PYTHON_HOME etc... with empty variables and the system will remove them.")]
    protected virtual Boolean ClearPythonEnvironmentVariables => false;

    /// <summary>
    /// Gets the full path to the configuration file that this launcher is using.
    /// </summary>
    protected String ConfigurationFilePath
    {
        get
        {
            // A non-empty override path always wins over the derived locations.
            if (!String.IsNullOrEmpty(this.Parameters.ConfigurationFilePathOverride))
            {
                return this.Parameters.ConfigurationFilePathOverride;
            }

            String[] candidateComponents;
            if (this.ConfigProvider != null)
            {
                candidateComponents = [
                    this.ConfigProvider.Config.ToolsRootDirectory,
                    "etc",
                    "config",
                    this.AppDeveloperName,
                    this.AppName,
                    "config.meta"];
            }
            else
            {
                candidateComponents = [
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "config",
                    "config.meta"];
            }

            // Empty components are dropped before combining. For example, an empty
            // AppDeveloperName gives "<root>\etc\config\<app>\config.meta".
            return Path.Combine(candidateComponents.Where(component => !String.IsNullOrEmpty(component)).ToArray());
        }
    }
    
    /// <summary>
    /// Gets or sets the launcher parameters that this launcher instance should use.
    /// </summary>
    protected LauncherParameters Parameters { get; set; }
    
    /// <summary>
    /// Gets the RDP session handling mode setting that should be used by default.
    /// </summary>
    protected virtual RDPSessionHandlingMode RdpHandlingModeDefault => RDPSessionHandlingMode.None;
    
    /// <summary>
    /// Gets a value indicating whether the type of launcher supports RDP session handling.
    /// </summary>
    protected virtual Boolean RdpHandlingSupported => false;

    /// <summary>
    /// Gets or sets the log instance that this launcher should use.
    /// </summary>
    protected ILog Log { get; private set; }
    
    /// <summary>
    /// Gets the file path where launcher will write the application log file.
    /// </summary>
    protected String LogFilePath => LogFactory.ApplicationLogFilename;

    /// <summary>
    /// Gets or sets the mongo database controller instance for the launcher to use.
    /// </summary>
    protected MongoDbController MongoDb { get; private set; }

    /// <summary>
    /// 
    /// </summary>
    protected String PerforceRootDir
    {
        get
        {
            //When no config loaded, should we fall back to using RS_PROJROOT?
            return (this.ConfigProvider == null) ? Environment.GetEnvironmentVariable("RS_PROJROOT") : this.ConfigProvider.Project.RootDirectory;
        }
    }
    
    /// <summary>
    /// A boolean value indicative of whether the console output of the launched application should be redirected to the log.
    /// </summary>
    protected Boolean ProcessRedirectConsole { get; set; }

    /// <summary>
    /// 
    /// </summary>
    protected Process Process { get; private set; }
    
    /// <summary>
    /// Gets a value indicating whether the launcher should setup a firewall rule for the application this
    /// launcher will boot.
    /// </summary>
    protected virtual Boolean SetupFirewallRule => true;
    
    /// <summary>
    /// Gets or sets the service that is used to communicate with the target users during the launch process.
    /// </summary>
    protected ILauncherUserInterfaceService UiService { get; private set; }
    
    #endregion // Properties

    #region Virtual Methods

    /// <summary>
    /// Brings the main window of the launched application to the foreground if it is available.
    /// </summary>
    public virtual void FocusLaunchedAppMainWindow()
    {
        if (this.Process == null)
        {
            return;
        }

        this.Process.Refresh();
        if (this.Process.HasExited)
        {
            return;
        }

        if (this.Process.MainWindowHandle == IntPtr.Zero)
        {
            return;
        }

        try
        {
            Win32Utilities.SwitchToWindow(this.Process.MainWindowHandle, true);
        }
        catch (Exception ex)
        {
            this.Log.Warning("Failed to focus the " + this.AppFriendlyName + " main window: " + ex.Message);
        }
    }

    /// <summary>
    /// Kills the launched application if it is still running and waits for it to exit.
    /// </summary>
    public virtual void ForceClose()
    {
        try
        {
            if (this.Process != null && !this.Process.HasExited)
            {
                this.Process.KillAndWait(default(CancellationToken));
            }
        }
        catch (InvalidOperationException)
        {
        }
    }

    /// <summary>
    /// Gets the additional tokens that should be made available to the launcher tokenizer.
    /// </summary>
    /// <returns>
    /// A dictionary of tokens to register with the launcher when they are requested.
    /// </returns>
    public virtual Dictionary<string, string> GetAdditionalTokens()
    {
        // This reads the active build and profile objects. It throws if it is called before
        // LauncherConfig is assigned in ParseConfiguration.
        return
            new Dictionary<string, string>
            {
                { "build_major", this.ActiveBuildMajor.Id },
                { "build_minor", this.ActiveBuildMinor.Id },
                { "build_working_directory_path", this.Build.WorkingDirectoryPath },
            };
    }

    /// <summary>
    /// Runs the launch process with the specified arguments.
    /// </summary>
    /// <param name="parameters">
    /// The parameters to pass into the launch process.
    /// </param>
    /// <returns>
    /// A result value indicating the result of the launch process.
    /// </returns>
    public LaunchResult Run(LauncherParameters parameters)
    {
        this.Parameters = parameters;
        this.Log = this.Parameters.Log;

        this.CommandOptions = this.Parameters.ServiceProvider.GetService<ICommandOptionsProvider>()?.CommandOptions;
        if (this.CommandOptions == null && this.ToolsVersionCheckEnabled)
        {
            this.Log.Warning("The tools version check will be disabled as the required ICommandOptionsProvider is not available.");
            this.ToolsVersionCheckEnabled = false;
        }

        this.ConfigProvider = this.Parameters.ServiceProvider.GetService<IConfigProvider>();
        this.UiService = this.Parameters.ServiceProvider.GetService<ILauncherUserInterfaceService>();

        LaunchResult result = LaunchResult.Failure;
        try
        {
            this.ParseConfiguration();
            this.Initialize();
            this.SyncBuildAndDependencies();
            this.PreLaunch();
            try
            {
                this.Launch();
                // This wakes any RunPartial caller as soon as the process has started, so it gets
                // the live Process while PostLaunch and PostExit keep running on the task.
                this._processLaunchedOrErrorResetEvent.Set();
                this.PostLaunch();
            }
            finally
            {
                this.PostExit();
            }

            result = LaunchResult.Success;
        }
        catch (Exception ex)
            when (ex is InitializationException
                  || ex is ConfigurationException
                  || ex is SyncException
                  || ex is PreLaunchException
                  || ex is LaunchException)
        {
            this.Log.Error("A [" + ex.GetType()
                .Name +
                            "] was encountered.");
            this.Log.Error(ex.Message);
            result = LaunchResult.Failure;
        }
        catch (LaunchOptionsRequestedException ex)
        {
            this.Log.Warning(ex.Message);
            // The cached tokenizer holds tokens built from the build major, build minor and
            // working directory chosen in this attempt. Clearing it means a later Run with
            // different options rebuilds the tokens instead of reusing stale ones.
            this._tokenizerCache = null;
            throw;
        }
        catch (LaunchCancelledException ex)
        {
            this.Log.Error(ex.Message);
            result = LaunchResult.Aborted;
        }
        catch (Exception ex)
        {
            this.Log.ToolException(ex, "Unhandled exception occurred. This should not happen - please email your log to technical art for support.");
            result = LaunchResult.Failure;
        }
        finally
        {
            // The event is set again here so that a RunPartial caller is not blocked forever when
            // Run fails or is cancelled before Launch. A ManualResetEvent stays signalled once
            // set, so setting it twice has no further effect.
            this._processLaunchedOrErrorResetEvent.Set();
            this.FinalizePopulateSessionTask();
            
            //NOTE: This try/catch has to exist because if the user presses cancel on the P4.NET credentials
            // dialog the process will never have been created. However, it still attempts to call `Dispose`
            // in the `finally` block so we need to be able to connect to it.
            try
            {
                // If the launch was cancelled before a process existed, Dispose may fail. Any
                // error is swallowed so that clean-up continues.
                this.Process?.Dispose();
            }
            catch
            {
            }

            if (this._eventLogForwarder != null)
            {
                // The forwarder is disabled before disposal so that it stops forwarding records
                // first.
                this._eventLogForwarder.Enabled = false;
                this._eventLogForwarder.Dispose();
            }
        }

        return result;
    }
    
    /// <summary>
    /// Runs the launch process with the specified arguments.
    /// </summary>
    /// <param name="parameters">
    /// The parameters to pass into the launch process.
    /// </param>
    /// <returns>
    /// A tuple containing the process that has been launched and the task representing the rest of the
    /// launch lifecycle.
    /// </returns>
    public (Process, Task<LaunchResult>) RunPartial(LauncherParameters parameters)
    {
        Task<LaunchResult> task = Task
            .Run(() => this.Run(parameters));
        // This blocks until the process has started or Run has ended. If Run ended before Launch,
        // the returned Process can be null or never started. Callers should read the outcome from
        // the task.
        this._processLaunchedOrErrorResetEvent.WaitOne();
        
        return (this.Process, task);
    }
    
    /// <summary>
    /// Gets a value indicating whether this launcher requires the tools configuration to be available when it runs.
    /// </summary>
    /// <returns>
    /// True if the tools configuration is required to be available; otherwise false.
    /// </returns>
    public virtual Boolean ToolsConfigRequired()
    {
        return true;
    }

    /// <summary>
    /// Gets an enumerable containing the file paths to files containing any additional information relative to the launched app.
    /// </summary>
    /// <returns>
    /// An enumerable containing the file paths to files containing any additional information relative to the launched app.
    /// </returns>
    protected virtual IEnumerable<string> GetAdditionalInfoFilePaths()
    {
        return [];
    }
        
    /// <summary>
    /// Gets a read-only collection of paths to be synchronised as part of the build. This needs to
    /// be overridden as it's easy to just miss one path which then causes all sorts of issues for the user!
    /// </summary>
    /// <returns>
    /// A read-only collection of string values that represent paths in P4 notation
    /// that will be synchronised when launching the tool.
    /// </returns>
    protected virtual IReadOnlyCollection<string> GetBuildSyncPaths()
    {
        List<string> paths = new List<string>();

        String buildRootDirectory = this.Build.ResolveRootDirectoryPath();
        if (!String.IsNullOrEmpty(buildRootDirectory))
        {
            // The build root becomes a recursive sync path, "<root>\...". An empty root yields no
            // paths, and ResolveSync then does nothing.
            paths.Add(Path.Combine(buildRootDirectory, "..."));
        }

        return paths;
    }
    
    /// <summary>
    /// Gets the call stack of the crash if available; otherwise an empty string.
    /// </summary>
    /// <returns>
    /// The call stack of the crash if available; otherwise an empty string.
    /// </returns>
    /// <remarks>
    /// This works by checking for a crash output/log file, this file is generated by ProcessCrash.exe.
    /// </remarks>
    protected virtual String GetCrashCallStack()
    {
        return String.Empty;
    }
    
    /// <summary>
    /// Gets an enumerable containing the file paths that should be attached as a crash report if the sub-process
    /// should crash.
    /// </summary>
    /// <returns>
    /// An enumerable containing the file paths to the output crash files.
    /// </returns>
    protected virtual IEnumerable<string> GetCrashFilePaths()
    {
        return [];
    }
    
    /// <summary>
    /// Logs a standard error messages coming in from the sub-process.
    /// </summary>
    /// <param name="error">
    /// The content of the console error message.
    /// </param>
    protected virtual void HandleStandardErrorMessage(String error)
    {
        this.Log.ErrorCtx("Console Error Stream", error);
    }
    
    /// <summary>
    /// Logs a standard output messages coming in from the sub-process.
    /// </summary>
    /// <param name="message">
    /// The content of the console message.
    /// </param>
    protected virtual void HandleStandardOutMessage(String message)
    {
        this.Log.MessageCtx("Console Output Stream", message);
    }

    /// <summary>
    /// Initializes the launcher. The launcher's IsCorrectMachine method has already been invoked
    /// by now during launching.
    /// </summary>
    protected virtual void Initialize()
    {
        try
        {
            String mongoServerName = String.IsNullOrEmpty(this.LauncherConfig.DbServerName) ? "db-server.example" : this.LauncherConfig.DbServerName;
            String username = String.IsNullOrEmpty(this.LauncherConfig.DbUserName) ? "siteUserAdmin" : this.LauncherConfig.DbUserName;
            String password = String.IsNullOrEmpty(this.LauncherConfig.DbPassword) ? "UEqXO0WFE0uBYFP=" : this.LauncherConfig.DbPassword;
            // The stored password is Base64 and is decoded here. Any failure, including bad
            // Base64, disables the database instead of stopping the launch.
            this.MongoDb = new MongoDbController(mongoServerName, username, Encoding.UTF8.GetString(Convert.FromBase64String(password)), this.ConfigProvider);
        }
        catch (Exception ex)
        {
            this.Log.Warning("Initialisation of MongoDB controller failed. Connection to the database will be disabled.");
            this.Log.Warning(ex.Message);
            this.MongoDb = null;
        }

        this.LogAndDisplayProgressMessage("Gathering system information.");
                
        Assembly launcherAssembly = Assembly.GetEntryAssembly() ?? this.GetType().Assembly;
        DateTime launcherBuildTime = launcherAssembly.GetBuildTime(TimeZoneInfo.Utc.Id);
        this.DbSessionInfo = new DbSessionInfo
        {
            AppName = this.AppFriendlyName,
            ULog = null,
            Automation = this.Parameters.AutomationMode,
            CrashFiles = null,
            MajorVersion = this.ActiveBuildMajor.Id,
            MinorVersion = this.ActiveBuildMinor.Id,
            TimeLaunched = DateTime.UtcNow,
            UserName = Environment.UserName,
            Studio = this.ConfigProvider?.Config?.CurrentStudio?.Name,
            LauncherCommandLine = Environment.CommandLine,
            LauncherBuildTime = launcherBuildTime,
            LauncherVersion = launcherAssembly.GetName().Version.ToString(),
            Profile = this.ActiveProfile.Id,
            AppStartupSuccessful = false,
            ToolsVersionLatest = null,
            ToolsVersionLocal = null,
            System = null
        };
        // This starts in the background and is awaited by FinalizePopulateSessionTask. Until then,
        // System and the tools versions on DbSessionInfo are still null.
        this._populateSessionTask = this.PopulateSessionInfoAsync();

        try
        {
            PowerShellUtilites.Version psVer = PowerShellUtilites.GetVersion();
            this.Log.Message(String.Format("PowerShell version - {0}",
                psVer));
            
            // PowerShell older than v4, or not installed at all, stops initialisation.
            if (psVer.Major < 4)
            {
                throw new InitializationException("Major version of PowerShell is too old - need v4.0 or higher.");
            }
        }
        catch (LORVIVIO.TechArt.Interop.Microsoft.Utilities.Exceptions.PowerShellNotFoundException)
        {
            throw new InitializationException("PowerShell not found - this is requirement.");
        }

        IReadOnlyCollection<SystemUtilities.InstalledProduct> installedProducts = SystemUtilities.GetInstalledProducts();
        // Each requirement from the build major and the profile must match a single installed
        // product on both the name and the version pattern. The first unmet requirement stops the
        // launch.
        foreach (ConfigurationInstalledProductRequirement requirement in this.ActiveBuildMajor.InstalledProductRequirementList
                     .Concat(this.ActiveProfile.ResolveInstalledProductRequirements()))
        {
            Boolean found = false;
            foreach (SystemUtilities.InstalledProduct installedProduct in installedProducts)
            {
                if (
                    Regex.IsMatch(installedProduct.Name, requirement.RegexName) &&
                    Regex.IsMatch(installedProduct.Version, requirement.RegexVersion))
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                this.Log.Message("Found required product installed - " + requirement.Name);
                continue;
            }

            throw new InitializationException("Failed installed product requirement - " + requirement.Name + ".");
        }

        this.LogAndDisplayProgressMessage("Checking for P4 connection.");
        
        //This is only checking if there is a valid P4 session. It is possible for there to not be a valid P4 session and
        //for the system to still work for instance if the user has disabled any P4 syncing. In such cases we still need
        //a connection (well a functioning P4 client with localhost set correctly) in case the user wants to use other
        //features of the boot system.
        if (this.Parameters.PerforceEnabled)
        {
            String oldCwd = Directory.GetCurrentDirectory();
            try
            {
                // The working directory is switched to the Perforce root for the connection, and
                // the finally block restores it.
                Directory.SetCurrentDirectory(this.PerforceRootDir);
                using (P4Connection connection = new P4Connection())
                {
                    connection.CWD = this.PerforceRootDir;
                    connection.CallingProgram = Environment.CommandLine + " [P4.Net API]";
                    connection.Connect();
                    if (!connection.IsValidConnection(true, true))
                    {
                        throw new Exception("No valid connection to P4 found");
                    }
                }
            }
            catch (Exception e)
            {
                // Failed to connect to P4 - ask user if they want to continue with broken boot.
                String title = "Warning";
                String message = $"Failed to obtain a valid P4 connection. If you continue {this.AppFriendlyName} may not launch correctly or at all. Unless P4 is currently down this should be resolved ASAP. Please contact technical art for support if you are unsure.";

                Boolean continueBoot = false;
                // With no UI, continueBoot stays false, so a failed connection always aborts.
                if (this.UiService != null)
                {
                    continueBoot = this.UiService.ShowConfirmContinueDialogTimed(
                        message: message,
                        title: title,
                        timeout: TimeSpan.FromSeconds(30),
                        preselectCancel: false,
                        okText: "Continue",
                        cancelText: "Abort");
                }

                if (continueBoot == true)
                {
                    // Continuing turns Perforce off for the rest of the run, so the sync steps
                    // below are skipped.
                    this.Parameters.PerforceEnabled = false;
                    this.Log.Warning(e.Message);
                    this.Log.Warning($"Failure occurred while trying to connect to P4. User has chosen to continue but {this.AppFriendlyName} may not boot correctly.");
                }
                else
                {
                    throw new InitializationException("No P4 connection found - user choose to cancel launch.", e);
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(oldCwd);
            }
        }
    }
    
    /// <summary>
    /// Gets the path to the software OpenGL driver in the configured installation (integration) directory;
    /// </summary>
    /// <returns>The path to the software OpenGL; or null if the build is not known.</returns>
    protected string GetSourceOpenGlSoftwareDriverPath()
    {
        String launcherDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
        if (launcherDirectory == null)
        {
            return null;
        }

        return Path.Combine(launcherDirectory, "rdp_driver", "opengl32.dll");
    }

    /// <summary>
    /// Gets the path to the software OpenGL driver in the configured build directory.
    /// </summary>
    /// <returns>
    /// The path to the software OpenGL; or null if the build directory
    /// is not resolvable from the configuration provider.
    /// </returns>
    protected string GetInstalledOpenGlSoftwareDriverPath()
    {
        // This returns null when the executable path has no directory part.
        String executableDirectory = Path.GetDirectoryName(this.Build.ResolveExecutableFilePath());
        if (String.IsNullOrEmpty(executableDirectory))
        {
            return null;
        }

        return Path.Combine(executableDirectory, "opengl32.dll");
    }

    /// <summary>
    /// Attempts to uninstall the software OpenGL driver from the built directory.
    /// </summary>
    /// <returns>
    /// True if the driver was successfully removed or already does not exist; otherwise false.
    /// </returns>
    /// <exception cref="ConfigurationException">
    /// When the installed software OpenGL driver path could not be determined.
    /// </exception>
    /// <remarks>
    /// This request can fail if something still has the software driver loaded (e.g. another instance
    /// of RAGE).
    /// </remarks>
    protected Boolean TryUninstallOpenGlSoftwareDriver()
    {
        this.LogAndDisplayProgressMessage("Removing Software OpenGL Driver");

        String installedDriverPath = this.GetInstalledOpenGlSoftwareDriverPath();
        if (String.IsNullOrEmpty(installedDriverPath))
        {
            this.Log.ErrorCtx(
                "Uninstall OpenGL Software Driver",
                "Failed determine the expected path to the installed software OpenGL driver.");

            throw new ConfigurationException("Failed determine the expected path to the installed software OpenGL driver.");
        }

        // A driver that is not there counts as removed.
        if (!File.Exists(installedDriverPath))
        {
            this.Log.MessageCtx("Uninstall OpenGL Software Driver", "Skipping Removal: Driver file is not present.");
            //Driver is not installed, so consider the operation successful.
            return true;
        }

        this.Log.MessageCtx("Uninstall OpenGL Software Driver", "Attempting to delete OpenGL software driver: " + installedDriverPath);
        try
        {
            FileInfo fileInfo = new FileInfo(installedDriverPath);
            // The read-only flag is cleared first, because File.Delete fails on a read-only file.
            fileInfo.IsReadOnly = false;

            File.Delete(installedDriverPath);
        }
        catch (Exception e)
        {
            this.Log.ErrorCtx("Uninstall OpenGL Software Driver", "Failed to remove the software OpenGL driver. "
                + "Another instance of " + this.AppFriendlyName + " may still be using it: " + e.GetType().Name + ": " + e.Message);
            return false;
        }

        this.Log.MessageCtx("Uninstall OpenGL Software Driver", "Software OpenGL driver was removed successfully.");
        return true;
    }
    
    /// <summary>
    /// Runs the RDP session handling routine based on any available configuration data.
    /// </summary>
    protected virtual void HandleRdpSession()
    {
        // Parameters with no explicit mode take the launcher's default, so the comparisons below
        // always see a value.
        if (!this.Parameters.RdpSessionHandling.HasValue)
        {
            this.Parameters.RdpSessionHandling = this.RdpHandlingModeDefault;
        }
        
        this.LogAndDisplayProgressMessage("Checking for RDP session");

        // Outside a remote session, any leftover software driver is removed so the hardware driver
        // is used. If it cannot be removed, the mode falls back to UseSoftwareDriver.
        if (!SystemUtilities.TerminalServerSession())
        {
            //Ensure RDP software driver is not installed.
            if (!this.TryUninstallOpenGlSoftwareDriver())
            {
                //Failed to uninstall the software driver, so the application will likely crash. Ask the user what to do.
                if (this.UiService != null)
                {
                    String title = "OpenGL Software Driver";
                    String message = "Failed to remove OpenGL Software driver. Try closing all running "
                        + this.AppFriendlyName + " processes to resolve this.\n" + this.AppFriendlyName
                        + " will run slower than expected if you continue.";
                    Boolean continueLaunch = this.UiService.ShowConfirmContinueDialogTimed(
                        message: message,
                        title: title,
                        timeout: TimeSpan.FromSeconds(15),
                        preselectCancel: true,
                        okText: "Continue",
                        cancelText: "Abort");
                    if (!continueLaunch)
                    {
                        throw new LaunchCancelledException("Failed to remove OpenGL Software driver. User decided to stop the launch process.");
                    }

                    this.Log.WarningCtx("RDP Session", "Failed to remove OpenGL Software driver. User chose to continue launching.");
                }

                //Continue with driver handling mode software.
                this.Parameters.RdpSessionHandling = RDPSessionHandlingMode.UseSoftwareDriver;
            }
            
            return;
        }

        // AskUser is resolved to a concrete mode here. Without a UI, or in automation mode, the
        // recommended mode is used: the software driver unless the default mode is
        // DisconnectSession.
        if (this.Parameters.RdpSessionHandling == RDPSessionHandlingMode.AskUser)
        {
            Boolean useSoftwareRecommended = this.RdpHandlingModeDefault != RDPSessionHandlingMode.DisconnectSession;

            //If ui service is unavailable use the recommended method.
            if (this.UiService == null || this.Parameters.AutomationMode)
            {
                this.Parameters.RdpSessionHandling = useSoftwareRecommended ? RDPSessionHandlingMode.UseSoftwareDriver : RDPSessionHandlingMode.DisconnectSession;
            }
            else
            {
                String title = "Choose RDP Method";
                String message = $"Temporary Disconnect: Faster FPS (uses hardware driver).\n\nSoftware Driver: Use this if you encounter crashes with the \"Temporary Disconnect\" method or if you need audio playback from {this.AppFriendlyName}.";
                // OK means the software driver and Cancel means disconnect. The preselected button
                // follows the recommendation.
                Boolean useSoftwareDriver = this.UiService.ShowConfirmContinueDialogTimed(
                    message: message,
                    title: title,
                    timeout: TimeSpan.FromSeconds(30),
                    preselectCancel: !useSoftwareRecommended,
                    okText: "Software Driver",
                    cancelText: "Temporary Disconnect");

                this.Parameters.RdpSessionHandling = useSoftwareDriver ? RDPSessionHandlingMode.UseSoftwareDriver : RDPSessionHandlingMode.DisconnectSession;
            }
        }
        
        Boolean rdpHandlingApplied = true;
        String rdpHandlingFailedReason = null;
        
        //Check if the session needs to be closed or not.
        if (this.Parameters.RdpSessionHandling == RDPSessionHandlingMode.DisconnectSession)
        {
            //Ensure RDP software driver is not installed.
            if (this.TryUninstallOpenGlSoftwareDriver())
            {
                //Disconnect current RDP session.
                rdpHandlingApplied = this.EnsureRdpSessionDisconnected();
                if (!rdpHandlingApplied)
                {
                    rdpHandlingFailedReason = "Failed to disconnect the active RDP session.";
                }
            }
            else
            {
                //Failed to uninstall the software driver, so the application will likely crash. Ask the user what to do.
                String title = "OpenGL Software Driver";
                String message = "Failed to remove OpenGL Software driver. Try closing all running "
                                 + this.AppFriendlyName + " processes to resolve this.\n"
                                 + "Would you like to continue launching using the software driver?";
                Boolean continueLaunch = this.UiService == null || this.UiService.ShowConfirmContinueDialogTimed(
                    message: message,
                    title: title,
                    timeout: TimeSpan.FromSeconds(20),
                    preselectCancel: false,
                    okText: "Continue",
                    cancelText: "Abort");
                if (!continueLaunch)
                {
                    throw new LaunchCancelledException("Failed to remove OpenGL Software driver. User decided to stop the launch process.");
                }

                this.Log.WarningCtx("RDP Session", "Failed to remove OpenGL Software driver. User chose to continue launching.");
                
                //Continue with driver handling mode software.
                this.Parameters.RdpSessionHandling = RDPSessionHandlingMode.UseSoftwareDriver;
            }
        }
        
        //Check if the session should use the software driver, such that the hardware driver can be unloaded from the process.
        if (this.Parameters.RdpSessionHandling == RDPSessionHandlingMode.UseSoftwareDriver)
        {
            String sourceFilePath = this.GetSourceOpenGlSoftwareDriverPath();
            String targetFilePath = this.GetInstalledOpenGlSoftwareDriverPath();
            
            // An existing driver file at the target counts as installed and is not overwritten.
            if (File.Exists(targetFilePath))
            {
                this.Log.WarningCtx("Install RDP Software Driver", "Copy will be skipped: Open GL driver already exists in target path: " + targetFilePath);
                rdpHandlingApplied = true;
            }
            else if (!File.Exists(sourceFilePath))
            {
                this.Log.ErrorCtx("Install RDP Software Driver", "Driver is missing from source path: " + sourceFilePath);
                rdpHandlingApplied = false;
            }
            else
            {
                try
                {
                    File.Copy(sourceFilePath, targetFilePath);
                    
                    FileInfo fileInfo = new FileInfo(targetFilePath);
                    fileInfo.IsReadOnly = false;
                    
                    rdpHandlingApplied = true;
                }
                catch (Exception e)
                {
                    this.Log.ErrorCtx("Install RDP Software Driver", "Error while attempting to copy driver to target path: " + e.Message);
                    rdpHandlingApplied = false;
                }
            }
            
            if (rdpHandlingApplied)
            {
                // This is added only when the profile has not already set it, so a profile value
                // wins over 3.3.
                if (!this.Process.StartInfo.EnvironmentVariables.ContainsKey("MESA_GL_VERSION_OVERRIDE"))
                {
                    this.Process.StartInfo.EnvironmentVariables.Add("MESA_GL_VERSION_OVERRIDE", "3.3");
                }
            }
            else
            {
                rdpHandlingFailedReason = "Failed to install OpenGL software driver.";
            }
        }
        
        if (!rdpHandlingApplied)
        {
            this.Log.Error(rdpHandlingFailedReason + " See previous errors for details.");
            // Without a user to ask, a failed RDP handling step stops the launch instead of
            // continuing.
            if (this.Parameters.AutomationMode || this.UiService == null)
            {
                throw new PreLaunchException(rdpHandlingFailedReason);
            }

            String title = "RDP Handling Failed";
            String message = rdpHandlingFailedReason + " This may cause "
                + this.AppFriendlyName + " to crash. Would you like to continue anyway?";
            Boolean continueLaunch = this.UiService.ShowConfirmContinueDialogTimed(
                message: message,
                title: title,
                timeout: TimeSpan.FromSeconds(9),
                preselectCancel: false,
                okText: "Continue",
                cancelText: "Stop");
            if (!continueLaunch)
            {
                throw new LaunchCancelledException(rdpHandlingFailedReason + " User decided to stop the launch process.");
            }
        }
    }

    /// <summary>
    /// Attempts to load the launcher configuration file to use.
    /// </summary>
    /// <returns>
    /// A new launcher configuration object containing the parsed data if successful; otherwise null.
    /// </returns>
    protected virtual Configuration LoadConfiguration()
    {
        Configuration launcherConfig = null;
        try
        {
            launcherConfig = Configuration.LoadAndProcess(this.ConfigurationFilePath);
        }
        catch (Exception ex)
        {
            this.Log.Error(ex.Message);
            // A load failure becomes a ConfigurationException, which Run reports as a failure.
            throw new ConfigurationException("Failed to parse file - " + this.ConfigurationFilePath, ex);
        }

        return launcherConfig;
    }

    /// <summary>
    /// Logs a message and displays it in associated progress tracker if available.
    /// </summary>
    /// <param name="message">
    /// A message to log and display.
    /// </param>
    protected virtual void LogAndDisplayProgressMessage(String message)
    {
        this.Log.Message(message);
        this.UiService?.SetProgressMessage(message);
    }
    
    /// <summary>
    /// Setup a perforce connection to the specified path using this processes current user and
    /// the configured server name.
    /// </summary>
    protected static P4 P4Connect(String p4RootDir, ILog log)
    {
        // The working directory is switched to the root while connecting and then restored. The
        // caller owns the returned P4 and must dispose it.
        string oldCWD = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(p4RootDir);
        P4 p4 = new P4()
        {
            CWD = p4RootDir,
            CallingProgram = Environment.CommandLine + " [P4.Net API]"
        };
        p4.Connect();

        Directory.SetCurrentDirectory(oldCWD);
        return p4;
    }
    
    /// <summary>
    /// Parses the native application arguments and returns the new arguments.
    /// </summary>
    protected virtual String ParseNativeArgs(String nativeArgs)
    {
        return nativeArgs;
    }

    /// <summary>
    /// Called after the application exits (or crashes).
    /// This can be used to click up information from any crashes.
    /// </summary>
    protected virtual void PostExit()
    {
        // For an IDE launch, PostExit does nothing, so no session or crash report is written.
        if (this.Parameters.LaunchIde)
        {
            return;
        }

        this.DbSessionInfo.TimeSessionEnded = DateTime.UtcNow;
        this.DbSessionInfo.TimeStamp = DateTime.UtcNow;
        
        //Deal with any possible crash.
        List<string> crashFiles = this.GetCrashFilePaths().ToList();
        
        // This delays the event log query by 250 ms after the crash files are listed.
        Thread.Sleep(250);

        // This looks for error records for this executable and PID since AppStartTime and keeps
        // the last one returned. Only records from the "Application Error" provider are saved as a
        // crash file.
        EventLogErrorRecord eventLogRecord = SystemUtilities.GetEventLogErrors(
                executableName: Path.GetFileName(this.Process.StartInfo.FileName),
                processId: this.Process.Id,
                startTime: this.AppStartTime,
                directionForward: false)
            .LastOrDefault();
        
        if (eventLogRecord != null
            && eventLogRecord.ProviderName == "Application Error")
        {
            String logsDir = LogFactory.ApplicationLogDirectory;
            if (!String.IsNullOrEmpty(logsDir))
            {
                String logFilePath = Path.Combine(logsDir, $"WinEventLogError_{this.AppName}_{this.Process.Id}.log");

                try
                {
                    Directory.CreateDirectory(logsDir);
                    File.WriteAllText(logFilePath, eventLogRecord.FormatDescription());

                    // In automation mode the event log text is still written to disk, but it is
                    // not counted as a crash file. On its own it therefore does not trigger a
                    // crash report.
                    if (!this.Parameters.AutomationMode)
                    {
                        crashFiles.Add(logFilePath);
                    }
                }
                catch (Exception ex)
                {
                    this.Log.Warning("Failed to write Event Log error file: " + ex.Message);
                }
            }
        }

        Boolean hasCrashFiles = crashFiles.Any();

        // Crash files are collected before this point, while the process may still be shutting
        // down. Only after that is it forced to close.
        this.ForceClose();
        // ForceClose has already ensured the process has exited, so ExitCode can be read here. A
        // killed process reports a non-zero code and is treated as a failure.
        Boolean exitSuccessfully = (this.Process.ExitCode == 0);
        if (exitSuccessfully)
        {
            this.Log.Message($"{this.AppFriendlyName} closed down successfully.");
        }
        else
        {
            this.Log.Warning($"{this.AppFriendlyName} returned a failure exit code (which suggests a crash or process termination).");
        }

        this.DbSessionInfo.AppExitedCleanly = exitSuccessfully;
        // This waits for the system information task so that DbSessionInfo.System and the tools
        // versions are filled in before the session is logged or e-mailed.
        this.FinalizePopulateSessionTask();

        // The driver copy sits in the build directory, so it is removed after every run. The next
        // launch then decides again whether it needs the driver.
        if (this.RdpHandlingSupported)
        {
            //Always remove the OpenGL software driver because it exists in the build directory and
            //can be replaced on successive launches depending on conditions at run time..
            this.TryUninstallOpenGlSoftwareDriver();
        }

        // When the process exited with code 0, or there is nothing to attach, the session is
        // recorded without crash files and no e-mail is sent.
        if (exitSuccessfully || !hasCrashFiles)
        {
            this.DbSessionInfo.CrashFiles = null; //Want no crash entry now.

            LogFactory.FlushApplicationLog();

            if(File.Exists(this.LogFilePath)) {
                this.DbSessionInfo.ULog = ZipUtilities.Compress(File.ReadAllBytes(this.LogFilePath));
            }
            
            if (this.MongoDb == null)
            {
                return;
            }

            try
            {
                this.MongoDb.LogSessionAsync(this.DbSessionInfo)
                    .GetAwaiter()
                    .GetResult();
            }
            catch (Exception ex)
            {
                this.Log.Warning("Logging session info to MongoDB failed.");
                this.Log.Warning("{0}:\n {1}", ex.GetType(), ex.Message);
            }

            return;
        }

        //Make email.

        #region Crash file collection

        this.Log.Message("Attempting to gather up crash information.");
        crashFiles.AddRange(this.GetAdditionalInfoFilePaths());

        this.DbSessionInfo.CrashFiles = new Dictionary<String, Byte[]>();
        foreach (String filePath in crashFiles)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                continue;
            }

            // Dots are replaced because the file name becomes a key in the document sent to
            // MongoDB. For example, "crash.log" becomes "crash-log". Dictionary.Add throws if two
            // paths share the same file name.
            this.DbSessionInfo.CrashFiles.Add(Path.GetFileName(filePath).Replace(".", "-"),
                ZipUtilities.Compress(File.ReadAllBytes(filePath))
            );
        }

        LogFactory.FlushApplicationLog();

        if(File.Exists(this.LogFilePath)) {
            this.DbSessionInfo.ULog = ZipUtilities.Compress(File.ReadAllBytes(this.LogFilePath));
        }

        // The database write starts here and runs while the user fills in the report dialog. Every
        // return path below waits for it and logs any failure.
        Task databaseLogTask = this.MongoDb?.LogSessionAsync(this.DbSessionInfo);

        #endregion // Crash file collection

        #region Email Report

        String crashEmailBody = null;
        List<String> crashEmailAttachmentFilePaths = null;
        Boolean sendCrashEmail = true;

        //Give the user the option to add some info, zip up the files and send the email.
        if (this.UiService != null)
        {
            String title = "Application Crash";
            String applicationInformation = $"{this.AppFriendlyName} {this.ActiveBuildMajor.Id} {this.ActiveBuildMinor.FriendlyName}";
            String message = $"We detected that {this.AppFriendlyName} crashed. We have gathered up some files to send onto the Tools and TechArt team. Please add any additional information and click to send on the report.";
            IEmailReportInfo reportInfo = this.UiService.ShowEmailReportDialog(title: title, subtitle: applicationInformation, message: message, crashFiles);

            // This text becomes the e-mail body. The subject is built separately as
            // messageSubject.
            crashEmailBody = reportInfo.EmailBody;
            sendCrashEmail = reportInfo.SendReport;
            crashEmailAttachmentFilePaths = reportInfo.AttachmentFilePaths.ToList();
        }
        else
        {
            // Without a UI this reads DbSessionInfo.System.Name. System is null when gathering
            // system information failed.
            crashEmailBody = "Crash:\n\n"
                                + "Machine name: " + this.DbSessionInfo.System.Name
                                + "\nCommand line: " + this.DbSessionInfo.LauncherCommandLine
                                + "\n";
            crashEmailAttachmentFilePaths = crashFiles;
        }

        if (!sendCrashEmail)
        {
            this.Log.Warning("User declined to email crash report information.");
            
            if (databaseLogTask == null)
            {
                return;
            }

            try
            {
                databaseLogTask.GetAwaiter()
                    .GetResult();
            }
            catch (Exception ex)
            {
                this.Log.Warning("Logging session info to MongoDB failed.");
                this.Log.Warning("{0}:\n {1}", ex.GetType(), ex.Message);
            }

            return;
        }

        String rawCrashData = this.GetCrashCallStack();
        if (!String.IsNullOrEmpty(rawCrashData)) {
            crashEmailBody += $"\n\n\n ==== CALL STACK:\n\n{rawCrashData}";
        }
        else if (eventLogRecord != null)
        {
            crashEmailBody += $"\n\n\n ==== EVENT LOG ERROR:\n\n{eventLogRecord.FormatDescription()}";
        }

        String messageSubject = $"Crash Data - {this.AppFriendlyName} - {Environment.UserName} - {DateTime.Now}";
            
        LogFactory.FlushApplicationLog();
        if (File.Exists(this.LogFilePath)) {
            // The log is flushed first, so the attached copy contains everything logged up to this
            // point. AddIfUnique keeps the log from being attached twice.
            crashEmailAttachmentFilePaths.AddIfUnique(this.LogFilePath);
        }

        // Example: "Crash Data - Tool - user - <time>" becomes an upper-case file name in the temp
        // folder, with characters that are invalid in a path replaced by '_'.
        String crashZipFilePath = Path.Combine(
            Path.GetTempPath(),
            PathUtilities.MakeValidFileName(messageSubject.ToUpper() + ".zip", '_'));
        
        ZipUtilities.CreateZipFileFromFilePaths(crashZipFilePath, true, crashEmailAttachmentFilePaths.ToArray());
        SendMail(crashEmailBody, messageSubject, crashZipFilePath.ToEnumerable());

        if (!this.Parameters.AutomationMode)
        {
            this.UiService?.ShowBalloonTip(
                "Crash Report Sent",
                $"{this.AppFriendlyName} crash report was\nsent to Tech Art.\n\nThank you.");
        }

        if (databaseLogTask == null)
        {
            return;
        }

        try
        {
            databaseLogTask.GetAwaiter()
                .GetResult();
        }
        catch (Exception ex)
        {
            this.Log.Warning("Logging session info to MongoDB failed.");
            this.Log.Warning("{0}:\n {1}", ex.GetType(), ex.Message);
        }

        #endregion // Email Report
    }

    /// <summary>
    /// Performs any post launch lifecycle events.
    /// </summary>
    /// <exception cref="LaunchException">
    /// When the main window of the subsequently launched process did not appear this exception will be thrown.
    /// </exception>
    protected virtual void PostLaunch()
    {
        this.Log.Message("Waiting for instance of " + this.AppFriendlyName + " to close.");
        while (!this.Process.HasExited)
        {
            // Affinity is updated on each 100 ms poll, and only while the handler exists and the
            // option is on. A failure only logs a warning.
            if (this.AutoAffinityHandler != null
                && this.Parameters.AutoCpuAffinityEnabled)
            {
                try
                {
                    this.AutoAffinityHandler.UpdateProcessCpuAffinity(false);
                }
                catch (Exception e)
                {
                    this.Log.Warning("Failed to update process affinity: (" + e.GetType()
                        .Name + "): " + e.Message);
                }
            }
                
            Thread.Sleep(100);
        }

        // This is checked only after the process exits. A window that never appeared turns the
        // whole run into a LaunchException, even though PostExit still runs.
        if (!this.DbSessionInfo.AppStartupSuccessful)
        {
            throw new LaunchException($"{this.AppFriendlyName} main window failed to appear and did not launch correctly. Contact technical art for support.");
        }
    }

    /// <summary>
    /// Performs any pre launch lifecycle events.
    /// </summary>
    /// <exception cref="PreLaunchException">
    /// When something went wrong when starting the process this exception will be thrown.
    /// </exception>
    protected virtual void PreLaunch()
    {
        String bootExecutableFilePath = this.Build.ResolveExecutableFilePath();
        
        //Override the executable if desired by the profile.
        String executableNameOverride = this.ActiveProfile.ResolveExecutableFileNameOverride();
        // The profile override replaces only the file name and keeps the configured directory. For
        // example, "C:\b\app.exe" with override "app_dbg.exe" becomes "C:\b\app_dbg.exe".
        if (!String.IsNullOrEmpty(executableNameOverride)) {
            bootExecutableFilePath = Path.Combine(Path.GetDirectoryName(bootExecutableFilePath), executableNameOverride);
        }

        if (this.Parameters.LaunchIde)
        {
            String idePath = this.Parameters.IdePath;
            if (!File.Exists(idePath))
            {
                throw new PreLaunchException("Missing IDE executable: " + idePath + ". Check command line.");
            }
            
            this.LogAndDisplayProgressMessage("Setting up IDE process.");
            this.Process = new Process
            {
                StartInfo =
                {
                    FileName = idePath
                }
            };
            // The IDE is started instead of the tool. These variables tell it which executable and
            // working directory to use, and the arguments are passed in LAUNCHER_NATIVE_ARGS.
            this.Process.StartInfo.Environment["LAUNCHER_EXE_TO_LAUNCH"] = bootExecutableFilePath;
            this.Process.StartInfo.Environment["LAUNCHER_LAUNCHED_APP_CWD"] = this.Build.ResolveWorkingDirectoryPath();
        }
        else
        {
            if (!File.Exists(bootExecutableFilePath))
            {
                throw new PreLaunchException("Missing executable: " + bootExecutableFilePath + ". Contact technical art for support.");
            }
            
            this.LogAndDisplayProgressMessage("Setting up " + this.AppFriendlyName + " process.");
            this.Process = new Process
            {
                StartInfo =
                {
                    FileName = bootExecutableFilePath
                }
            };
            this.Process.StartInfo.WorkingDirectory = this.Build.ResolveWorkingDirectoryPath();
            this.Process.StartInfo.CreateNoWindow = this.Parameters.Headless;
        }

        this.Process.StartInfo.UseShellExecute = false;
        foreach (KeyValuePair<String, String> pair in this.ActiveProfile.ResolveEnvironmentVariables())
        {
            String variableValue = pair.Value;
            
            // The pattern matches %NAME%, where NAME contains no '%', ':' or '='. Group 1 holds
            // the name, so "%TOOLS%\bin" yields "TOOLS".
            MatchCollection matches = this._envVarRegex.Matches(variableValue);
            foreach (Match match in matches)
            {
                //NOTE: The expected environment variable is in the first group of the match.
                String envVarName = match.Groups[1].Value;
                // A reference to the variable being defined is skipped. For example,
                // PATH=%PATH%;C:\x is left for ExpandEnvironmentVariables, which uses the
                // launcher's own PATH rather than a value the profile set earlier. Other
                // references take the value already in the sub-process block, so the order of the
                // profile's variables matters.
                if (!String.Equals(envVarName, pair.Key, StringComparison.OrdinalIgnoreCase)
                    && this.Process.StartInfo.EnvironmentVariables.ContainsKey(envVarName))
                {
                    variableValue = variableValue.Replace(match.Value, this.Process.StartInfo.EnvironmentVariables[envVarName]);
                }
            }

            //Resolve any . net style environment variables still left in the value.
            variableValue = Environment.ExpandEnvironmentVariables(variableValue);

            matches = this._envVarRegex.Matches(variableValue);
            if (matches.Count > 0)
            {
                IEnumerable<String> match = matches
                    .Cast<Match>()
                    .Select(x => x.Groups[1].Value);
                this.Log.Warning($"Value for [{pair.Key}] contains environment variables that were not resolved: [{String.Join(", ", match)}]");
            }

            // An empty resolved value removes the variable from the sub-process environment. This
            // is how a profile can unset an inherited variable.
            if (String.IsNullOrEmpty(variableValue))
            {
                if (this.Process.StartInfo.EnvironmentVariables.ContainsKey(pair.Key))
                {
                    this.Process.StartInfo.EnvironmentVariables.Remove(pair.Key);
                }
            }
            else
            {
                if (this.Process.StartInfo.EnvironmentVariables.ContainsKey(pair.Key))
                {
                    this.Process.StartInfo.EnvironmentVariables[pair.Key] = variableValue;
                }
                else
                {
                    this.Process.StartInfo.EnvironmentVariables.Add(pair.Key, variableValue);
                }
            }
        }

        // These launcher variables are written after the profile's variables, so they always
        // override a profile value with the same name.
        this.Process.StartInfo.EnvironmentVariables["LAUNCHED_VIA_LAUNCHER"] = "true";
        this.Process.StartInfo.EnvironmentVariables["PERFORCE_ENABLED"] = this.Parameters.PerforceEnabled.ToString();
        this.Process.StartInfo.EnvironmentVariables["RS_LAUNCHER_MAJOR_VERSION"] = this.ActiveBuildMajor.Id;
        this.Process.StartInfo.EnvironmentVariables["RS_LAUNCHER_MINOR_VERSION"] = this.ActiveBuildMinor.FriendlyName;
        this.Process.StartInfo.EnvironmentVariables["RS_LAUNCHER_PROFILE"] = this.ActiveProfile.Id;
        if (this.ConfigProvider != null) {
            this.Process.StartInfo.EnvironmentVariables["RS_TOOLSROOT"] = this.ConfigProvider.Config.ToolsRootDirectory;
            this.Process.StartInfo.EnvironmentVariables["RS_PROJROOT"] = this.ConfigProvider.Project.RootDirectory;
            this.Process.StartInfo.EnvironmentVariables["RS_PROJECT"] = this.ConfigProvider.Project.Name;
            this.Process.StartInfo.EnvironmentVariables["RS_BRANCH_NAME"] = this.ConfigProvider.Branch.Name;

            //Resolve the core project name which if the current project is core is its name or if it is DLC
            // the name of its core.
            IProjectCore currentCoreProject = null;
            if (this.ConfigProvider.Project is IProjectDLC dlcProject)
            {
                currentCoreProject = dlcProject.CoreProject;
            }
            else if (this.ConfigProvider.Project is IProjectCore coreProject)
            {
                currentCoreProject = coreProject;
            }
            
            if (currentCoreProject == null)
            {
                this.Log.Warning("The current core project could not be determined. RS_CORE_PROJECT environment variable will not be available to the sub-process.");
            }
            else
            {
                this.Process.StartInfo.EnvironmentVariables["RS_CORE_PROJECT"] = currentCoreProject.Name;
            }
        }
        
        if (this.ClearPythonEnvironmentVariables)
        {
            this.Log.Message("Stripping external python paths.");
            foreach (String unwantedEnvVar in new[]
                     {
                         "PYTHONPATH",
                         "PYTHONHOME"
                     })
            {
                if (!this.Process.StartInfo.EnvironmentVariables.ContainsKey(unwantedEnvVar))
                {
                    continue;
                }
            
                this.Log.Message("Removing [{0}] - {1}", unwantedEnvVar, this.Process.StartInfo.EnvironmentVariables[unwantedEnvVar]);
                this.Process.StartInfo.EnvironmentVariables.Remove(unwantedEnvVar);
            }
        }

        this.Log.Message("Setting args.");
        String nativeArgs = this.ParseNativeArgs(this.Parameters.NativeCommandLineArguments);
        if (this.Parameters.LaunchIde)
        {
            this.Process.StartInfo.EnvironmentVariables["LAUNCHER_NATIVE_ARGS"] = nativeArgs;
        }
        else
        {
            this.Process.StartInfo.Arguments = nativeArgs;
        }

        this.Log.Message("Clearing crash data from previous sessions.");
        // Crash and extra info files from earlier sessions are deleted before launch, so any
        // present after exit belong to this run.
        List<String> crashFilePathsExtended = [];
        crashFilePathsExtended.AddRange(this.GetCrashFilePaths());
        crashFilePathsExtended.AddRange(this.GetAdditionalInfoFilePaths());
        crashFilePathsExtended.DeleteFiles(true, true, this.Log);

        //Set up firewall rule.
        if (this.SetupFirewallRule)
        {
            String processPath = PathUtilities.GetPhysicalPath(this.Process.StartInfo.FileName);
            String processName = Path.GetFileNameWithoutExtension(processPath);
            // Example: "app.exe" with build major "2" and minor "5" gives rule "app_2_5". The rule
            // is tied to this build's path.
            String ruleName = $"{processName}_{this.ActiveBuildMajor.Id}_{this.ActiveBuildMinor.Id}";

            this.Log.Message("Setting up firewall exception rules for process [" + processPath + "].");

            try
            {
                using (Process firewallDelete = new Process())
                {
                    firewallDelete.StartInfo.FileName = "netsh";
                    // The rule with this name is deleted before it is added. netsh accepts
                    // duplicate rule names, so adding alone would pile up one rule per launch. A
                    // non-zero delete exit code only logs a warning.
                    firewallDelete.StartInfo.Arguments = "advfirewall firewall delete rule name=\"" + ruleName + "\"";
                    firewallDelete.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    firewallDelete.StartInfo.Verb = "runas";
                    firewallDelete.Start();
                    firewallDelete.WaitForExit();

                    if (firewallDelete.ExitCode != 0)
                    {
                        this.Log.Warning(
                            $"Non success exit code received from netsh when removing firewall rule. Code [{firewallDelete.ExitCode}]");
                    }
                }

                using (Process firewallAdd = new Process())
                {
                    firewallAdd.StartInfo.FileName = "netsh";
                    firewallAdd.StartInfo.Arguments = "advfirewall firewall add rule name=\"" + ruleName + "\" description=\"Rule created by through launcher.\" dir=in action=allow profile=domain program=\"" + processPath + "\" enable=yes";
                    firewallAdd.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    firewallAdd.StartInfo.Verb = "runas";
                    firewallAdd.Start();
                    firewallAdd.WaitForExit();

                    if (firewallAdd.ExitCode != 0)
                    {
                        this.Log.Warning(
                            $"Non success exit code received from netsh when adding firewall rule. Code [{firewallAdd.ExitCode}]");
                    }
                }
            }
            catch (Exception e)
            {
                throw new PreLaunchException($"Issue occured while trying to setup firewall settings for process [{e.Message}].");
            }
        }

        // RDP handling runs last because it can add variables to the process environment, which
        // must already exist.
        if (this.RdpHandlingSupported) {
            //Check for Terminal Server Session and apply handling according to configuration.
            this.HandleRdpSession();
        }
    }

    /// <summary>
    /// Attempts to resolve a sync of the perforce files specified in the files list.
    /// </summary>
    /// <param name="description">
    /// A short description for the sync operation.
    /// </param>
    /// <param name="paths">
    /// The full depot file paths to use.
    /// </param>
    /// <param name="force">
    /// A value indicating whether the sync should be forced.
    /// </param>
    /// <param name="log">
    /// The log message to put any associated messages against.
    /// </param>
    /// <exception cref="PerforceException">
    /// Thrown if an error in the perforce sync occurs that needs to halt the rest of the process.
    /// </exception>
    protected void ResolveSync(String description, IEnumerable<String> paths, Boolean force, ILog log = null)
    {
        if (!this.Parameters.PerforceEnabled)
        {
            return;
        }

        // An empty path list returns before connecting or showing progress, so callers may pass
        // empty lists.
        if (!paths.Any())
        {
            return;
        }

        if (log == null)
        {
            log = this.Log;
        }

        this.LogAndDisplayProgressMessage(description);

        StringBuilder syncArguments = new StringBuilder();
        if (force)
        {
            syncArguments.Append("-f ");
        }
        
        //Append all the paths.
        foreach (String path in paths)
        {
            // This puts a space between quoted paths, so the arguments read as -f "a" "b".
            if (paths.First() != path)
            {
                syncArguments.Append(" ");
            }
            
            syncArguments.Append("\"" + path + "\"");
        }

        PerforceUtility.ManagedSyncOperation syncOperation = new PerforceUtility.ManagedSyncOperation(syncArguments.ToString(), this.PerforceRootDir);
        syncOperation.Start();
        try
        {
            HashSet<PerforceUtility.ExecutedCommand> processedCommands = new HashSet<PerforceUtility.ExecutedCommand>();
            while (syncOperation.InProgress)
            {
                // ProcessCancellation may throw to abort the launch. The finally block then
                // cancels the sync that is still running.
                this.UiService?.ProcessCancellation();
                
                // Progress and log updates are skipped while the sync is still calculating or has
                // reached 100%.
                if (!syncOperation.InCalculatingStage && syncOperation.OverallProgressPercent < 100)
                {
                    if (this.UiService != null)
                    {
                        this.UiService.SetProgressMessage(
                            description.TrimEnd('.') +
                            " [" + syncOperation.RemainingTimeString + "]");
                        this.UiService.SetProgressPercentage(syncOperation.OverallProgressPercent);
                    }

                    //Add executed commands that were not yet logged to log.
                    foreach (PerforceUtility.ExecutedCommand command in syncOperation.ExecutedCommands)
                    {
                        // ExecutedCommands is polled repeatedly and returns commands already seen.
                        // The set ensures each command is logged only once, including in the final
                        // pass after the sync ends.
                        if (!processedCommands.Add(command))
                        {
                            continue;
                        }

                        if (command.Status == PerforceUtility.ExecutedCommandStatus.Failed)
                        {
                            log.Warning("Failed - " + command.ClientFilePath + " - " + command.StatusMessage);
                            continue;
                        }

                        log.Message($"{command.Action} - {command.ClientFilePath}");
                    }
                }

                Thread.Sleep(30);
            }

            //Add remaining executed commands that were not yet logged to log.
            foreach (PerforceUtility.ExecutedCommand command in syncOperation.ExecutedCommands)
            {
                if (!processedCommands.Add(command))
                {
                    continue;
                }

                if (command.Status == PerforceUtility.ExecutedCommandStatus.Failed)
                {
                    log.Warning("Failed - " + command.ClientFilePath + " - " + command.StatusMessage);
                    continue;
                }

                log.Message($"{command.Action} - {command.ClientFilePath}");
            }

            this.UiService?.SetProgressIndeterminate(true);
        }
        finally
        {
            // The sync is cancelled only if it is still running, which happens when an exception
            // left the loop early.
            if (syncOperation.InProgress)
            {
                syncOperation.Cancel();
            }
        }
    }
    
    /// <summary>
    /// Sends a crash email to the development team following a crash.
    /// </summary>
    /// <param name="messageBody">
    /// The email message body.
    /// </param>
    /// <param name="messageSubject">
    /// The email message subject.
    /// </param>
    /// <param name="attachmentFilePaths">
    /// A set of file paths that should be attached to the email.
    /// </param>
    protected void SendMail(String messageBody, String messageSubject, IEnumerable<String> attachmentFilePaths)
    {
        if (this.ConfigProvider == null)
        {
            this.Log.Warning("Failed to send email: Sending email is not currently supported in cases where no tools configuration data is available.");
            return;
        }
        
        // Without a studio exchange server no SmtpClient can be built, so the report is dropped
        // with a warning instead of failing the exit path.
        if (this.ConfigProvider.Config?.CurrentStudio?.ExchangeServer == null)
        {
            this.Log.Warning("Failed to send email: The exchange server could not be found from the available config data.");
            return;
        }
        
        using (SmtpClient smtpClient = new SmtpClient(this.ConfigProvider.Config.CurrentStudio.ExchangeServer))
        {
            using (MailMessage mailMessage = new MailMessage())
            {
                mailMessage.Subject = messageSubject;
                mailMessage.Body = messageBody;
                // An invalid or missing sender address is skipped rather than thrown, and the
                // message is sent with no From set. Invalid recipients are dropped in the same
                // way.
                if (Email.IsValidAddress(this.ConfigProvider.Config.EmailAddress))
                {
                    mailMessage.From = new MailAddress(this.ConfigProvider.Config.EmailAddress);
                }

                foreach (String email in this.LauncherConfig.CrashReportMailRecipentList)
                {
                    if (Email.IsValidAddress(email))
                    {
                        mailMessage.To.Add(email);
                    }
                }

                foreach (String attachmentFilePath in attachmentFilePaths)
                {
                    try
                    {
                        mailMessage.Attachments.Add(new Attachment(attachmentFilePath));
                    }
                    catch (IOException ex)
                    {
                        this.Log.Warning("Failed to attach file to email [" + attachmentFilePath + "]: " + ex.Message);
                    }
                }

                try
                {
                    smtpClient.Send(mailMessage);
                }
                catch (Exception ex)
                {
                    this.Log.Warning("Something went wrong when sending email.");
                    this.Log.Warning(ex.Message);
                }
                finally
                {
                    // Disposing the attachments releases their file handles, including the handle
                    // on the crash zip.
                    foreach (Attachment attachment in mailMessage.Attachments)
                    {
                        attachment.Dispose();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// This function is used to fix a global directX problem which we think is impacting peoples machines.
    /// </summary>
    protected int SetRegistryValues(RegistrySetting[] registrySettings, Boolean restore = false)
    {
        Boolean allKeysSet = true;

        foreach (RegistrySetting setting in registrySettings)
        {
            using (RegistryKey key = setting.RootKey.OpenSubKey(setting.KeyName))
            {
                // A missing key or value counts as not set. On restore it ends the check at once.
                Object valueObj = key?.GetValue(setting.ValueName);
                if (valueObj == null)
                {
                    allKeysSet = false;
                    if (restore)
                    {
                        break;
                    }

                    continue;
                }

                if (restore)
                {
                    // On restore, the first value that differs from its saved previous value stops
                    // the check and forces the command to run.
                    if (valueObj.ToString() != setting.PreviousValue)
                    {
                        allKeysSet = false;
                        break;
                    }
                }
                else
                {
                    // The old value is saved on the setting, so a later call with restore set can
                    // put it back.
                    setting.PreviousValue = valueObj.ToString();
                    if (valueObj.ToString() != setting.Value)
                    {
                        allKeysSet = false;
                    }
                }
            }
        }

        // A return of 0 with no command means every value already matched, or on restore that all
        // previous values were in place.
        if (allKeysSet)
        {
            return 0;
        }

        String args = "";
        foreach (RegistrySetting setting in registrySettings)
        {
            String hive = "";
            // A root key other than the current user or the local machine leaves the hive empty,
            // so the command gets no hive prefix.
            if (ReferenceEquals(setting.RootKey, Registry.CurrentUser))
            {
                hive = "HKCU";
            }

            if (ReferenceEquals(setting.RootKey, Registry.LocalMachine))
            {
                hive = "HKLM";
            }

            // The commands are chained into one cmd line starting with "/C" and joined by " & ".
            // For example: /C Reg delete "HKCU\k" /v "v" /f & Reg add "HKCU\k" /v "v" /t REG_SZ /d
            // "1".
            if (!String.IsNullOrEmpty(args))
            {
                args += " & ";
            }
            else
            {
                args += "/C ";
            }

            args += "Reg delete \"" + hive + "\\" + setting.KeyName + "\" /v \"" + setting.ValueName + "\" /f";
            // On restore with no saved previous value, the value is only deleted, not recreated.
            if (!restore || !String.IsNullOrEmpty(setting.PreviousValue))
            {
                args += " & Reg add \"" + hive + "\\" + setting.KeyName + "\" /v \"" + setting.ValueName +
                        "\" /t " + setting.Type + " /d ";
                args += restore ? "\"" + StripQuotes(setting.PreviousValue) + "\"" : "\"" + StripQuotes(setting.Value) + "\"";
            }
        }

        return ProcessUtilities.RunCommandAsAdmin(args, null);
    }

    /// <summary>
    /// Validates the build by running the build manifest in verify mode.
    /// </summary>
    /// <param name="buildSyncPaths">Read only file paths to the build manifests to validate.</param>
    /// <param name="syncLog">The manifest log.</param>
    /// <param name="buildValidationMode">
    /// The build validation mode to execute with.
    /// </param>
    protected virtual void ValidateBuild(IReadOnlyCollection<String> buildSyncPaths, ILog syncLog, BuildValidationMode buildValidationMode)
    {
        if (buildValidationMode == BuildValidationMode.None)
        {
            return;
        }

        //Init paths.
        List<string> syncFilePaths = new List<string>();
        List<string> buildDirectories = new List<string>();
        foreach (String p4SyncPath in buildSyncPaths)
        {
            // Example: "C:\build\..." trims to "C:\build", and its manifest is expected at
            // "C:\build.manifest.json". syncFilePaths and buildDirectories stay index-aligned for
            // the loop below.
            String directoryPath = p4SyncPath.TrimEnd('.', Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            buildDirectories.Add(directoryPath);
            syncFilePaths.Add($"{directoryPath}.manifest.json");
        }

        //Need to sync all the manifest files first, as the build directory is usually forced sync'd.
        this.ResolveSync("Syncing build manifest files.", syncFilePaths, false, null);

        this.LogAndDisplayProgressMessage($"Running {buildValidationMode.ToString().ToLower()} build validation.");

        List<String> validationForceSyncFiles = new List<String>();
        for (Int32 i = 0; i < syncFilePaths.Count; i++)
        {
            String manifestFilePath = syncFilePaths[i];
            String buildDirectoryPath = buildDirectories[i];

            this.Log.MessageCtx("Build Validation", "Validating build directory: " + buildDirectoryPath);

            //Check the manifest file exists.
            if (!File.Exists(manifestFilePath))
            {
                // A missing or unreadable manifest skips validation of that directory but does not
                // stop the launch.
                this.Log.WarningCtx("Build Validation", "Validation skipped - Missing build manifest file: " + manifestFilePath);
                continue;
            }

            //Load the manifest.
            ManifestDocument manifest;
            try
            {
                manifest = ManifestDocument.Load(manifestFilePath);
            }
            catch (Exception ex)
            {
                this.Log.ErrorCtx("Build Validation", "Failed to load manifest: " + ex.Message);
                continue;
            }

            //Run the validation and check for any issues.
            ValidationResults validationResult;
            try
            {
                // Full mode also compares hashes. Any other mode except None only checks the files
                // against the manifest without hashing.
                Boolean useHash = buildValidationMode == BuildValidationMode.Full;
                validationResult = manifest.ValidateDirectory(buildDirectoryPath, useHash, false);
            }
            catch (Exception ex)
            {
                this.Log.ErrorCtx("Build Validation", "Error during build validation: " + ex.Message);
                continue;
            }

            //Log results.
            if (!validationResult.HasErrors()) {
                this.Log.MessageCtx("Build Validation", "Validation successful for: " + buildDirectoryPath);
                continue;
            }
            
            String problemDescriptionMessage = "Build issues detected:";

            if (validationResult.MissingFiles.Any()) {
                foreach (String missingFilePath in validationResult.MissingFiles)
                {
                    this.Log.WarningCtx("Build Validation", "Missing file: " + missingFilePath);
                }

                problemDescriptionMessage += $" {validationResult.MissingFiles.Count} file(s) are missing.";
            }

            if (validationResult.CorruptFiles.Any()) {
                foreach (String corruptFilePath in validationResult.CorruptFiles)
                {
                    this.Log.WarningCtx("Build Validation", "Corrupt file: " + corruptFilePath);
                }

                problemDescriptionMessage += $" {validationResult.CorruptFiles.Count} file(s) are corrupt.";
            }

            this.Log.WarningCtx("Build Validation", problemDescriptionMessage);

            Int32 issueCount = validationResult.MissingFiles.Count + validationResult.CorruptFiles.Count;
            // With more than 10 missing or corrupt files, the whole directory is force-synced as
            // "<dir>\..." instead of each file. For example, 12 issues lead to one recursive path,
            // and 3 issues lead to 3 file paths.
            if (issueCount > 10)
            {
                validationForceSyncFiles.Add(Path.Combine(buildDirectoryPath, "..."));
            }
            else
            {
                validationForceSyncFiles.AddRange(validationResult.MissingFiles);
                validationForceSyncFiles.AddRange(validationResult.CorruptFiles);
            }
        }

        if (validationForceSyncFiles.Any())
        {
            this.Log.WarningCtx("Build Validation", $"Force syncing {validationForceSyncFiles.Count} path(s) to resolve build issues.");
            this.ResolveSync("Force syncing build.", validationForceSyncFiles, true, syncLog);
        }
    }

    /// <summary>
    /// Validates the configuration contains all the required information.
    /// </summary>
    /// <param name="launcherConfig">
    /// Pre-loaded launcher configuration to validate.
    /// </param>
    protected virtual void ValidateConfiguration(Configuration launcherConfig)
    {
        if (launcherConfig == null)
        {
            throw new ConfigurationException("Configuration file was not loaded correctly. Contact technical art for support.");
        }
        
        // Both the executable path and the root directory are required. Without them, no process
        // or sync paths can be built.
        if (String.IsNullOrEmpty(launcherConfig.Build?.ExecutableFilePath)
            || String.IsNullOrEmpty(launcherConfig.Build?.RootDirectoryPath))
        {
            throw new ConfigurationException("Missing critical information from configuration file. Contact technical art for support.");
        }
    }

    #endregion // Virtual Methods

    #region Private Methods

    /// <summary>
    /// Removes double quotes from a value so that it cannot break out of a quoted command line argument.
    /// </summary>
    private static String StripQuotes(String value)
    {
        return value?.Replace("\"", String.Empty);
    }

    /// <summary>
    /// Ensures the current RDP session is disconnected (locked).
    /// </summary>
    /// <returns>
    /// True if the session was disconnected successfully; otherwise false.
    /// </returns>
    /// <remarks>
    /// This method uses the given algorithm to identify and disconnect the current RDP session:
    /// 1. Run ``qwinsta.exe``.
    /// 2. Find the row with the ``>`` symbol.
    /// 3. Elevate and run ``tscon.exe``.
    /// </remarks>
    private Boolean EnsureRdpSessionDisconnected()
    {
        if (this.UiService != null)
        {
            String title = "RDP session detected";
            String message = "The RDP session will be disconnected before "
                + this.AppFriendlyName
                + " is launched to ensure stability. Please wait a few minutes for "
                + this.AppFriendlyName + " to launch and then reconnect.";
            // The dialog preselects cancel, so letting it time out stops the launch.
            Boolean continueLaunch = this.UiService.ShowConfirmContinueDialogTimed(
                message: message,
                title: title,
                timeout: TimeSpan.FromSeconds(9),
                preselectCancel: true,
                okText: "Continue",
                cancelText: "Stop");
            if (!continueLaunch)
            {
                throw new LaunchCancelledException("Remote Desktop connection detected. User decided to stop launch process.");
            }
        }

        this.LogAndDisplayProgressMessage("Attempting to close RDP session.");

        //Get qwinsta app.
        String qwinstaAppPath = Path.Combine(Environment.SystemDirectory, "qwinsta.exe");
        if (!File.Exists(qwinstaAppPath))
        {
            this.Log.ErrorCtx(
                "RDP Disconnect",
                $"Required program could not be found ({qwinstaAppPath}).");
            return false;
        }

        //Start session info process.
        Process sessionInfoProcess = Process.Start(new ProcessStartInfo(qwinstaAppPath)
        {
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        });
        if (sessionInfoProcess == null)
        {
            this.Log.ErrorCtx(
                "RDP Disconnect",
                $"qwinsta failed to start. ({qwinstaAppPath}).");
            return false;
        }

        //Get and check output.
        String sessionOutput = sessionInfoProcess.StandardOutput.ReadToEnd();
        sessionInfoProcess.WaitForExit();
        if (sessionInfoProcess.ExitCode != 0)
        {
            this.Log.ErrorCtx(
                "RDP Disconnect",
                $"qwinsta exited with error code {sessionInfoProcess.ExitCode} ({qwinstaAppPath}).");
            return false;
        }

        if (String.IsNullOrEmpty(sessionOutput))
        {
            this.Log.ErrorCtx(
                "RDP Disconnect",
                $"qwinsta output is empty ({qwinstaAppPath}).");
            return false;
        }

        this.Log.MessageCtx("RDP Disconnect", $"qwinsta output:\n{sessionOutput}");

        //Find current session ID in output.
        Match matchCurrentSession = Regex.Match(sessionOutput, @"^>(\S*)\s+\S+\s+(\d+)\s+(\S+)", RegexOptions.Multiline);
        if (!matchCurrentSession.Success)
        {
            this.Log.ErrorCtx("RDP Disconnect", "Failed to parse info for the RDP session that owns this process from qwinsta output.");
            return false;
        }

        String sessionName = matchCurrentSession.Groups[1].Value;
        String sessionId = matchCurrentSession.Groups[2].Value;
        String sessionState = matchCurrentSession.Groups[3].Value;
        this.Log.MessageCtx("RDP Disconnect", $"Process is owned by RDP session: name=\"{sessionName}\", ID=\"{sessionId}\", state=\"{sessionState}\"");

        //Get tscon app.
        String tsconAppPath = Path.Combine(Environment.SystemDirectory, "tscon.exe");
        if (!File.Exists(tsconAppPath))
        {
            this.Log.ErrorCtx(
                "RDP Disconnect",
                $"Required program could not be found ({tsconAppPath}).");

            return false;
        }

        //Start elevated session disconnect process.
        Process sessionDisconnect = Process.Start(new ProcessStartInfo(tsconAppPath, $"{sessionId} /dest:console")
        {
            CreateNoWindow = true,
            UseShellExecute = true,
            Verb = "runas",
        });
        if (sessionDisconnect == null)
        {
            this.Log.ErrorCtx(
                "RDP Disconnect",
                $"tscon failed to start. ({tsconAppPath}).");
            return false;
        }

        sessionDisconnect.WaitForExit();
        if (sessionDisconnect.ExitCode != 0)
        {
            this.Log.ErrorCtx(
                "RDP Disconnect",
                $"tscon.exe exited with error code {sessionDisconnect.ExitCode}.");
            return false;
        }

        this.Log.MessageCtx("RDP Disconnect", $"RDP session {sessionName} with ID [{sessionId}] was closed successfully.");
        return true;
    }

    /// <summary>
    /// 
    /// </summary>
    private void FinalizePopulateSessionTask()
    {
        if (this._populateSessionTask == null)
        {
            return;
        }

        try
        {
            this._populateSessionTask.Wait();
        }
        catch (Exception ex)
        {
            this.Log.Warning("Error while gathering system information: " + ex.Message);
            // Wait wraps task faults in an AggregateException, so each inner message is logged as
            // well.
            if (ex is AggregateException ae)
            {
                foreach (Exception ie in ae.Flatten().InnerExceptions)
                {
                    this.Log.Warning(ie.Message);
                }
            }
        }
        
        // Clearing the task makes a second call a no-op. This is called both from PostExit and
        // from the finally block in Run.
        this._populateSessionTask = null;
    }

    /// <summary>
    /// Launches the sub-process and performs any launch lifecycle events (showing splash screen, destroying etc.).
    /// </summary>
    /// <exception cref="LaunchException">
    /// When the sub-process fails to launch.
    /// </exception>
    private void Launch()
    {
        this.LogAndDisplayProgressMessage("Launching - please wait.");

        Boolean processStartResult;
        if (this.ProcessRedirectConsole)
        {
            processStartResult = this.Process.StartWithRedirection(
                this.HandleStandardOutMessage,
                this.HandleStandardErrorMessage,
                false);
        }
        else
        {
            processStartResult = this.Process.Start();
        }

        if (!processStartResult)
        {
            throw new LaunchException($"{this.Process.StartInfo.FileName} failed to start.");
        }
        
        // Error records for this executable and PID are forwarded to the launcher log while the
        // process runs. The forwarder is disabled and disposed at the end of Run.
        EventLogErrorQuery query = SystemUtilities.GetEventLogErrorQuery(Path.GetFileName(this.Process.StartInfo.FileName), this.Process.Id, null);
        this._eventLogForwarder = new EventLogForwarder(query, this.Log);

        // AppStartTime bounds the event log search in PostExit to this process run.
        this.AppStartTime = this.Process.StartTime;
        this.Log.Message($"{this.Process.StartInfo.FileName} started successfully.");
        this.Log.Message($"PID: {this.Process.Id}");

        if (!String.IsNullOrEmpty(this.Process.StartInfo.Arguments))
        {
            this.Log.Message("Arguments: " + this.Process.StartInfo.Arguments);
        }

        this.UiService?.ProcessCancellation();

        // This is done to stop us from detecting the splash screen. There will be an issue if it still rain though. Just a quick fix
        Boolean mainWindowAppeared = false;
        // Without WaitForWindow, startup is always recorded as successful.
        if (this.Parameters.WaitForWindow)
        {
            while (!this.Process.HasExited)
            {
                this.Process.Refresh();

                // This will get a handle ito a window of any size we could actually compare to the splash handle if we desire.
                mainWindowAppeared = (this.Process.GetVisibleWindowHandles()
                                          .FirstOrDefault() !=
                                      IntPtr.Zero || this.Process.MainWindowHandle != IntPtr.Zero);
                if (mainWindowAppeared)
                {
                    break;
                }

                Thread.Sleep(250);
                this.UiService?.ProcessCancellation();
            }
        }

        this.DbSessionInfo.TimeLaunchCompleted = DateTime.UtcNow;
        this.DbSessionInfo.AppStartupSuccessful = !this.Parameters.WaitForWindow || mainWindowAppeared;

        this.LaunchCompleted?.Invoke(this, this.Parameters);
    }
    
    /// <summary>
    /// Parses the configuration and ensures the correct configuration components are selected.
    /// </summary>
    private void ParseConfiguration()
    {
        Configuration launcherConfig = this.LoadConfiguration();
        this.ValidateConfiguration(launcherConfig);

        //Get updated launcher parameters from UI service to check profile overrides etc.
        if (this.UiService != null)
        {
            // The dialog may return new Parameters. The override IDs below are read from what it
            // returns.
            this.Parameters = this.UiService.ShowDevOptionsDialog(launcherConfig, this.Parameters);
        }

        //Allow the configuration data to resolve the configuration components.
        String activeProfileId = launcherConfig.ActiveProfileId;
        if (!String.IsNullOrEmpty(this.Parameters.ProfileIdOverride))
        {
            activeProfileId = this.Parameters.ProfileIdOverride;
        }
        // Matching ignores case. If several profiles share an ID, the last match wins, and the
        // same holds for build majors and minors.
        foreach (ConfigurationProfile selectableProfile in launcherConfig.SelectableProfiles)
        {
            if (String.Equals(selectableProfile.Id, activeProfileId, StringComparison.OrdinalIgnoreCase))
            {
                launcherConfig.ActiveProfile = selectableProfile;
            }
        }

        if (launcherConfig.ActiveProfile == null)
        {
            throw new ConfigurationException($"Failed to resolve the requested profile [{activeProfileId}]");
        }

        String buildMajorId = launcherConfig.ActiveProfile.ResolveActiveBuildMajorId();
        if (!String.IsNullOrEmpty(this.Parameters.BuildMajorIdOverride))
        {
            buildMajorId = this.Parameters.BuildMajorIdOverride;
        }
        foreach (ConfigurationBuildMajor buildMajor in launcherConfig.BuildMajorList)
        {
            if (String.Equals(buildMajor.Id, buildMajorId, StringComparison.OrdinalIgnoreCase))
            {
                launcherConfig.ActiveBuildMajor = buildMajor;
            }
        }

        if (launcherConfig.ActiveBuildMajor == null)
        {
            throw new ConfigurationException($"Failed to resolve the requested major build [{buildMajorId}]");
        }

        String buildMinorId = launcherConfig.ActiveProfile.ResolveActiveBuildMinorId();
        if (!String.IsNullOrEmpty(this.Parameters.BuildMinorIdOverride))
        {
            buildMinorId = this.Parameters.BuildMinorIdOverride;
        }
        // The minor build is looked up only inside the chosen major, so its ID needs to be unique
        // only within that major.
        foreach (ConfigurationBuildMinor buildMinor in launcherConfig.ActiveBuildMajor.BuildMinorList)
        {
            if (String.Equals(buildMinor.Id, buildMinorId, StringComparison.OrdinalIgnoreCase))
            {
                launcherConfig.ActiveBuildMinor = buildMinor;
            }
        }

        if (launcherConfig.ActiveBuildMinor == null)
        {
            throw new ConfigurationException($"Failed to resolve the requested minor build [{buildMinorId}] for major build [{launcherConfig.ActiveBuildMajor.Id}]");
        }

        //Notify the interested parties that the configuration was successfully loaded and resolved.
        this.ConfigurationCompleted?.Invoke(this, launcherConfig);

        //NOTE: The order of this assignment is very important.
        this.LauncherConfig = launcherConfig;

        //Assign tokenizer.
        launcherConfig.ActiveProfile.Tokenizer = this.Tokenizer;
        // This line runs after LauncherConfig has been assigned. The first read of Tokenizer
        // builds and caches the tokenizer, and building it calls GetAdditionalTokens, which reads
        // ActiveBuildMajor, ActiveBuildMinor and Build through LauncherConfig. If this ran before
        // the assignment, those reads would dereference null. The profile and the build share the
        // same cached tokenizer instance.
        launcherConfig.Build.Tokenizer = this.Tokenizer;

        //Log core info.
        this.Log.Message("Profile: " + launcherConfig.ActiveProfile.Id);
        this.Log.Message("Major Build Version: " + launcherConfig.ActiveBuildMajor.Id);
        this.Log.Message("Minor Build Version: " + launcherConfig.ActiveBuildMinor.Id + " ("
                         + launcherConfig.ActiveBuildMinor.FriendlyName + ")");

        this.UiService?.ProcessCancellation();
    }
    
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    private async Task PopulateSessionInfoAsync()
    {
        Task<DbSystemInfo> systemInfoTask = MongoDbController.GetClientSystemInfoAsync();

        // The tools version check needs command options and a config provider. Otherwise only
        // system information is gathered.
        if (this.ToolsVersionCheckEnabled
            && this.CommandOptions != null
            && this.ConfigProvider != null)
        {
            DeploymentQueryClient deploymentQueryClient = null;
            try
            {
                deploymentQueryClient = new DeploymentQueryClient(
                    (IServer)((ServicesConfig<IDatabaseServer>)new DeploymentServiceConfig(this.CommandOptions)).DefaultServer,
                    Uri.UriSchemeNetTcp,
                    this.Log);
            }
            catch (Exception)
            {
                this.Log.Warning("Failed to initialise DeploymentQueryClient. Tools version information will not be found.");
            }

            Task<ToolsBuildVersion> getLatestToolsVersionTask = deploymentQueryClient?
                .GetLatestDeployedToolsVersionAsync(this.ConfigProvider.Config.CurrentToolsBranch.Name);

            Task<IEnumerable<SyncEntry>> machineSyncStateTask = deploymentQueryClient?.GetMachineSyncStateAsync(this.ConfigProvider.Config.HostName);
            DbToolsInfo dbLocalToolsVersion = null;
            if (machineSyncStateTask != null)
            {
                try
                {
                    // Only the sync entry for the current tools branch is used, and the branch
                    // name is matched without regard to case.
                    var localSyncEntry = (await machineSyncStateTask)?
                        .FirstOrDefault(e => String.Equals(e.Branch,
                            this.ConfigProvider.Config.CurrentToolsBranch.Name,
                            StringComparison.OrdinalIgnoreCase));
                    if (localSyncEntry != null)
                    {
                        dbLocalToolsVersion = new DbToolsInfo
                        {
                            MajorVersion = localSyncEntry.MajorVersion,
                            MinorVersion = localSyncEntry.MinorVersion
                        };
                    }
                }
                catch (Exception e)
                {
                    this.Log.Warning("Failed to find the version number of tools that are synced locally: "
                                     + (e.InnerException?.Message ?? e.Message));
                }
            }

            DbToolsInfo dbLatestToolsVersion = null;
            if (getLatestToolsVersionTask != null)
            {
                try
                {
                    ToolsBuildVersion latestToolsBuildVersion = await getLatestToolsVersionTask;
                    if (latestToolsBuildVersion != null)
                    {
                        dbLatestToolsVersion = new DbToolsInfo
                        {
                            MajorVersion = latestToolsBuildVersion.MajorVersion,
                            MinorVersion = latestToolsBuildVersion.MinorVersion,
                        };
                    }
                }
                catch (Exception e)
                {
                    this.Log.Warning("Failed to find the version number of latest tools: "
                                     + (e.InnerException?.Message ?? e.Message));
                }
            }

            if (!this.Parameters.AutomationMode
                && dbLatestToolsVersion != null
                && dbLocalToolsVersion != null)
            {
                // The tools count as out of date when either the latest major or the latest minor
                // number is greater than the local one.
                if (dbLatestToolsVersion.MajorVersion > dbLocalToolsVersion.MajorVersion
                    || dbLatestToolsVersion.MinorVersion > dbLocalToolsVersion.MinorVersion)
                {
                    String latestToolsString = $"{dbLatestToolsVersion.MajorVersion}.{dbLatestToolsVersion.MinorVersion}";
                    String localToolsString = $"{dbLocalToolsVersion.MajorVersion}.{dbLocalToolsVersion.MinorVersion}";

                    this.Log.Warning("Tools are not synced to current version: "
                        + $"Latest={latestToolsString} Synced={localToolsString}");
                    this.UiService?.ShowBalloonTip(
                        title: "Update Tools",
                        message: "You are not synced to the latest tools label.\n"
                        + $"Latest: {latestToolsString}\nSynced: {localToolsString}");
                }
            }

            // These are set only inside this block, so they stay null when the check is skipped.
            this.DbSessionInfo.ToolsVersionLatest = dbLatestToolsVersion;
            this.DbSessionInfo.ToolsVersionLocal = dbLocalToolsVersion;
        }

        DbSystemInfo dbSystemInfo = null;
        try
        {
            // The system information query started at the top runs alongside the version queries
            // and is awaited last. A failure leaves System null.
            dbSystemInfo = await systemInfoTask;
        }
        catch (Exception e)
        {
            this.Log.Warning("Failed to get system information: " + e.Message);
        }

        this.DbSessionInfo.System = dbSystemInfo;
    }

    /// <summary>
    /// Synchronises the build and dependencies of the profile.
    /// </summary>
    private void SyncBuildAndDependencies()
    {
        if (!this.Parameters.PerforceEnabled)
        {
            return;
        }
        
        this.LogAndDisplayProgressMessage("Checking P4 workspace mappings.");

        //Confirm all the required paths are listed in the p4 mappings.
        Regex p4DepotPathRegex = new Regex(@"^\/\/\w+\/\.\.\.$", RegexOptions.Compiled);
        HashSet<String> requiredP4Depots = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
        // //applications/... is always required, whatever the profile lists. The ignore-case set
        // drops duplicates that differ only in case.
        requiredP4Depots.Add("//applications/...");

        foreach (String p4DepotPath in this.ActiveProfile.ResolveRequiredP4Depots())
        {
            if (String.IsNullOrWhiteSpace(p4DepotPath))
            {
                continue;
            }

            String cleanDepotPath = p4DepotPath.Trim();
            if (!p4DepotPathRegex.IsMatch(cleanDepotPath))
            {
                this.Log.Warning($"Required Perforce depot path [{cleanDepotPath}] does not match the expected format and will be skipped. Expected form is: //<depotname>/...");
                continue;
            }

            requiredP4Depots.Add(cleanDepotPath);
        }

        using (P4 p4 = P4Connect(this.PerforceRootDir, this.Log))
        {
            #region P4 Client Config Update

            try
            {
                //Fetch current client specification.
                P4Form workspace = p4.Fetch_Form("workspace");
                String clientName = workspace.Fields["Client"];
                List<String> clientViews = workspace.ArrayFields["View"].ToList();
                
                //Add missing views.
                Boolean requireSave = false;
                foreach (String requiredP4Depot in requiredP4Depots)
                {
                    this.Log.Message($"Checking [{requiredP4Depot}] depot is mapped to the current workspace.");
                    // Example: "//art/..." with client "ws1" becomes "//art/... //ws1/art/...".
                    // Only an exact view line counts as already mapped.
                    String depotMapping = $"{requiredP4Depot} //{clientName}/{requiredP4Depot.TrimStart('/')}";
                    
                    //Depot already mapped?
                    if (clientViews.Contains(depotMapping)) 
                    {
                        continue;
                    }

                    clientViews.Add(depotMapping);
                    requireSave = true;
                }
                
                //Push changes.
                if (requireSave)
                {
                    workspace.ArrayFields["View"] = clientViews.ToArray();
                    P4UnParsedRecordSet saveResult = p4.Save_Form(workspace);
                    
                    if (saveResult.HasErrors())
                    {
                        throw new Exception(saveResult.ErrorMessage);
                    }
                }
            }
            catch (Exception e)
            {
                this.Log.Error(e.Message);
                throw new InitializationException("Failed to map all required depots to user's workspace. See previous errors in log for more details. Contact technical art for support.");
            }

            #endregion // P4 Client Confirig Update
        }

        // Every sync and the validation force-sync write to this log. The statistics target lets
        // the errors and warnings from all of them decide the outcome below.
        IUniversalLog syncLog = LogFactory.CreateUniversalLog("Sync log", true);
        StatisticsTarget syncLogStats = new StatisticsTarget();
        syncLog.AttachTarget(syncLogStats);
        
        IReadOnlyCollection<String> buildSyncPaths = this.GetBuildSyncPaths();

        //Sync the build data from perforce.
        this.ResolveSync("Syncing build.", buildSyncPaths, false, syncLog);
        
        //NOTE: It may be possible for genuine issues to make this launcher differ from the more up-to-date build. We
        //may want to allow the user to set a config setting or environment variable to disable this behaviour.
        this.ValidateBuild(buildSyncPaths, syncLog, this.Parameters.BuildValidationMode);

        this.ResolveSync("Syncing dependencies.", this.ActiveProfile.ResolveDependencySyncList(), false, syncLog);
        
        // Any sync error stops the launch. Warnings only ask the user, and continue without asking
        // when there is no UI.
        if (syncLogStats.HasErrors)
        {
            throw new SyncException("Errors occurred during sync of build and/or dependencies. See earlier errors in log for more information.");
        }
        
        if (syncLogStats.HasWarnings)
        {
            String messageContent = "Some warnings occurred during sync. Would you like to continue booting "
                                    + this.AppFriendlyName + ". In most instances it is wise to clear the warnings - they may cause problems. Contact technical art for support if you are unsure.";
            Boolean continueBoot = true;
            if (this.UiService != null)
            {
                continueBoot = this.UiService.ShowConfirmContinueDialogTimed(
                    message: messageContent,
                    title: "Warnings",
                    timeout: TimeSpan.FromSeconds(15),
                    preselectCancel: true,
                    okText: "Continue",
                    cancelText: "Show Log");
            }

            if (!continueBoot)
            {
                throw new SyncException("Some warnings occurred during sync of build and/or dependencies and launch was stopped at the request of the user.");
            }
        }
    }

    #endregion // Private Methods

    #region Events
    
    /// <summary>
    /// 
    /// </summary>
    public event EventHandler<Configuration> ConfigurationCompleted;

    /// <summary>
    /// 
    /// </summary>
    public event EventHandler<LauncherParameters> LaunchCompleted;

    #endregion // Events
} // LauncherBase
} // LORVIVIO.TechArt.Launcher
