// Stand-in for the application restart and recovery classes of the Windows API Code Pack
// (Microsoft.WindowsAPICodePack.ApplicationServices). The registration is kept in the process; the
// recovery callback runs when the application domain meets an unhandled exception, as the
// operating system's restart manager would run it when the application stops responding or fails.
using System;

namespace Microsoft.WindowsAPICodePack.ApplicationServices
{
    /// <summary>
    /// The method called to recover the application's state; returns 0 on success.
    /// </summary>
    public delegate int RecoveryCallback(object state);

    /// <summary>
    /// The recovery method and the state handed to it.
    /// </summary>
    public class RecoveryData
    {
        public RecoveryData(RecoveryCallback callback, object state)
        {
            this.Callback = callback;
            this.State = state;
        }

        public RecoveryCallback Callback { get; set; }

        public object State { get; set; }

        /// <summary>
        /// Runs the recovery method with its state.
        /// </summary>
        public int Invoke()
        {
            return (this.Callback != null) ? this.Callback(this.State) : 0;
        }
    }

    /// <summary>
    /// The recovery data and the interval, in milliseconds, within which the recovery method must
    /// report that it is still running.
    /// </summary>
    public class RecoverySettings
    {
        public RecoverySettings(RecoveryData data, uint interval)
        {
            this.RecoveryData = data;
            this.PingInterval = interval;
        }

        public RecoveryData RecoveryData { get; private set; }

        public uint PingInterval { get; private set; }
    }

    /// <summary>
    /// Registers the application for recovery and tracks a recovery while it runs.
    /// </summary>
    public static class ApplicationRestartRecoveryManager
    {
        private static readonly object Sync = new object();
        private static RecoverySettings registered;
        private static bool recovering;
        private static bool hooked;

        /// <summary>
        /// The settings registered; null when none are.
        /// </summary>
        public static RecoverySettings RegisteredSettings
        {
            get { lock (Sync) { return registered; } }
        }

        /// <summary>
        /// The result of the last finished recovery; null when none finished.
        /// </summary>
        public static bool? LastRecoverySucceeded { get; private set; }

        public static void RegisterForApplicationRecovery(RecoverySettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            lock (Sync)
            {
                registered = settings;
                if (!hooked)
                {
                    AppDomain.CurrentDomain.UnhandledException += (sender, e) => RunRecovery();
                    hooked = true;
                }
            }
        }

        public static void UnregisterApplicationRecovery()
        {
            lock (Sync)
            {
                registered = null;
            }
        }

        /// <summary>
        /// Reports that recovery is still running; true when the user asked to cancel it, which
        /// this stand-in never does.
        /// </summary>
        public static bool ApplicationRecoveryInProgress()
        {
            lock (Sync)
            {
                if (!recovering)
                    throw new InvalidOperationException("No recovery is in progress.");
            }
            return false;
        }

        /// <summary>
        /// Reports the end of recovery and whether it succeeded.
        /// </summary>
        public static void ApplicationRecoveryFinished(bool success)
        {
            lock (Sync)
            {
                recovering = false;
                LastRecoverySucceeded = success;
            }
        }

        /// <summary>
        /// Runs the registered recovery method, as the restart manager does for a failed process.
        /// </summary>
        public static int RunRecovery()
        {
            RecoverySettings settings;
            lock (Sync)
            {
                settings = registered;
                if (settings == null)
                    return 0;
                recovering = true;
            }
            try
            {
                return settings.RecoveryData.Invoke();
            }
            finally
            {
                lock (Sync)
                {
                    recovering = false;
                }
            }
        }
    }
}
