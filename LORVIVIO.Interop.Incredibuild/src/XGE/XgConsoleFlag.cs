using System;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// Command Flags
    /// </summary>
    /// Refer XGE Control API Manual.
    [Flags]
    public enum XgConsoleFlag
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None = 0,

        /// <summary>
        /// Displays Incredibuild header levels.
        /// </summary>
        Logo = 1 << 0,

        /// <summary>
        /// Do not display any messages while XGConsole.exe is running.
        /// </summary>
        Silent = 1 << 1,

        /// <summary>
        /// Rebuild the specified solution and all its projects.
        /// </summary>
        /// Note: Use the /REBUILD and /BUILD switches to run a complete rebuild of the solution. The XGE Visual Studio add-in will analyze the environment variables, custom build steps
        /// and dependency definitions, and create Incredibuild tasks that will execute the build. See section 4.1 for more information on MSBuild compatibility problems in
        /// the batch build mode.
        Rebuild = 1 << 2,

        /// <summary>
        /// Clean the specified solution (or project) and all its projects.
        /// </summary>
        Clean = 1 << 3,

        /// <summary>
        /// Enforce identical behavior to that of a build run without Incredibuild.
        /// </summary>
        KeepOriginalJobsNumber = 1 << 4,

        /// <summary>
        /// (Applicable to managed code compilers only) Executes the compile task on Incredibuild Virtual Machines agents as opposed to the agent’s
        /// physical machine. Virtualization minimizes the need for the repetitive installation of developer tools on the different Agent machines.
        /// </summary>
        DotNetVirtualisation = 1 << 5,

        /// <summary>
        /// Activates a watchdog thread which monitors that the task’s output contains some text within a specified time limit.
        /// </summary>
        WatchdogThread = 1 << 6,

        /// <summary>
        /// In the case of error, the builds stops.
        /// </summary>
        StopOnErrors = 1 << 7,

        /// <summary>
        /// Opens the Monitor with the title bar and menu bar
        /// </summary>
        ShowCommand = 1 << 8,

        /// <summary>
        /// Shows the time dimension in the Monitor.
        /// </summary>
        ShowTime = 1 << 9,

        /// <summary>
        /// Shows the agent dimension in the Monitor.
        /// </summary>
        ShowAgent = 1 << 10,

        /// <summary>
        /// Opens the Monitor automatically at the start of the build.
        /// </summary>
        OpenMonitor = 1 << 11,

        /// <summary>
        /// Prevents creating a new monitor instance by start of a build.
        /// </summary>
        UseIdeMonitor = 1 << 12,

        /// <summary>
        /// Enable DirectX APIs virtualisation to remote Incredibuild agents.
        /// </summary>
        VirtualiseDirectX = 1 << 13,

        /// <summary>
        /// Attaches the specified version of Incredibuild to the console monitor,
        /// and will continuously log the build’s progress until it finishes.
        /// </summary>
        Attach = 1 << 14,

        /// <summary>
        /// Enables the Incredibuild engine.
        /// </summary>
        Enable = 1 << 15,

        /// <summary>
        /// Disables the Incredibuild engine.
        /// All implemented builds from the IDE and XGConsole commands will
        /// be processed and executed sequentially on the initiating machine.
        /// </summary>
        Disable = 1 << 16,

        /// <summary>
        /// Resets the Incredibuild settings (that is, switches from Enabled
        /// or Disabled mode to Default mode).
        /// </summary>
        Reset = 1 << 17,

        /// <summary>
        /// Stops the build only when it finishes running.
        /// </summary>
        Wait = 1 << 18,

        /// <summary>
        /// Orders Incredibuild to stop the build as soon as this command is received.
        /// </summary>
        Stop = 1 << 19,

        /// <summary>
        /// Generates a sound which signals end of the build.
        /// </summary>
        Beep = 1 << 20,

        /// <summary>
        /// Default command flags.
        /// </summary>
        Default = XgConsoleFlag.Logo | XgConsoleFlag.DotNetVirtualisation | XgConsoleFlag.WatchdogThread | XgConsoleFlag.Wait
    }

} // LORVIVIO.Interop.Incredibuild.XGE namespace
