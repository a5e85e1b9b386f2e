/*
 * Builds one P4 instance from the project root directory's configuration and hands out
 * PerforceSession objects that all share it. The command limits, timeouts, idle timeout and log
 * context are read when CreateSession runs, so changing them afterwards affects only sessions
 * created later.
 */
using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Perforce;

namespace LORVIVIO.TechArt.Interop.Perforce
{
    public class PerforceClient
    {
        public string ApplicationName { get; }

        /// <summary>
        /// Starts at a single attempt, while the error, message and warning limits start as null.
        /// </summary>
        public uint? CommandMaximumNumberOfAttempts { get; set; } = 1;

        public uint? CommandMaximumNumberOfErrors { get; set; }

        public uint? CommandMaximumNumberOfMessages { get; set; }

        public uint? CommandMaximumNumberOfWarnings { get; set; }

        public TimeSpan CommandTimeBetweenAttempts { get; set; } = TimeSpan.FromMinutes(1);

        public TimeSpan CommandTimeout { get; set; } = TimeSpan.FromMinutes(2);

        public TimeSpan IdleDisconnectTimeout { get; set; } = TimeSpan.FromSeconds(10);

        public ILog Log { get; set; }

        public string LogContext { get; set; } = "Perforce";
        
        private P4 P4 { get; }

        public PerforceClient(IConfig config, string applicationName)
        {
            ApplicationName = applicationName;

            var p4Config = new P4Config(config.Project.RootDirectory);

            P4 = new P4(null, ApplicationName, p4Config, TimeSpan.MaxValue);
        }

        public PerforceSession CreateSession(ILog log)
        {
            // The session logs to the log argument, not to this client's Log property, which is
            // never passed on here.
            return new PerforceSession(P4, log, ApplicationName)
            {
                CommandMaximumNumberOfAttempts = CommandMaximumNumberOfAttempts,
                CommandMaximumNumberOfMessages = CommandMaximumNumberOfMessages,
                CommandMaximumNumberOfErrors = CommandMaximumNumberOfErrors,
                CommandMaximumNumberOfWarnings = CommandMaximumNumberOfWarnings,
                CommandTimeout = CommandTimeout,
                CommandTimeBetweenAttempts = CommandTimeBetweenAttempts,
                IdleDisconnectTimeout = IdleDisconnectTimeout,
                LogContext = LogContext
            };
        }
    }
}
