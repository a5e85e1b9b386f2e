using System;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// System.Diagnostics.Process extension methods.
    /// </summary>
    public static class ProcessExtensions
    {
        #region Extensions
        /// <summary>
        /// The outermost ancestor of the process that is still running (the parent's parent and
        /// so on); null when the process has no running parent.
        /// </summary>
        public static Process TopMostParent(this Process process)
        {
            Process topMost = null;
            Process parent = GetParent(process);
            while (parent != null)
            {
                topMost = parent;
                process = parent;
                parent = GetParent(process);
            }
            return topMost;
        }

        /// <summary>
        /// Whether the process was started by the tools bootstrapper (BootStrapper.exe), which
        /// starts it again when it exits with the restart code.
        /// </summary>
        public static bool IsBootstrapped(this Process process)
        {
            Process parent = GetParent(process);
            return parent != null && String.Equals(parent.ProcessName, "BootStrapper", StringComparison.OrdinalIgnoreCase);
        }
        #endregion // Extensions

        #region Private Methods
        /// <summary>
        /// The running parent of the process; null when there is none or it cannot be read.
        /// </summary>
        private static Process GetParent(Process process)
        {
            try
            {
                int parentId = GetParentId(process.Id);
                if (parentId <= 0 || parentId == process.Id)
                    return null;

                Process parent = Process.GetProcessById(parentId);
                // A process id can be reused by a process started later, which then is no parent.
                return parent.StartTime <= process.StartTime ? parent : null;
            }
            catch (ArgumentException)
            {
                // The parent has exited.
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // No access to the parent (e.g. a system process).
                return null;
            }
        }

        /// <summary>
        /// Id of the parent process: from /proc where the system has it, else from WMI.
        /// </summary>
        private static int GetParentId(int processId)
        {
            String statPath = String.Format("/proc/{0}/stat", processId);
            if (File.Exists(statPath))
            {
                // "pid (name) state ppid ...": the name may hold spaces and parentheses.
                String stat = File.ReadAllText(statPath);
                String[] fields = stat.Substring(stat.LastIndexOf(')') + 1).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return Int32.Parse(fields[1]);
            }

            String query = String.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", processId);
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject result in searcher.Get())
                {
                    return Convert.ToInt32(result["ParentProcessId"]);
                }
            }
            return 0;
        }
        #endregion // Private Methods
    }
}
