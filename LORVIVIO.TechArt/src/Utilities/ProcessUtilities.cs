/*
 * Finds, inspects, starts and stops Windows processes through System.Diagnostics.Process, with WMI
 * used only to read a process's command line. Lookups by path reduce the path to its file name
 * without extension, so they match by process name alone. The helpers that pick or kill processes
 * by name or pattern skip the current process by id, so the caller never targets itself.
 * RunCommandAsAdmin blocks until the shell exits, while StartProcess returns as soon as the
 * process is launched.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.Utilities
{
    public static class ProcessUtilities
    {
        public static string GetCommandLine(int processId)
        {
            // Queries the WMI Win32_Process class; SingleOrDefault yields null when no process has
            // that id, so the method returns null instead of throwing, and it also returns null
            // when the CommandLine value is null.
            using (var searcher = new ManagementObjectSearcher($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {processId}"))
            using (var results = searcher.Get())
            {
                var target = results.Cast<ManagementBaseObject>().SingleOrDefault();
                return target?["CommandLine"]?.ToString();
            }
        }

        public static Process GetFirstProcessWithName(string processName)
        {
            var currentProcess = Process.GetCurrentProcess();
            return Process.GetProcessesByName(processName)
                          .FirstOrDefault(p => p.Id != currentProcess.Id);
        }

        public static Process[] GetProcessesByPath(string path)
        {
            // For example, C:\Tools\app.exe becomes app, so processes named app from any folder
            // are returned.
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path));
        }

        public static bool HasRunningProcesses(string name)
        {
            var processes = Process.GetProcessesByName(name);
            return processes.Any();
        }

        public static bool HasRunningProcessesByPath(string path)
        {
            return HasRunningProcesses(Path.GetFileNameWithoutExtension(path));
        }

        public static void KillProcessesByName(IEnumerable<string> names, bool wait = false, CancellationToken cancellationToken = default)
        {
            var currentProcess = Process.GetCurrentProcess();
            // ToArray takes a snapshot of the matches for all names before any process is killed.
            var processes = names.SelectMany(Process.GetProcessesByName).ToArray();
            foreach (var process in processes)
            {
                if (process.Id != currentProcess.Id)
                {
                    process.KillAndWait(cancellationToken);
                }
            }
        }

        public static void KillProcessesByRegex(string regex)
        {
            // An empty pattern would match every process name, so null or empty returns without
            // killing anything.
            if (string.IsNullOrEmpty(regex))
                return;

            var currentProcess = Process.GetCurrentProcess();
            var processes = Process.GetProcesses().ToArray();
            foreach (var process in processes)
            {
                // The match is case-insensitive and unanchored, so a pattern such as note matches
                // any name that contains it.
                if (process.Id != currentProcess.Id && Regex.IsMatch(process.ProcessName, regex, RegexOptions.IgnoreCase))
                {
                    process.Kill();
                }
            }
        }

        public static int RunCommandAsAdmin(string commandText, ILog log = null)
        {
            var proc = new Process();
            // commandText reaches cmd.exe verbatim, so it must carry cmd's own switches such as
            // /c; the runas verb requests elevation, and the returned value is the shell's exit
            // code.
            var info = new ProcessStartInfo()
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = @"C:\Windows\System32",
                FileName = "cmd.exe",
                Arguments = commandText,
                Verb = "runas"
            };
            
            proc.StartInfo = info;
            log?.Message($"Running [{info.FileName}] with arguments [{info.Arguments}]");
            proc.Start();
            proc.WaitForExit();
            return proc.ExitCode;
        }

        public static bool StartProcess(string exePath, string[] args)
        {
            var argsForProcess = "";
            if (args != null && args.Any())
            {
                // Arguments are joined with single spaces and not quoted, so an argument that
                // contains spaces reaches the new process as several.
                argsForProcess = (args.Length == 1) ? args.First() : string.Join(" ", args);
            }

            var proc = new Process 
            { 
                StartInfo = 
                { 
                    FileName = exePath,
                    Arguments = argsForProcess,
                }
            };
            return proc.Start();
        }

        public static bool StartProcess(string exePath)
        {
            return StartProcess(exePath, null);
        }
    }
}
