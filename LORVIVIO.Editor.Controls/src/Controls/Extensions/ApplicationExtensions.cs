using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Sources;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls.Extensions
{

    /// <summary>
    /// Extensions for the Application configured object.
    /// </summary>
	public static class ApplicationExtensions
	{
		/// <summary>
		/// Launches an application.
		/// </summary>
		/// <param name="application"></param>
		public static Process LaunchApplication( this IApplication application )
		{
			// Uses the configured default arguments; the overloads all converge on the
			// ProcessStartInfo version.
			return LaunchApplication(application, new ProcessStartInfo(application.ExecutablePath, application.DefaultArguments));
		}

		/// <summary>
		/// Launches an application.
		/// </summary>
		/// <param name="application"></param>
		/// <param name="arguments"></param>
		public static Process LaunchApplication( this IApplication application, String arguments )
		{
			return LaunchApplication(application, new ProcessStartInfo(application.ExecutablePath, arguments));
		}

		/// <summary>
		/// Launches an application.
		/// </summary>
		/// <param name="application"></param>
		/// <param name="startInfo"></param>
        public static Process LaunchApplication( this IApplication application, ProcessStartInfo startInfo )
		{
			// Overwrites any file name the caller set, and runs the program from its own folder so
			// relative paths resolve there.
			startInfo.FileName = application.ExecutablePath;
			startInfo.WorkingDirectory = Path.GetDirectoryName( application.ExecutablePath );
            return Process.Start( startInfo );
		}
		
		/// <summary>
		/// Launches an applicatiuon with a particular command.
		/// </summary>
		/// <param name="application"></param>
		/// <param name="filePath"></param>
		/// <param name="command"></param>
		/// <returns></returns>
        public static Process LaunchApplicationWithCommand( this IApplication application, String filePath, String command )
		{
            // The extension includes its leading dot, and matching in GetCommand ignores case.
            String extension = Path.GetExtension(filePath);
			IFileHandlerCommand com = GetCommand(application, extension, command);
			if (null == com)
				throw new Exception( String.Format("This application cannot open extension {0}", extension) );

			// The path is quoted so spaces survive and is passed as placeholder 0 of the
			// configured format; a format without a placeholder drops the path.
			String args = String.Format(com.ArgsFormat, String.Format("\"{0}\"", filePath));

            ProcessStartInfo startInfo = new ProcessStartInfo(com.ExecutablePath, args);
            // The handler's own executable is started, not the application's ExecutablePath, and
            // no working directory is set.
            startInfo.UseShellExecute = true;
			return Process.Start(startInfo);
		}
		
		/// <summary>
		/// Detects whether we have another instance running of this application.
		/// </summary>
		/// <returns>True iff another instance of application is running.</returns>
		public static bool IsInstanceRunning( this IApplication application )
		{
		    // Counts processes matching any source executable by name, so instances started from
		    // other folders count too.
		    return GetRunningInstances(application).Any();
		}

        /// <summary>
        /// Detects if we have another instance running of this application that has the same project as this one.
        /// </summary>
        /// <returns>True iff another instance of this application is running from the same configured project.</returns>
        public static bool IsInstanceRunningInProject(this IApplication application)
        {
            IEnumerable<Process> processes = GetRunningInstances(application);
            return GetProcessesForProject(application, processes).Any();
        }

        /// <summary>
        /// Detects whether an instance of the given application source type is running.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public static bool IsInstanceRunningFromSource(this IApplication application, Type sourceType)
        {
            IApplicationSource foundProcess = application.GetApplicationSource(sourceType);
            if (foundProcess == null)
                return false;
            // False when the application has no source of that type.
            return GetRunningInstances(foundProcess.ExecutablePath).Any();
        }

        /// <summary>
        /// Kill any running instances of an application.
        /// </summary>
        /// <param name="application"></param>
        public static void KillRunningInstances( this IApplication application, ILog log )
        {
            // Matches by process name only, so every process with that executable name is affected
            // wherever it was started from.
            IEnumerable<Process> appProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(application.ExecutablePath));
            KillRunningInstances(application, appProcesses, log);
        }

        /// <summary>
        /// Kills any running instances of an application that have the same project as this one.
        /// </summary>
        /// <param name="application"></param>
        public static void KillRunningInstancesInProject(this IApplication application, ILog log )
        {
            IEnumerable<Process> appProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(application.ExecutablePath));
            appProcesses = GetProcessesForProject(application, appProcesses);
            KillRunningInstances(application, appProcesses, log);
        }

        /// <summary>
        /// Closes any running instances of an application.
        /// </summary>
        /// <param name="application"></param>
        public static bool CloseRunningInstances( this IApplication application, ILog log )
		{
            IEnumerable<Process> appProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(application.ExecutablePath));
            return CloseRunningInstances(application, appProcesses, log);
		}

        /// <summary>
        /// Closes any running instances of an application that have the same project as this one.
        /// </summary>
        /// <param name="application"></param>
        public static bool CloseRunningInstancesInProject(this IApplication application, ILog log)
        {
            IEnumerable<Process> appProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(application.ExecutablePath));
            appProcesses = GetProcessesForProject(application, appProcesses);
            return CloseRunningInstances(application, appProcesses, log);
        }

        /// <summary>
        /// Closes any running instances of any of the specified processes.
        /// </summary>
        /// <param name="application"></param>
        private static bool CloseRunningInstances(this IApplication application, IEnumerable<Process> appProcesses, ILog log)
        {
            // No matching process counts as success.
            if (!appProcesses.Any())
                return true;

            log.Message("{0} has running instances. Asking to close.", application.Name);

            try
            {
                // SelectMany is lazy, so handles are gathered while the loop runs and any failure
                // there is caught below.
                IEnumerable<IntPtr> windowHandles =
                    appProcesses.SelectMany(process => User32.GetWindowHandles(process));

                foreach (IntPtr windowHandle in windowHandles)
                {
                    // Sends a custom window message, presumably asking the program to close
                    // itself; the call waits for each window to process it, and true only means
                    // every send was made, not that the process has exited.
                    User32.SendMessage(windowHandle, 0x8001, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                // A failure part way leaves the earlier windows already asked to close.
                log.ToolExceptionAsWarning(ex, "Attempted to close {0} instances.", application.Name);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Forcefully terminates any running instances of the specified processes.
        /// </summary>
        /// <param name="application"></param>
        private static void KillRunningInstances(this IApplication application, IEnumerable<Process> appProcesses, ILog log)
        {
            if (!appProcesses.Any())
                return;

            log.Message("{0} has running instances. Forcefully terminating.", application.Name);

            try
            {
                // A failing Kill stops the loop, so the remaining processes are left running.
                foreach (Process appProcess in appProcesses)
                {
                    appProcess.Kill();
                }
            }
            catch (Exception ex)
            {
                log.ToolExceptionAsWarning(ex, "Attempted to terminate {0} instances.", application.Name);
            }
        }

        /// <summary>
        /// Returns the processes from the given list that comes from the same original project.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="processes"></param>
        /// <returns></returns>
        private static IEnumerable<Process> GetProcessesForProject( this IApplication application, IEnumerable<Process> processes )
        {
            // Strips the drive or root and uses backslashes so the path can be found inside the
            // full image path of a process on any drive.
            String executablePath = application.ExecutablePath.Replace( Path.GetPathRoot( application.ExecutablePath ), string.Empty ).Replace( "/", "\\" );

            List<Process> processList = new List<Process>();
            foreach (Process process in processes)
            {
                // Buffer size in characters, passed by reference so the call can report the length
                // it wrote.
                int capacity = 2000;
                StringBuilder builder = new StringBuilder(capacity);
                try
                {
                    // A process that cannot be opened or queried is left out rather than failing
                    // the whole search.
                    if (Kernel32.QueryFullProcessImageName(Kernel32.OpenProcess(ProcessAccessFlags.QueryLimitedInformation, false, process.Id), 0, builder, ref capacity))
                    {
                        // A substring test, so an image path that merely contains this relative
                        // path also matches.
                        if (builder.ToString().Contains(executablePath, StringComparison.OrdinalIgnoreCase))
                        {
                            processList.Add(process);
                        }
                    }
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }
            return processList;
        }

        /// <summary>
        /// Returns all the running instances of the specified applications.
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        private static IEnumerable<Process> GetRunningInstances( this IApplication application )
        {
            return application.Sources.SelectMany(aps => GetRunningInstances(aps.ExecutablePath));
        }

        /// <summary>
        /// Returns the handler command for the given file extension and command name.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="extension"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        private static IFileHandlerCommand GetCommand( this IApplication application, String extension, String command )
		{
            IFileExtension ext =
				application.FileExtensions.FirstOrDefault( fa => fa.Extension.Equals( extension,
				StringComparison.CurrentCultureIgnoreCase ) );
			if ( null == ext )
				return ( null );

			return ( ext.Handler.Commands.FirstOrDefault( c => c.Command.Equals( command,
				StringComparison.CurrentCultureIgnoreCase ) ) );
		}
		
		/// <summary>
		/// Returns all the running instances of the specified application source.
		/// </summary>
		/// <param name="executeablePath"></param>
		/// <returns></returns>
		private static IEnumerable<Process> GetRunningInstances( String executeablePath )
		{
			String fileName = Path.GetFileName(executeablePath);
			// Only sources ending in .exe, in any case, are looked up; other source files have no
			// process name to search by.
			if (Path.GetExtension(fileName).ToLower() != ".exe")
				return Enumerable.Empty<Process>();
				
			return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(fileName));
		}
	}

} // LORVIVIO.Editor.Controls.Extensions namespace
