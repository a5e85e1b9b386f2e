/*
 * Runs each known PowerShell executable in turn with a command that prints
 * $PSVersionTable.PSVersion, and turns the first output that parses into a major.minor Version. A
 * start failure or unusable output only records the error and moves on to the next executable.
 * When both fail, the last recorded error becomes the inner exception of
 * PowerShellNotFoundException.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using LORVIVIO.TechArt.Interop.Microsoft.Utilities.Exceptions;

namespace LORVIVIO.TechArt.Interop.Microsoft.Utilities
{
    /// <summary>
    /// Finds out which PowerShell the machine has.
    /// </summary>
    public static class PowerShellUtilites
    {
        /// <summary>
        /// A PowerShell version, e.g. 5.1.
        /// </summary>
        public class Version
        {
            public Int32 Major { get; }
            public Int32 Minor { get; }

            public Version(Int32 major, Int32 minor)
            {
                this.Major = major;
                this.Minor = minor;
            }

            /// <summary>
            /// Build and revision are not kept, so 5.1 prints as "5.1".
            /// </summary>
            public override String ToString()
            {
                return String.Format("{0}.{1}", this.Major, this.Minor);
            }
        }

        /// <summary>
        /// The version reported by the first PowerShell on the path ("powershell", then "pwsh").
        /// </summary>
        /// <exception cref="PowerShellNotFoundException">When neither can be run or neither gives a version.</exception>
        public static Version GetVersion()
        {
            Exception lastError = null;
            // Windows PowerShell is tried before pwsh, so a machine that has both reports the
            // Windows PowerShell version.
            foreach (String executable in new[] { "powershell", "pwsh" })
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(executable, "-NoProfile -NonInteractive -Command \"$PSVersionTable.PSVersion.ToString()\"")
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                    };
                    using (Process process = Process.Start(startInfo))
                    {
                        // Reads all the output before WaitForExit, so a full output pipe can't
                        // leave the child blocked while this process waits for it.
                        String output = process.StandardOutput.ReadToEnd().Trim();
                        process.WaitForExit();
                        // Qualified because the nested Version class hides System.Version inside
                        // this class.
                        System.Version parsed;
                        // System.Version.TryParse needs at least major.minor: "5.1.19041.1" gives
                        // 5.1 and "7.4.1" gives 7.4, while a bare "7" fails and counts as no
                        // version. A nonzero exit code also counts as no version.
                        if (process.ExitCode == 0 && System.Version.TryParse(output, out parsed))
                        {
                            return new Version(parsed.Major, parsed.Minor);
                        }
                        lastError = new FormatException(String.Format("'{0}' gave no version: {1}", executable, output));
                    }
                }
                catch (Exception ex) when (ex is Win32Exception || ex is InvalidOperationException || ex is System.IO.FileNotFoundException)
                {
                    // Process.Start throws Win32Exception when the executable can't be found on
                    // the path. Exception types other than these three are not caught and reach
                    // the caller.
                    lastError = ex;
                }
            }
            throw new PowerShellNotFoundException("PowerShell was not found on this machine.", lastError);
        }
    }
}
