using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;

namespace LORVIVIO.TechArt.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="Process"/>.
    /// </summary>
    public static class ProcessExtensions
    {
        #region Public Methods
        /// <summary>
        /// Waits for the process to exit, however long it takes.
        /// </summary>
        public static void Wait(this Process process)
        {
            process.WaitForExit();
        }

        /// <summary>
        /// Waits for the process to exit; true when it exited within the timeout.
        /// </summary>
        public static bool Wait(this Process process, TimeSpan timeout)
        {
            return process.WaitForExit((int)System.Math.Min(Int32.MaxValue, System.Math.Max(0, timeout.TotalMilliseconds)));
        }

        /// <summary>
        /// Kills the process and waits until it has exited or the token is cancelled. A process
        /// that has already exited is left alone.
        /// </summary>
        public static void KillAndWait(this Process process, CancellationToken cancellationToken = default)
        {
            try
            {
                if (process.HasExited)
                {
                    return;
                }
                process.Kill();
            }
            catch (InvalidOperationException)
            {
                // Exited between the check and the kill.
                return;
            }

            while (!process.WaitForExit(100))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Starts the process with its standard output and error redirected, handing each line
        /// to the matching handler (null lines at the end of a stream are not passed on). With
        /// showWindow false no console window is created. True when a process was started.
        /// </summary>
        public static bool StartWithRedirection(this Process process, Action<String> outputHandler, Action<String> errorHandler, bool showWindow)
        {
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = !showWindow;
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) outputHandler?.Invoke(e.Data); };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) errorHandler?.Invoke(e.Data); };

            if (!process.Start())
            {
                return false;
            }
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return true;
        }

        /// <summary>
        /// Kills the process's children (found through WMI, deepest first) and then the process
        /// itself, waiting for each to exit.
        /// </summary>
        public static void CloseProcessTree(this Process process)
        {
            int processId;
            try
            {
                processId = process.Id;
            }
            catch (InvalidOperationException)
            {
                return;
            }

            foreach (Process child in GetChildProcesses(processId))
            {
                child.CloseProcessTree();
            }
            process.KillAndWait();
        }

        /// <summary>
        /// Handles of the process's top-level windows that are visible; empty where windows
        /// can't be listed.
        /// </summary>
        public static IReadOnlyList<IntPtr> GetVisibleWindowHandles(this Process process)
        {
            List<IntPtr> handles = new List<IntPtr>();
            try
            {
                int processId = process.Id;
                EnumWindows((windowHandle, lParam) =>
                {
                    uint windowProcessId;
                    GetWindowThreadProcessId(windowHandle, out windowProcessId);
                    if (windowProcessId == processId && IsWindowVisible(windowHandle))
                    {
                        handles.Add(windowHandle);
                    }
                    return true;
                }, IntPtr.Zero);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is InvalidOperationException)
            {
            }
            return handles;
        }
        #endregion // Public Methods

        #region Private Methods
        private delegate bool EnumWindowsProc(IntPtr windowHandle, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr windowHandle, out uint processId);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr windowHandle);

        /// <summary>
        /// Processes whose parent is the given process id; empty where WMI can't be asked.
        /// </summary>
        private static IEnumerable<Process> GetChildProcesses(int parentId)
        {
            List<Process> children = new List<Process>();
            try
            {
                String query = String.Format("SELECT ProcessId FROM Win32_Process WHERE ParentProcessId = {0}", parentId);
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementObject managementObject in searcher.Get().Cast<ManagementObject>())
                    {
                        try
                        {
                            children.Add(Process.GetProcessById(Convert.ToInt32(managementObject["ProcessId"])));
                        }
                        catch (ArgumentException)
                        {
                            // Already gone.
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is ManagementException || ex is PlatformNotSupportedException || ex is TypeInitializationException || ex is NotImplementedException || ex is System.Runtime.InteropServices.COMException)
            {
            }
            return children;
        }
        #endregion // Private Methods
    }
}
