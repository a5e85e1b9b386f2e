using System;
using System.Text;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    public static class XgConsoleFlagExtensions
    {
        /// <summary>
        /// Builds a switch string in a fixed order, each switch followed by one space, so the
        /// result ends with a trailing space; with no flags set it still holds /NOLOGO,
        /// /NO_DOTNET_VIRT, /NO_WATCHDOG_THREAD and /NOWAIT.
        /// </summary>
        public static String ToCommandLineArguments(this XgConsoleFlag flags)
        {
            StringBuilder str = new StringBuilder();

            // Logo
            if (!flags.HasFlag(XgConsoleFlag.Logo)) 
                str.Append("/NOLOGO ");
                
            // Silent
            if (flags.HasFlag(XgConsoleFlag.Silent))
                str.Append("/SILENT ");

            // Rebuild and Clean are checked independently, so setting both emits both switches.
            if (flags.HasFlag(XgConsoleFlag.Rebuild))
                str.Append("/REBUILD ");

            if (flags.HasFlag(XgConsoleFlag.Clean))
                str.Append("/CLEAN ");

            // Keep Original Jobs Number
            if (flags.HasFlag(XgConsoleFlag.KeepOriginalJobsNumber))
                str.Append("/KEEPORIGJOBSNUM ");

            // Disable dotnet virtualisation
            if (!flags.HasFlag(XgConsoleFlag.DotNetVirtualisation))
                str.Append("/NO_DOTNET_VIRT ");

            // Disable watchdog thread
            if (!flags.HasFlag(XgConsoleFlag.WatchdogThread))
                str.Append("/NO_WATCHDOG_THREAD ");

            // Stop On Errors
            if (flags.HasFlag(XgConsoleFlag.StopOnErrors))
                str.Append("/STOPONERRORS ");

            // Show Command
            if (flags.HasFlag(XgConsoleFlag.ShowCommand))
                str.Append("/SHOWCMD ");

            // Show Time
            if (flags.HasFlag(XgConsoleFlag.ShowTime))
                str.Append("/SHOWTIME ");

            // Show Agent
            if (flags.HasFlag(XgConsoleFlag.ShowAgent))
                str.Append("/SHOWAGENT ");

            // Open Monitor
            if (flags.HasFlag(XgConsoleFlag.OpenMonitor))
                str.Append("/OPENMONITOR ");

            // Use IDE monitor
            if (flags.HasFlag(XgConsoleFlag.UseIdeMonitor))
                str.Append("/USEIDEMONITOR ");

            // Virtualise DirectX
            if (flags.HasFlag(XgConsoleFlag.VirtualiseDirectX))
                str.Append("/VIRTUALIZEDIRECTX ");

            // Attach
            if (flags.HasFlag(XgConsoleFlag.Attach))
                str.Append("/ATTACH ");

            // Enable
            if (flags.HasFlag(XgConsoleFlag.Enable))
                str.Append("/ENABLE ");

            // Disable
            if (flags.HasFlag(XgConsoleFlag.Disable))
                str.Append("/DISABLE ");

            // Reset
            if (flags.HasFlag(XgConsoleFlag.Reset))
                str.Append("/RESET ");

            // Wait
            if (flags.HasFlag(XgConsoleFlag.Wait))
            {
                // Exactly one of /WAIT and /NOWAIT is always emitted, so waiting behaviour is
                // always stated explicitly.
                str.Append("/WAIT ");
            }
            else if (!flags.HasFlag(XgConsoleFlag.Wait))
            {
                str.Append("/NOWAIT ");
            }

            // Stop
            if (flags.HasFlag(XgConsoleFlag.Stop))
                str.Append("/STOP ");

            // Beep
            if (flags.HasFlag(XgConsoleFlag.Beep))
                str.Append("/BEEP ");

            // Callers that join this with other arguments should allow for the trailing space.
            return str.ToString();
        }
    }
}
