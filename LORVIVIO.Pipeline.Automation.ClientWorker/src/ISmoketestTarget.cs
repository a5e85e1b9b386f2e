using System;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// A machine (console or PC) that the smoke test launches the game on, and whose game log a
    /// monitor watches.
    /// </summary>
    interface ISmoketestTarget
    {
        #region Properties
        /// <summary>
        /// The address of the target.
        /// </summary>
        String IpAddress { get; set; }

        /// <summary>
        /// Index of the current run on this target (-1 before the first launch).
        /// </summary>
        int RunIndex { get; set; }

        /// <summary>
        /// Whether a launch has been attempted on this target.
        /// </summary>
        bool HasAttemptedLaunch { get; set; }

        /// <summary>
        /// Whether the game is being deployed and launched.
        /// </summary>
        bool IsLaunching { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Deploy and launch the game on the target, on another thread.
        /// </summary>
        void Launch(SmoketestTargetConsoleParameters param);

        /// <summary>
        /// Launch the game again with the parameters of the last launch.
        /// </summary>
        void Relaunch();

        /// <summary>
        /// Stop the game on the target.
        /// </summary>
        void Shutdown(String param);

        /// <summary>
        /// Take the log monitor the last launch created (null when there is none).
        /// </summary>
        LogMonitor TakeMonitor();
        #endregion // Methods
    }
}
