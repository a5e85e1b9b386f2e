/*
 * Receives log messages in batches through ProcessMessages, with switches for enabling,
 * timestamps, context display and an optional per-target level override.
 */
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging
{
    public interface ILogTarget
    {
        bool Enabled { get; set; }
        LogLevel? LogLevelOverride { get; set; }
        bool Timestamp { get; set; }
        bool ShowContext { get; set; }

        void Flush();
        void ProcessMessages(params LogMessage[] messages);        

        void Shutdown();

    } // ILogTarget
} // LORVIVIO.Base.Logging
