/*
 * Turns a set of XgConsoleFlag bits into the switch string for the XGE console. Each flag is
 * tested on its own in a fixed order, and each match appends one switch followed by a space. Logo,
 * DotNetVirtualisation and WatchdogThread work the other way round: leaving them clear adds
 * /NOLOGO, /NO_DOTNET_VIRT and /NO_WATCHDOG_THREAD. The result is never empty, because either
 * /WAIT or /NOWAIT is always appended.
 */
using System;
using System.Text;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    public static class XgConsoleFlagExtensions
    {
        /// <summary>
        /// For example, with only Logo, Wait, DotNetVirtualisation and WatchdogThread set, no
        /// negated switch fires and the result is "/WAIT ".
        /// </summary>
        public static String ToCommandLineArguments(this XgConsoleFlag flags)
        {
            StringBuilder arguments = new StringBuilder();

            // Logo
            if (!flags.HasFlag(XgConsoleFlag.Logo)) 
                arguments.Append("/NOLOGO ");
                
            // Silent
            if (flags.HasFlag(XgConsoleFlag.Silent))
                arguments.Append("/SILENT ");

            // Rebuild and Clean are not treated as exclusive here; with both set, /REBUILD is
            // emitted first and then /CLEAN.
            if (flags.HasFlag(XgConsoleFlag.Rebuild))
                arguments.Append("/REBUILD ");

            if (flags.HasFlag(XgConsoleFlag.Clean))
                arguments.Append("/CLEAN ");

            // Keep Original Jobs Number
            if (flags.HasFlag(XgConsoleFlag.KeepOriginalJobsNumber))
                arguments.Append("/KEEPORIGJOBSNUM ");

            // Disable dotnet virtualisation
            if (!flags.HasFlag(XgConsoleFlag.DotNetVirtualisation))
                arguments.Append("/NO_DOTNET_VIRT ");

            // Disable watchdog thread
            if (!flags.HasFlag(XgConsoleFlag.WatchdogThread))
                arguments.Append("/NO_WATCHDOG_THREAD ");

            // Stop On Errors
            if (flags.HasFlag(XgConsoleFlag.StopOnErrors))
                arguments.Append("/STOPONERRORS ");

            // Show Command
            if (flags.HasFlag(XgConsoleFlag.ShowCommand))
                arguments.Append("/SHOWCMD ");

            // Show Time
            if (flags.HasFlag(XgConsoleFlag.ShowTime))
                arguments.Append("/SHOWTIME ");

            // Show Agent
            if (flags.HasFlag(XgConsoleFlag.ShowAgent))
                arguments.Append("/SHOWAGENT ");

            // Open Monitor
            if (flags.HasFlag(XgConsoleFlag.OpenMonitor))
                arguments.Append("/OPENMONITOR ");

            // Use IDE monitor
            if (flags.HasFlag(XgConsoleFlag.UseIdeMonitor))
                arguments.Append("/USEIDEMONITOR ");

            // Virtualise DirectX
            if (flags.HasFlag(XgConsoleFlag.VirtualiseDirectX))
                arguments.Append("/VIRTUALIZEDIRECTX ");

            // Attach
            if (flags.HasFlag(XgConsoleFlag.Attach))
                arguments.Append("/ATTACH ");

            // Enable
            if (flags.HasFlag(XgConsoleFlag.Enable))
                arguments.Append("/ENABLE ");

            // Disable
            if (flags.HasFlag(XgConsoleFlag.Disable))
                arguments.Append("/DISABLE ");

            // Reset
            if (flags.HasFlag(XgConsoleFlag.Reset))
                arguments.Append("/RESET ");

            // Wait
            if (flags.HasFlag(XgConsoleFlag.Wait))
            {
                // Exactly one of /WAIT or /NOWAIT is emitted, so the console always gets an
                // explicit wait choice whether or not the Wait bit is set.
                arguments.Append("/WAIT ");
            }
            else if (!flags.HasFlag(XgConsoleFlag.Wait))
            {
                arguments.Append("/NOWAIT ");
            }

            // Stop
            if (flags.HasFlag(XgConsoleFlag.Stop))
                arguments.Append("/STOP ");

            // Beep
            if (flags.HasFlag(XgConsoleFlag.Beep))
                arguments.Append("/BEEP ");

            // The string ends with a trailing space, so further arguments can be appended straight
            // after it without a separator.
            return arguments.ToString();
        }
    }
}
