/*
 * Interfaces a Perforce service implementation can consume: a callback sink for command echo,
 * errors, info, tagged and text output, sync option settings, and a timeout context.
 */
using System;
using System.Collections.Generic;
using Perforce.P4;
using LORVIVIO.Interop.Perforce.Logging;

namespace LORVIVIO.Interop.Perforce
{
    public interface IPerforceServiceCallbackFunc
    {
        void CommandEchoCallback(String message);
        /// <summary>
        /// Severity uses PerforceErrorSeverity, whose values run from Unknown (-1) to Fatal (4).
        /// </summary>
        void ErrorReceivedCallback(UInt32 cmdId, PerforceErrorSeverity severity, Int32 errorNumber, String message);
        void InfoResultsReceivedCallback(UInt32 cmdId, Int32 msgId, PerforceErrorSeverity severity, String data);
        void TaggedOutputCallback(UInt32 cmdId, Int32 objId, IDictionary<String, String> taggedObject);
        void TextResultsReceivedCallback(UInt32 cmdId, String data);
    }

    public interface IPerforceServiceSyncOptions
    {
        SyncFilesCmdOptions SyncOptions { get; }
        bool CanCancel { get; }
        bool ShowProgress { get; }
    }

    /// <summary>
    /// Being IDisposable, the timeout context can be scoped with a using block.
    /// </summary>
    public interface IPerforceTimeoutContext : IDisposable
    {
        TimeSpan Timeout { get; }
    }

} // LORVIVIO.Interop.Perforce namespace
