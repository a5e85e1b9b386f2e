using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration.Sources;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Configuration.Implementation
{
	/// <summary>
	/// Configuration application class.
	/// </summary>
	internal class Application : IApplication
	{
		#region Private Members
		private readonly string _name;
		private readonly string _executablePath;
		private readonly string _defaultArguments;
		private readonly string _defaultBugOwner;
		private readonly bool _createShortcut;
		private readonly bool _shutdownRequired;
		private readonly bool _bootstrapped;
		private readonly IReadOnlyCollection<string> _urlProtocols;
		private readonly long _bugstarComponentId;
		private string _helpLink;
		#endregion // Private Members

		#region Constructor
		/// <summary>
		/// Initialise a new instance of the <see cref="Application"/> class.
		/// </summary>
		public Application(XElement applicationElem, IEnvironment environment)
		{
			// Values are read straight from the element; for override files, the caller has
			// already swapped in the replacement elements before this runs.
			_name = applicationElem.GetSubElementValue<string>("Name");

			string executablePath = applicationElem.GetSubElementValue<string>("ExecutablePath");
			// Subst expands environment tokens first; a result that is still relative is resolved
			// against the process's current directory, not the config file's.
			_executablePath = Path.GetFullPath(environment.Subst(executablePath));

			_bugstarComponentId = applicationElem.GetSubElementValue<long>("BugstarComponentId", 0);
			
			// These flags come from a "value" attribute, not from element text; a missing element
			// or attribute means false.
			_createShortcut = (applicationElem.Element("CreateShortcut") != null &&
				applicationElem.Element("CreateShortcut").GetAttributeValue<bool>("value", false));

			_defaultArguments = applicationElem.GetSubElementValue<string>("DefaultArgs", String.Empty);

			_defaultBugOwner = applicationElem.GetSubElementValue<string>("DefaultBugOwner", String.Empty);

			_shutdownRequired = (applicationElem.Element("ShutdownRequired") != null &&
				applicationElem.Element("ShutdownRequired").GetAttributeValue<bool>("value", false));

			_bootstrapped = (applicationElem.Element("Bootstrapped") != null &&
				applicationElem.Element("Bootstrapped").GetAttributeValue<bool>("value", false));

			// Add url protocols
			IList<string> urlProtocols = new Collection<string>();
			IEnumerable<XElement> urlProtocolElements = applicationElem.XPathSelectElements("UrlProtocols/Item");
			foreach (XElement urlProtocolElement in urlProtocolElements)
			{
				// Empty items are skipped, so an empty UrlProtocols list just gives an empty
				// collection.
				if (!String.IsNullOrEmpty(urlProtocolElement.Value))
				{
					urlProtocols.Add(urlProtocolElement.Value);
				}
			}
			_urlProtocols = new ReadOnlyCollection<string>(urlProtocols);

			// Add file extensions
			FileExtensions = GetFileExtensions(applicationElem, environment);

			// Get app info from appxml
			
			_helpLink = applicationElem.GetSubElementValue<string>("HelpLink", null);
			
			FeedLink = applicationElem.GetSubElementValue<string>("FeedLink", null);
			// 14 is default value, if application does not provide it
			DaysToShowNewNews = applicationElem.GetSubElementValue<int>("DaysToShowNewNews", 14);
			
			StartMenuFolderPath = applicationElem.GetSubElementValue<string>("StartMenuFolderPath", null);

			PackageName = applicationElem.GetSubElementValue<string>("PackageName", null);

			// An application with a package name is installed through Chocolatey; any other runs
			// from the tools bin.
			Sources = new IApplicationSource[] { String.IsNullOrEmpty(PackageName) ?
				(IApplicationSource)new ToolsBinSource(_executablePath) : new ChocolateySource(_executablePath, PackageName) };
		}
		#endregion // Constructor

		#region Imports
		[Flags]
		private enum ProcessAccessFlags : uint
		{
			/// <summary>
			/// The limited query right is enough for QueryFullProcessImageName and is granted for
			/// more processes than full query access.
			/// </summary>
			QueryLimitedInformation = 0x00001000
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr OpenProcess(
			ProcessAccessFlags processAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, int processId);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool QueryFullProcessImageName(
		[In] IntPtr hProcess,
		[In] int dwFlags,
		[Out] StringBuilder lpExeName,
		ref int lpdwSize);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool CloseHandle(IntPtr hObject);
		#endregion //Imports

		#region IApplication Implementation
		/// <summary>
		/// Gets a value indicating whether this application has a distributed bootstrap.
		/// </summary>
		public bool Bootstrapped
		{
			get { return _bootstrapped; }
		}

		/// <summary>
		/// Gets the id for the application defined in bugstar.
		/// </summary>
		public long BugstarComponentId
		{
			get { return _bugstarComponentId; }
		}

		/// <summary>
		/// Gets the link of the Feed configured for this application 
		/// </summary>
		public string FeedLink { get; }

		/// <summary>
		/// Gets count of days that news item can be considered as new
		/// </summary>
		public int DaysToShowNewNews { get; }

		/// <summary>
		/// Gets the link of the help page configured for this application 
		/// </summary>
		public string HelpLink
		{
			get { return _helpLink; }
		}

		/// <summary>
		/// Gets a value indicating whether a shortcut should be created
		/// on the users desktop for this application.
		/// </summary>
		public bool CreateShortcut
		{
			get { return _createShortcut; }
		}

		/// <summary>
		/// Gets the default arguments for the application.
		/// </summary>
		public string DefaultArguments
		{
			get { return _defaultArguments; }
		}

		/// <summary>
		/// Gets the default bug owner for the application.
		/// </summary>
		public string DefaultBugOwner
		{
			get { return _defaultBugOwner; }
		}

		/// <summary>
		/// Gets the absolute executable filepath for the application.
		/// </summary>
		public string ExecutablePath
		{
			get { return _executablePath; }
		}

		/// <summary>
		/// Gets the executable name for the application.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Gets the package name for the application if its installed from a package.
		/// </summary>
		public string PackageName { get; }

		/// <summary>
		/// Gets a value indicating whether the application should be closed 
		/// before installing updated files.
		/// </summary>
		public bool ShutdownRequired
		{
			get { return _shutdownRequired; }
		}

		/// <summary>
		/// Gets the display name for the start menu folder path.
		/// </summary>
		/// <remarks>
		/// This should be a complete path to the start menu folder with any
		/// folders in the path separated using the separator defined by
		/// System.IO.Path.DirectorySeparatorChar. For example, 
		/// &quot;Tools/Env &amp; Level&quot;.
		/// If this is null or an empty collection the shortcut will be
		/// put on the start menu root.
		/// </remarks>
		public string StartMenuFolderPath { get; }

		/// <summary>
		/// Gets the url protocols that this application will handle.
		/// </summary>
		public IReadOnlyCollection<string> UrlProtocols
		{
			get { return _urlProtocols; }
		}

		/// <summary>
		/// Gets the file extensions that this application will handle.
		/// </summary>
		public IReadOnlyCollection<IFileExtension> FileExtensions
		{
			get;
		}

		/// <summary>
		/// Where the application is installed from.
		/// </summary>
		public IEnumerable<IApplicationSource> Sources { get; }

		/// <summary>
		/// Determines whether an instance of this application is already running on the system. Regardless of project.
		/// </summary>
		public bool IsInstanceRunning()
		{
			// True for any process with the same file name, whatever directory it was started
			// from.
			return GetRunningInstances().Any();
		}

		/// <summary>
		/// Determines whether an instance of this application is already running on the system. Only returns true if the exe is from this project.
		/// </summary>
		public bool IsInstanceRunningInProject()
		{
			IEnumerable<Process> processes = GetRunningInstances();
			return GetProcessesForProject(processes).Any();
		}

		/// <summary>
		/// Launches a new instance of the application.
		/// </summary>
		public Process LaunchApplication()
		{
			return LaunchApplication(new ProcessStartInfo(_executablePath, _defaultArguments));
		}

		/// <summary>
		/// Launches a new instance of the application with the specified arguments.
		/// </summary>
		public Process LaunchApplication(string arguments)
		{
			return LaunchApplication(new ProcessStartInfo(_executablePath, arguments));
		}

		/// <summary>
		/// Launches a new instance of the application with the specified start info.
		/// </summary>
		public Process LaunchApplication(ProcessStartInfo startInfo)
		{
			// The caller's FileName is always overwritten, and the working directory becomes the
			// executable's folder; the passed start info is changed in place.
			startInfo.FileName = _executablePath;
			startInfo.WorkingDirectory = Path.GetDirectoryName(_executablePath);
			return Process.Start(startInfo);
		}

		/// <summary>
		/// Launches the application with the specified filePath (argument).
		/// </summary>
		public Process LaunchApplicationWithCommand(String filePath, String command)
		{
			Debug.Assert(!String.IsNullOrEmpty(filePath), "Filepath cannot be null or empty");

			String extension = Path.GetExtension(filePath);
			// Path.GetExtension keeps the leading dot (e.g. ".xml"), so configured extensions only
			// match in that form.
			IFileHandlerCommand fileHandlerCommand = GetCommand(extension, command);
			if (fileHandlerCommand == null)
			{
				throw (new Exception("This application cannot open extension " + extension));
			}

			// The handler's own executable is used, not this application's. The quoted path fills
			// {0} in ArgsFormat, e.g. "-open {0}" with C:\a b.txt gives -open "C:\a b.txt". Any
			// other braces in ArgsFormat must be doubled or String.Format throws.
			ProcessStartInfo startInfo = new ProcessStartInfo(fileHandlerCommand.ExecutablePath, String.Format(fileHandlerCommand.ArgsFormat, "\"" + filePath + "\""));
			startInfo.UseShellExecute = true;
			return Process.Start(startInfo);
		}

		/// <summary>
		/// Determines whether this application can open the file
		/// by checking the file's extension and if desired command.
		/// </summary>
		public bool CanOpenExtensionWithCommand(String extension, String command)
		{
			IFileHandlerCommand fileHandler = GetCommand(extension, command);
			return (fileHandler != null);
		}

		/// <summary>
		/// Determines whether this application can open the file
		/// by checking the file's extension.
		/// </summary>
		public bool CanOpenExtension(String extension)
		{
			return (CanOpenExtensionWithCommand(extension, "Open"));
		}

		/// <summary>
		/// Kills any running instances of the application.
		/// </summary>
		public void KillRunningInstances(ILog log)
		{
			// Unlike IsInstanceRunning, this does not check for an .exe extension.
			IEnumerable<Process> appProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_executablePath));
			KillRunningInstances(appProcesses, log);
		}

		/// <summary>
		/// Kills any running instances of the application only if the executable is within the project tools.
		/// </summary>
		public void KillRunningInstancesInProject(ILog log)
		{
			IEnumerable<Process> appProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_executablePath));
			appProcesses = GetProcessesForProject(appProcesses);
			KillRunningInstances(appProcesses, log);
		}

		/// <summary>
		/// Closes any running instances of the application.
		/// </summary>
		public bool CloseRunningInstances(ILog log)
		{
			IEnumerable<Process> appProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_executablePath));
			return CloseRunningInstances(appProcesses, log);
		}

		/// <summary>
		/// Closes any running instances of the application if the application is within the project.
		/// </summary>
		public bool CloseRunningInstancesInProject(ILog log)
		{
			IEnumerable<Process> appProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_executablePath));
			appProcesses = GetProcessesForProject(appProcesses);
			return CloseRunningInstances(appProcesses, log);
		}
		#endregion // IApplication Implementation

		#region Private Methods
		private IEnumerable<Process> GetRunningInstances()
		{
			// Only .exe paths are matched: a process name comes from an executable image, so other
			// file types could never show up as running processes.
			string filename = Path.GetFileName(this._executablePath);
			bool executable = (Path.GetExtension(filename).ToLower() == ".exe");
			if (!executable)
				return Enumerable.Empty<Process>();

			// GetProcessesByName matches the file name without extension, from any directory, so
			// same-named tools elsewhere also count.
			string filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
			return Process.GetProcessesByName(filenameWithoutExtension);
		}

		/// <summary>
		/// Kills instances of the application with the specified processes.
		/// </summary>
		private void KillRunningInstances(IEnumerable<Process> appProcesses, ILog log)
		{
			if (!appProcesses.Any())
				return;
			log.Message("{0} has running instances. Forcefully terminating.", _name);
			try
			{
				// The first process that fails to die stops the rest from being killed; the error
				// is logged as a warning and not rethrown.
				appProcesses.ForEach(p => p.Kill());
			}
			catch (Exception ex)
			{
				log.ToolExceptionAsWarning(ex, "Attempted to terminate {0} instances.", _name);
			}
		}

		/// <summary>
		/// Closes instances of the application with the specified processes.
		/// </summary>
		private bool CloseRunningInstances(IEnumerable<Process> appProcesses, ILog log)
		{
			if (!appProcesses.Any())
				return true;

			log.Message("{0} has running instances. Asking to close.", _name);
			try
			{
				IEnumerable<IntPtr> windowHandles = appProcesses.SelectMany(a => User32.GetWindowHandles(a));
				foreach (IntPtr handle in windowHandles)
				{
					// 0x8001 is WM_APP + 1, a private message; only windows that handle this value
					// react to it.
					const UInt32 WM_APP_CLOSE = 0x8001;
					// SendMessage waits for each window to process the message. A true result
					// means the messages were sent, not that the processes have exited.
					User32.SendMessage(handle, (WindowMessage)WM_APP_CLOSE, IntPtr.Zero, IntPtr.Zero);
				}
			}
			catch (Exception ex)
			{
				log.ToolExceptionAsWarning(ex, "Attempted to close {0} instances.", _name);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets all of the processes that are using the exe defined for this application in the current project.
		/// </summary>
		private IEnumerable<Process> GetProcessesForProject(IEnumerable<Process> processes)
		{
			// The drive root is stripped so the same tools tree matches wherever it lives, e.g.
			// C:\tools\bin\app.exe gives tools\bin\app.exe, which also matches
			// D:\x\tools\bin\app.exe.
			string relativePath = _executablePath.Replace(Path.GetPathRoot(_executablePath), String.Empty).Replace("/", "\\");

			List<Process> matchingProcesses = new List<Process>();
			foreach (var process in processes)
			{
				// Capacity is reset on every pass because the query overwrites it with the length
				// it wrote.
				int capacity = 2000;
				StringBuilder builder = new StringBuilder(capacity);

				IntPtr ptr = IntPtr.Zero;
				try
				{
					ptr = OpenProcess(ProcessAccessFlags.QueryLimitedInformation, false, process.Id);

					// Flag 0 asks for a Win32 path. If OpenProcess failed, it returns a zero
					// handle rather than throwing, so the query fails here and the process is
					// skipped.
					if (!QueryFullProcessImageName(ptr, 0, builder, ref capacity))
					{
						continue;
					}

					if(builder.ToString().Contains(relativePath, StringComparison.OrdinalIgnoreCase))
					{
						matchingProcesses.Add(process);
					}
				}
				catch (Exception)
				{
					// we dont care if there are errors, as this will throw if we cant read the process
					// id... most likely because its trying to open a system process.
				}
				finally
				{
					if (ptr != IntPtr.Zero)
					{
						CloseHandle(ptr);
					}
				}
			}

			return matchingProcesses;
		}
		
		/// <summary>
		/// Gets a file handler command that matches the
		/// extension and command passed in.
		/// </summary>
		private IFileHandlerCommand GetCommand(String extension, String command)
		{
			// Only the first matching extension entry is used; later entries for the same
			// extension are never consulted.
			IFileExtension fe = FileExtensions.FirstOrDefault(fa => fa.Extension.Equals(extension, StringComparison.CurrentCultureIgnoreCase));
			return fe?.Handler?.Commands.FirstOrDefault(c => c.Command.Equals(command, StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Gets a list of file extensions for this particular application
		/// by parsing a Application Config element.
		/// </summary>
		private List<IFileExtension> GetFileExtensions(XElement applicationElem, IEnvironment environment)
		{
			Dictionary<String, IFileHandler> handlers = GetFileHandlers(applicationElem, environment);

			List<IFileExtension> fileExtensions = new List<IFileExtension>();
			IEnumerable<XElement> extensionElems = applicationElem.XPathSelectElements("FileAssociations/Extensions/Item");
			foreach (XElement extensionElem in extensionElems)
			{
				String handlerId = extensionElem.GetSubElementValue<String>("Handler", String.Empty);

				IFileHandler handler = null;
				// Extensions with a missing or unknown handler id are still added, with a null
				// handler.
				if (!String.IsNullOrEmpty(handlerId) && handlers.ContainsKey(handlerId))
				{
					handler = handlers[handlerId];
				}
				fileExtensions.Add(new FileExtension(handler, extensionElem));
			}

			return fileExtensions;
		}

		/// <summary>
		/// Gets a dictionary of file handlers for this particular application
		/// by parsing a Application Config element.
		/// </summary>
		private Dictionary<String, IFileHandler> GetFileHandlers(XElement applicationElem, IEnvironment environment)
		{
			Dictionary<String, IFileHandler> fileHandlers = new Dictionary<String, IFileHandler>();

			IEnumerable<XElement> fileHandlerElems = applicationElem.XPathSelectElements("FileAssociations/Handlers/Item");
			foreach (XElement fileHandlerElem in fileHandlerElems)
			{
				var handler = new FileHandler(this, fileHandlerElem, environment);
				// Handlers without an id cannot be referenced and are dropped. A duplicate id
				// makes Add throw, so the whole application fails to load.
				if (!String.IsNullOrEmpty(handler.HandlerId))
				{
					fileHandlers.Add(handler.HandlerId, handler);
				}
			}

			return fileHandlers;
		}
		#endregion // Private Methods
	}
} // LORVIVIO.Configuration.Implementation
