using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor.Telemetry;
using LORVIVIO.TechArt.Applications;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Data.Generic;
using LORVIVIO.TechArt.Extensions;
using LORVIVIO.TechArt.Interop.Microsoft.Utilities;
using LORVIVIO.TechArt.Interop.Perforce;
using LORVIVIO.TechArt.Telemetry;
using TelemetryClientFactory = LORVIVIO.TechArt.Telemetry.TelemetryClientFactory;
using LORVIVIO.TechArt.UI.Service;
using LORVIVIO.TechArt.UI.Utilities;
using LORVIVIO.TechArt.UI.Windows;
using LORVIVIO.TechArt.Utilities;

namespace LORVIVIO.TechArt.UI
{
	/// <summary>
	/// The service host is built around this application object itself, so WCF needs
	/// single-instance mode, and single concurrency means pipe calls are handled one at a time.
	/// </summary>
	[ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Single, InstanceContextMode = InstanceContextMode.Single)]
	public abstract class Application : RsApplication, IApplicationService
	{
		#region Constants
		private const string RESTART_PARENT_PROCESS_ID_ENV_KEY = "RESTART_PARENT_PROCESS_ID";
		private const string SOURCE_EXECUTABLE_DIRECTORY_PATH_ENV_KEY = "SOURCE_EXECUTABLE_DIRECTORY_PATH";
		private const string SOURCE_EXECUTABLE_FILE_PATH_ENV_KEY = "SOURCE_EXECUTABLE_FILE_PATH";
		#endregion Constants

		#region Fields
		private PerforceSession? _perforce;
		private PerforceClient? _perforceClient;
		#endregion Fields

		#region Properties
		/// <summary>
		/// TechArt telemetry client used for technical art tool logging.
		/// </summary>
		public static LORVIVIO.Telemetry.TelemetryClient? TelemetryClient { get; private set; }

		/// <summary>
		/// Gets the build time of the application assembly represented as a date-time structure.
		/// </summary>
		public DateTime BuildTime { get; }

		/// <summary>
		/// Gets the build version of the application assembly represented as a version structure.
		/// </summary>
		public Version BuildVersion { get; }

		/// <summary>
		/// Gets the configuration provider for this application.
		/// </summary>
		public IConfigProvider ConfigProvider => GetService<IConfigProvider>();

		/// <summary>
		/// Gets the execution mode this application should execute in.
		/// </summary>
		public virtual ApplicationExecutionMode ExecutionMode => ApplicationExecutionMode.SingleInstancePerProjectToolsBranch;

		/// <summary>
		/// Gets the perforce session object that is unique to the application.
		/// </summary>
		public PerforceSession Perforce
		{
			get
			{
				if (this._perforce == null)
				{
					this._perforce = this.PerforceClient.CreateSession(base.Log);
				}
				return this._perforce;
			}
		}

		/// <summary>
		/// Gets the perforce client that is unique to the application.
		/// </summary>
		public PerforceClient PerforceClient => GetService<PerforceClient>();

		public new LORVIVIO.Editor.Controls.Settings.ISettingsStore? SettingsStore => base.SettingsStore;
		#endregion Properties
		#region Properties Tooling Updating

		/// <summary>
		/// Gets a value indicating whether the application process should be initialized with an icon in the tray bar, false otherwise.
		/// </summary>
		protected virtual bool EnableTrayIcon { get; }

		protected virtual string[] UpdateDependencyDirectoryPaths { get; } = new string[0];
		protected string ExecutableDirectoryPath { get; }
		protected string ExecutableFilePath { get; }
		protected virtual string[] UpdateDependencyFilePaths { get; } = new string[0];

		/// <summary>
		/// Gets a value indicating whether the application should open a named pipe for communication.
		/// </summary>
		protected virtual bool OpenNetworkPipe { get; }

		/// <summary>
		/// Gets the amount of time to wait for the application that was updated to close before restarting the process.
		/// </summary>
		protected virtual TimeSpan RestartTimeout => TimeSpan.FromMinutes(2.0);

		/// <summary>
		/// Gets a value indicating whether the application should recursively copy the application to the temporary tools location and execute from there, as a shadow executable. The original will be moved out the way so that the original can be replaced with the Tools AutoUpdate process.
		/// </summary>
		protected virtual bool ShadowAutoUpdate { get; }

		/// <summary>
		/// Gets a value indicating whether the application should execute as a shadow executable.
		/// </summary>
		protected virtual bool ShadowExecute { get; }

		/// <summary>
		/// Gets a value indicating whether the application, as a shadow, should watch for updates within the source executable directory and prompt the user if a new version is detected.
		/// </summary>
		protected virtual bool ShadowPromptUpdate { get; }

		/// <summary>
		/// Gets a value indicating whether this application tracks telemetry back to the central telemetry structure.
		/// </summary>
		protected virtual bool TrackTelemetry => true;

		/// <summary>
		/// Gets a value indicating whether the application should check for updates on startup.
		/// </summary>
		protected virtual bool UpdateOnStartup { get; }

		/// <summary>
		/// Gets a value indicating whether this application is executing as a shadow executable.
		/// </summary>
		protected bool IsShadow { get; private set; }

		/// <summary>
		/// Gets the root shadow execution file path for all technical art tools.
		/// </summary>
		protected string RootShadowExecutionDirectoryPath { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether the universal log should be opened when the tool is complete.
		/// </summary>
		protected bool ShowLogOnShutdown { get; set; }

		/// <summary>
		/// Gets the startup time of the application.
		/// </summary>
		protected DateTime StartupTime { get; private set; }

		/// <summary>
		/// Gets or sets the tray icon for this application.
		/// </summary>
		protected TrayIcon? TrayIcon { get; set; }
		#endregion Properties Tooling Updating

		#region Properties Network Pipe
		private ServiceHost Host { get; set; }
		#endregion Properties Network Pipe

		#region Properties Instance Monitor
		private CancellationTokenSource InstanceMonitorCancellationTokenSource { get; set; }
		private Task InstanceMonitorTask { get; set; }
		#endregion Properties Instance Monitor
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="Application"/> class.
		/// </summary>
		protected Application()
		{
			// A process started by Restart carries the parent's id here, so it waits for the
			// parent to exit before taking the single-instance handle and the files.
			string restartParentProcessIdValue = Environment.GetEnvironmentVariable(RESTART_PARENT_PROCESS_ID_ENV_KEY);
			if (!String.IsNullOrEmpty(restartParentProcessIdValue))
			{
				// Any failure here is ignored and startup goes on: a value that won't parse, or a
				// parent that has already exited so the id can't be found.
				try
				{
					Process parentProcess = Process.GetProcessById(Int32.Parse(restartParentProcessIdValue));
					// Waits up to RestartTimeout, two minutes by default. If the parent is still
					// alive after that, this process exits with code 1.
					parentProcess.Wait(this.RestartTimeout);
					if (!parentProcess.HasExited)
					{
						new ThreadExceptionDialog(new InvalidOperationException("Parent process has not closed after 2 minutes so couldn't complete restart.")).ShowDialog();
						Environment.Exit(1);
					}
				}
				catch
				{
				}
			}
			Assembly asm = this.GetType().Assembly;
			// Both paths are lower-cased so the StartsWith check against the lower-cased shadow
			// root in StartupCore ignores case.
			this.ExecutableFilePath = asm.Location.ToLower();
			this.ExecutableDirectoryPath = Path.GetDirectoryName(this.ExecutableFilePath)?.ToLower();
			// Child processes started for the shadow copy and for Restart inherit this as their
			// working directory.
			Directory.SetCurrentDirectory(this.ExecutableDirectoryPath);
			this.BuildVersion = asm.GetName().Version;
			this.BuildTime = File.GetLastWriteTime(this.ExecutableFilePath);
		}
		#endregion Constructors
		#region Control Main Methods
		public override object? GetService(Type serviceType)
		{
			if ((serviceType == typeof(PerforceClient)))
			{
				// The client is created on first request and reused by every later lookup,
				// including the Perforce session.
				this._perforceClient ??= new PerforceClient(base.CommandOptions.Config, base.ProductName);
				return this._perforceClient;
			}
			return base.GetService(serviceType);
		}

		public void ReceiveMessage(String action, IData message)
		{
			this.OnMessageReceived(action, message);
		}

		public void SendMessage(String destinationProject, IData packet, String action = "")
		{
			ApplicationUtilities.SendMessage(destinationProject, packet, action);
		}

		/// <summary>
		/// Shutsdown the current command line tool.
		/// </summary>
		public void Shutdown()
		{
			this.Shutdown(0);
		}

		/// <summary>
		/// Shutsdown the current command line tool with the specified return code.
		/// </summary>
		/// <param name="exitCode">
		/// The return code for the current process.
		/// </param>
		public void Shutdown(int exitCode)
		{
			Environment.ExitCode = exitCode;
			Dispatcher.Invoke(this.ForceExit);
		}
		#endregion Control Main Methods

		#region Overrides
		protected override void HandleOnExiting(string persistentDirectory)
		{
			this.InstanceMonitorStop();
			this.Host?.Close();
			TelemetryClient?.TrackApplicationExit();
			TelemetryClient?.Flush();

			// A shadow executable cleans up its own copy once the machine restarts.
			if (this.IsShadow)
			{
				// Running files can't be deleted now, so each file is marked for delete on reboot.
				// The directory is added last so it is removed after its contents.
				List<string> filePaths = Directory.GetFiles(this.ExecutableDirectoryPath, "*", SearchOption.AllDirectories).ToList();
				filePaths.Add(this.ExecutableDirectoryPath);
				foreach (string filePath in filePaths)
				{
					if (!Win32Utilities.MoveFileEx(filePath, null, Win32Utilities.MoveFileFlags.DelayUntilReboot))
					{
						Log.Error("Failed to mark file path for delete [" + filePath + "]");
					}
				}
			}

			if (this.ShowLogOnShutdown)
			{
				LogFactory.FlushApplicationLog();
				LoggingUtilities.ShowInUniversalLogViewer(base.CommandOptions.Config, new string[] { LogFactory.ApplicationLogFilename });
			}

			this.TrayIcon?.Dispose();
			base.HandleOnExiting(persistentDirectory);
		}

		/// <summary>
		/// Reads the command line through <see cref="InitialiseCommandOptions"/>, so a derived
		/// application can take out arguments of its own before they are parsed.
		/// </summary>
		public override bool SetStartArguments(string[] arguments)
		{
			if (!base.SetStartArguments(arguments))
			{
				return false;
			}

			base.CommandOptions = this.InitialiseCommandOptions(this.GetStartArguments());
			return true;
		}

		/// <summary>
		/// Builds the command options from the start arguments and the registered options.
		/// </summary>
		protected virtual CommandOptions InitialiseCommandOptions(string[] arguments)
		{
			return new CommandOptions(arguments, this.GetRegisteredOptions(), false);
		}

		protected override void StartupCore(StartupEventArgs startupEventArgs)
		{
			Log?.Profile("Startup Core");
			this.StartupTime = DateTime.UtcNow;
			// Started before any shadow hand-off, so a second launch exits before it copies
			// anything.
			this.InstanceMonitorStart();
			this.RootShadowExecutionDirectoryPath = Path.Combine(base.CommandOptions.Config.TechArtTempDirectory(), "shadow_executables");
			this.IsShadow = this.ExecutableFilePath.StartsWith(this.RootShadowExecutionDirectoryPath.ToLower());
			if (this.UpdateOnStartup && !this.IsShadow)
			{
				this.CheckForUpdates();
			}

			if (this.IsShadow)
			{
				// A shadow needs both variables set by the launching process. Restart uses the
				// file path to relaunch the source executable.
				if (Environment.GetEnvironmentVariable(SOURCE_EXECUTABLE_FILE_PATH_ENV_KEY) == null ||
					Environment.GetEnvironmentVariable(SOURCE_EXECUTABLE_DIRECTORY_PATH_ENV_KEY) == null)
				{
					new ThreadExceptionDialog(new InvalidOperationException("This is a shadow executable and should not be run directly. Application will exit.")).ShowDialog();
					Environment.Exit(1);
				}
			}
			else if (this.ShadowExecute && !Debugger.IsAttached)
			{
				Log.Message("Set to shadow execute. Copying to temporary tools location and executing from new location.");
				// The session guid gives each launch its own shadow directory, so running shadows
				// never share files.
				string shadowDirectoryPath = Path.Combine(this.RootShadowExecutionDirectoryPath, base.ProductName, base.ApplicationSessionGuid.ToString());
				PathUtilities.CopyDirectory(this.ExecutableDirectoryPath, shadowDirectoryPath, "*", SearchOption.AllDirectories, false, (ILog)null);
				string shadowExecutableFilePath = Path.Combine(shadowDirectoryPath, Path.GetFileName(this.ExecutableFilePath));

				ProcessStartInfo startInfo =
					new ProcessStartInfo
					{
						FileName = shadowExecutableFilePath,
						Arguments = JoinCommandLineArguments(Environment.GetCommandLineArgs().Skip(1)),
						WorkingDirectory = Environment.CurrentDirectory,
						UseShellExecute = false
					};
				startInfo.EnvironmentVariables[SOURCE_EXECUTABLE_FILE_PATH_ENV_KEY] = this.ExecutableFilePath;
				startInfo.EnvironmentVariables[SOURCE_EXECUTABLE_DIRECTORY_PATH_ENV_KEY] = this.ExecutableDirectoryPath;
				Log?.ProfileEnd();
				Process.Start(startInfo);
				// Exits with a code other than 0 so a caller can tell a hand-off to the shadow
				// from a normal exit.
				Environment.Exit(0x40000000);
			}

			// A debug build run without a debugger always gets a tray icon, because the warning
			// balloon further down depends on TrayIcon being set.
			bool isDebugWithoutDebugger = BuildUtilities.IsDebug && !Debugger.IsAttached;
			if (this.EnableTrayIcon || isDebugWithoutDebugger)
			{
				SystemTrayUtilities.RefreshIcons();
				this.TrayIcon = new TrayIcon();
			}

			if (this.IsShadow)
			{
				if (this.ShadowAutoUpdate || this.ShadowPromptUpdate)
				{
					this.WatchForSourceUpdates();
				}
			}

			if (this.TrackTelemetry)
			{
				TelemetryClient = TelemetryClientFactory.CreateStandaloneAppTelemetryClient(base.CommandOptions.Config);
				TelemetryClient.TrackApplicationStarted();
			}

			if (this.OpenNetworkPipe)
			{
				// Passing this instance requires InstanceContextMode.Single on the class. The
				// endpoint name is the product name, so that name must be unique per machine.
				this.Host = new ServiceHost(this);
				this.Host.AddServiceEndpoint(typeof(IApplicationService), new NetNamedPipeBinding(), "net.pipe://localhost/" + base.ProductName);
				// Every concrete IData type a caller may send must be registered as a known type,
				// or WCF can't deserialize it.
				Type[] knownTypes = this.GetAllExpectedMessageTypes();
				this.Host.Description.Endpoints.ForEach(endpoint =>
					endpoint.Contract.Operations.ForEach(operation => operation.KnownTypes.AddRange(knownTypes)));
				this.Host.Open();
			}

			base.StartupCore(startupEventArgs);

			if (isDebugWithoutDebugger)
			{
				this.TrayIcon.ShowBalloonTip("Warning", "Debug Version of " + base.ProductName + " is being run.", BalloonIcon.Warning);
				this.MainWindow.Title = "Debug - " + this.MainWindow.Title;
			}

			if (this.IsShadow)
			{
				// Files are opened allowing only read sharing, so other processes can't change or
				// delete the running copy.
				FileUtilities.Lock(Directory.GetFiles(this.ExecutableDirectoryPath), FileShare.Read);
				if (this.MainWindow != null)
				{
					WindowUtilities.RemovePinToTaskBarOption(this.MainWindow);
				}
			}

			Log?.ProfileEnd();
		}
		#endregion Overrides

		#region Methods Tooling Updating
		/// <summary>
		/// Determines whether the files at the specified location are on latest in perforce.
		/// </summary>
		/// <param name="fileArgs">The perforce file paths to check.</param>
		/// <returns>True if any of the files are not on latest.</returns>
		protected bool CheckNeedsUpdate(List<string> fileArgs)
		{
			bool needsUpdate = false;
			// The delegate writes the captured needsUpdate. The result is only correct if
			// StartIndeterminate returns after the work has finished.
			ProgressWindow.StartIndeterminate(
				null,
				"Auto Update",
				() =>
				{
					Perforce.Log = LogFactory.ApplicationLog;
					needsUpdate = !this.Perforce.OnLatest(fileArgs);
				},
				"Checking if you have the latest version..",
				TimeSpan.FromMilliseconds(500),
				null);
			return needsUpdate;
		}

		/// <summary>
		/// Gets the data types that may be received as messages.
		/// </summary>
		protected virtual Type[] GetAllExpectedMessageTypes()
		{
			return new Type[]
			{
				typeof(BooleanData),
				typeof(ByteData),
				typeof(ByteListData),
				typeof(ColorData),
				typeof(ColorListData),
				typeof(DateTimeData),
				typeof(GuidData),
				typeof(GuidListData),
				typeof(Int32Data),
				typeof(Int32ListData),
				typeof(ListData),
				typeof(SingleData),
				typeof(SingleListData),
				typeof(StringData),
				typeof(StringKeyStringValueDictionaryData),
				typeof(StringListData),
				typeof(UInt32Data),
				typeof(UInt32ListData),
				typeof(Vector2Data),
				typeof(Vector2ListData),
				typeof(Vector3Data),
				typeof(Vector3ListData),
			};
		}

		protected virtual void OnMessageReceived(String action, IData message)
		{
		}

		/// <summary>
		/// Restarts the current application.
		/// </summary>
		protected virtual void Restart()
		{
			Log.Message("Restarting application.");
			InstanceMonitorStop();
			TrayIcon?.Dispose();

			ProcessStartInfo startInfo =
				new ProcessStartInfo
				{
					Arguments = JoinCommandLineArguments(Environment.GetCommandLineArgs().Skip(1)),
					WorkingDirectory = Environment.CurrentDirectory,
					UseShellExecute = false,
					FileName = this.ExecutableFilePath
				};

			// Check if we are a shadow, if we are then we need to use the source executable not the current executable directory that we are watching as running the shadow will lock that directory.
			// The original source executable will be moved out of the way when this shadow process was started so it doesn't matter that
			// we targeting the original executable that has actually been deleted (we also can't even get the path to it easily, so no point).
			if (IsShadow)
			{
				Log.Message("Application is executing as a shadow. Targeting source executable file path.");
				String sourceExecutableFilePath = Environment.GetEnvironmentVariable(SOURCE_EXECUTABLE_FILE_PATH_ENV_KEY);
				if (null == sourceExecutableFilePath)
				{
					Log.Error("SOURCE_EXECUTABLE_FILE_PATH_ENV_KEY env value is null, unable to restart.");
					Shutdown(1);
					return;
				}

				startInfo.FileName = sourceExecutableFilePath;
				startInfo.EnvironmentVariables.Remove(SOURCE_EXECUTABLE_FILE_PATH_ENV_KEY);
				startInfo.EnvironmentVariables.Remove(SOURCE_EXECUTABLE_DIRECTORY_PATH_ENV_KEY);
			}
			Log.Message("Target executable file path [" + startInfo.FileName + "].");

			Process currentProcess = Process.GetCurrentProcess();
			// This is required as we don't want to wait for this process to close, as this uses different process threading to wait
			// there is a chance that this process doesn't finish before the started one, that might mean .wait is true if we force wait.
			// To get round this we wait after the process has closed if necessary to check that the process has closed before ending this process.
			startInfo.EnvironmentVariables[RESTART_PARENT_PROCESS_ID_ENV_KEY] = String.Format("{0}", currentProcess.Id);
			Process.Start(startInfo);

			// This process will be shutdown, but the restarted one will know to wait for it to finish before it actually starts up.
			this.Shutdown(LORVIVIO.Base.OS.ExitCode.Restart);
		}

		private static string JoinCommandLineArguments(IEnumerable<string> arguments)
		{
			return String.Join(" ", arguments.Select(argument =>
			{
				if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
				{
					return argument;
				}
				StringBuilder builder = new StringBuilder("\"");
				int backslashes = 0;
				foreach (char c in argument)
				{
					if (c == '\\')
					{
						backslashes++;
						continue;
					}
					builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
					backslashes = 0;
					builder.Append(c);
				}
				builder.Append('\\', backslashes * 2).Append('"');
				return builder.ToString();
			}));
		}

		private void CheckForUpdates()
		{
			if (!UpdateDependencyDirectoryPaths.Any() && !UpdateDependencyFilePaths.Any())
			{
				return;
			}

			Tokenizer tokenizer = new Tokenizer(base.CommandOptions);
			List<String> filePaths = new List<string>();
			// The trailing "..." is the Perforce wildcard for every file below the directory.
			filePaths.AddRange(UpdateDependencyDirectoryPaths.Select(path => tokenizer.Detokenize(Path.Combine(path, "..."))));
			filePaths.AddRange(UpdateDependencyFilePaths.Select(path => tokenizer.Detokenize(path)));

			// Explicitly shut down after windows close (the MainWindow has been set but is unloaded)
			// but we want to check for updates dialog check now because the window lifetime matter.
			ShutdownMode defaultShutdownMode = ShutdownMode;
			// Switched to explicit shutdown so that closing the progress window and message box
			// doesn't end the application. It is restored on every path that returns normally.
			this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
			if (!CheckNeedsUpdate(filePaths))
			{
				this.ShutdownMode = defaultShutdownMode;
				return;
			}

			String message = "There is a new version available of " + this.ProductName + ", do you want to sync it?\n\nWill sync the following paths:\n" + String.Join("\n", filePaths);
			MessageBoxResult result = RsMessageBox.Show(
				null,
				message,
				"Auto Update",
				MessageBoxButton.YesNoCancel,
				MessageBoxImage.Question,
				MessageBoxResult.Yes,
				TimeSpan.FromSeconds(30));
			switch (result)
			{
				// No answer or Cancel ends the process here without running the tool.
				case MessageBoxResult.None:
				case MessageBoxResult.Cancel:
					Environment.Exit(0);
					break;
				case MessageBoxResult.OK:
				case MessageBoxResult.Yes:

					// Always sync managed directory so that we are able to use the correct AutoUpdate executable
					// and it will also check if we are on latest for us so no harm.
					String managedPerforcePath = String.Concat(ApplicationsDirectory.ManagedSync.GetDirectoryPath(base.CommandOptions.Config), @"\...");
					if (CheckNeedsUpdate(new List<string>{managedPerforcePath}))
					{
						Perforce.Sync(managedPerforcePath);
					}

					String autoUpdateExecutableFilePath =
						ApplicationsDirectory.ManagedSync.GetExecutableFilePath(base.CommandOptions.Config);
					if (!File.Exists(autoUpdateExecutableFilePath))
					{
						throw new FileNotFoundException("Failed to find " + autoUpdateExecutableFilePath);
					}

					ProcessStartInfo startInfo =
						new ProcessStartInfo
						{
							FileName = autoUpdateExecutableFilePath,
							UseShellExecute = true,
						};

					// The AutoUpdate process relaunches our executable unless we are debugging; when debugging
					// we wait for it instead so that the debugger stays attached to this process.
					if (!Debugger.IsAttached)
					{
						startInfo.Arguments = "--launch \"" + ExecutableFilePath + "\"";
						String[] arguments = Environment.GetCommandLineArgs().Skip(1).ToArray();
						if (arguments.Any())
						{
							// Arguments containing spaces are quoted so the relaunched process
							// splits them the same way, for example my file becomes "my file".
							for (int i = 0; i < arguments.Length; i++)
							{
								if (arguments[i].Contains(" ") && !arguments[i].StartsWith("\""))
								{
									arguments[i] = "\"" + arguments[i] + "\"";
								}
							}
							// Base64 keeps the spaces and quotes of the joined arguments from
							// mixing with the updater's own arguments.
							String launchArgs = Base64Utilities.Encode(String.Join(" ", arguments));
							startInfo.Arguments += " --launch_args " + launchArgs;
						}
					}
					startInfo.Arguments += " " + String.Join(" ", filePaths);

					// Without a debugger this process exits and the updater relaunches it. Under a
					// debugger it waits for the updater and then carries on running.
					Process process = Process.Start(startInfo);
					if (!Debugger.IsAttached)
					{
						Environment.Exit(0);
					}
					else
					{
						process.Wait();
					}
					break;
				default:
					// We continue if you don't want to update and hope that you know what you are doing.
					break;
			}
			// Restore the shutdown mode
			this.ShutdownMode = defaultShutdownMode;
		}
		#endregion Methods Tooling Updating
		#region Methods Instance Monitor
		private void InstanceMonitorStart()
		{
			this.InstanceMonitorCancellationTokenSource = new CancellationTokenSource();
			this.InstanceMonitorTask = Task.Run(() =>
			{
				// The name sets the scope of "one copy". For example, the same product on two
				// projects may run side by side only in the per-project modes.
				string synchronizationObjectName =
					this.ExecutionMode switch
					{
						ApplicationExecutionMode.SingleInstance =>
							this.ProductName,
						ApplicationExecutionMode.SingleInstancePerProject =>
							this.ProductName + "-" + base.CommandOptions.Project.Name,
						ApplicationExecutionMode.SingleInstancePerProjectToolsBranch =>
							this.ProductName + "-" + base.CommandOptions.Project.Name + "-" + base.CommandOptions.Config.CurrentToolsBranch.Name,
						_ => null
					};

				// Any other mode has no name, so multiple instances are allowed and the task ends
				// at once.
				if (synchronizationObjectName == null)
				{
					return;
				}

				using EventWaitHandle exclusiveWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, synchronizationObjectName.ToUpper(), out bool createdNewFlag);
				// Another instance already owns the event. Signalling it brings that window
				// forward, then this process exits with a code of its own.
				if (!createdNewFlag)
				{
					exclusiveWaitHandle.Set();
					Environment.Exit(LORVIVIO.Base.OS.ExitCode.SingleInstanceRunning);
					return;
				}

				CancellationToken cancellationToken = this.InstanceMonitorCancellationTokenSource.Token;
				while (true)
				{
					// Wakes on a signal from a later launch or on cancellation. The event starts
					// signalled, so the first pass also switches to this window.
					WaitHandle.WaitAny(new WaitHandle[] { exclusiveWaitHandle, cancellationToken.WaitHandle });

					if (cancellationToken.IsCancellationRequested == true)
					{
						exclusiveWaitHandle.Dispose();
						return;
					}
					else
					{
						try
						{
							Win32Utilities.SwitchToWindow(Process.GetCurrentProcess().MainWindowHandle, true);
						}
						catch
						{
							// This will get thrown in console environments
						}
					}
				}
			});
		}

		/// <summary>
		/// Wait blocks until the monitor task has returned. This depends on InstanceMonitorStart
		/// having run first.
		/// </summary>
		private void InstanceMonitorStop()
		{
			this.InstanceMonitorCancellationTokenSource.Cancel();
			this.InstanceMonitorTask.Wait();
		}

		private void WatchForSourceUpdates()
		{
			Tokenizer tokenizer = new Tokenizer(base.CommandOptions);
			List<String> watchedPaths = new(UpdateDependencyDirectoryPaths);
			watchedPaths.AddRange(UpdateDependencyFilePaths);
			List<FileSystemWatcher> sourceFileWatchers =
				watchedPaths.Select(path => tokenizer.Detokenize(path)).Select(detokenizedPath =>
				{
					FileSystemWatcher sourceFileWatcher;
					if (File.Exists(detokenizedPath))
					{
						sourceFileWatcher = new FileSystemWatcher
						{
							Path = Path.GetDirectoryName(detokenizedPath),
							Filter = Path.GetFileName(detokenizedPath),
							NotifyFilter = NotifyFilters.LastWrite,
						};
					}
					else
					{
						sourceFileWatcher = new FileSystemWatcher
						{
							Path = detokenizedPath,
							NotifyFilter = NotifyFilters.LastWrite,
							Filter = "*.*"
						};
					}

					return sourceFileWatcher;
				}).ToList();

			sourceFileWatchers.ForEach(w => w.Changed += async (sender, args) =>
			{
				// All watchers are turned off so a burst of change events during one sync leads to
				// a single restart or prompt.
				sourceFileWatchers.ForEach(w => w.EnableRaisingEvents = false);

				// Ensure that any delete that happened is fully finished.
				await Task.Delay(TimeSpan.FromSeconds(30));

				// Auto update restarts without asking, and the watchers stay off while this
				// process shuts down.
				if (this.ShadowAutoUpdate == true)
				{
					this.Restart();
				}
				else
				{
					Dispatcher.Invoke(() =>
					{
						MessageBoxResult result = RsMessageBox.Show(
							"New version detected of " + this.ProductName + ", do you want to restart now to get it?",
							"Auto Update",
							MessageBoxButton.YesNoCancel,
							MessageBoxImage.Question,
							MessageBoxResult.Yes,
							System.Windows.MessageBoxOptions.DefaultDesktopOnly);

						if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
						{
							this.Restart();
						}
						// Watching resumes after the prompt, so declining means the next change
						// prompts again.
						sourceFileWatchers.ForEach(w => w.EnableRaisingEvents = true);
					});
				}
			});
			sourceFileWatchers.ForEach(w => w.EnableRaisingEvents = true);
		}
		#endregion Methods Instance Monitor
	}
}
