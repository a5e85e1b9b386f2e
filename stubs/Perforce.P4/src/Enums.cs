// Stand-in for the enumerations of the P4API.NET client library (Perforce.P4): error severities, generic error
// classes and subsystems, server and connection states, file actions and base file types.
using System;

namespace Perforce.P4
{
    /// <summary>
    /// Severity of a message; the values are those of the server's error levels.
    /// </summary>
    public enum ErrorSeverity
    {
        E_EMPTY = 0,
        E_INFO = 1,
        E_WARN = 2,
        E_FAILED = 3,
        E_FATAL = 4,
    }

    /// <summary>
    /// Generic error class (bits 16-23 of an error code).
    /// </summary>
    public enum ErrorGeneric
    {
        EV_NONE = 0,
        EV_USAGE = 0x01,
        EV_UNKNOWN = 0x02,
        EV_CONTEXT = 0x03,
        EV_ILLEGAL = 0x04,
        EV_NOTYET = 0x05,
        EV_PROTECT = 0x06,
        EV_EMPTY = 0x11,
        EV_FAULT = 0x21,
        EV_CLIENT = 0x22,
        EV_ADMIN = 0x23,
        EV_CONFIG = 0x24,
        EV_UPGRADE = 0x25,
        EV_COMM = 0x26,
        EV_TOOBIG = 0x27,
    }

    /// <summary>
    /// Subsystem that raised an error (bits 10-15 of an error code).
    /// </summary>
    public enum ErrorSubsystem
    {
        ES_OS = 0,
        ES_SUPP = 1,
        ES_LBR = 2,
        ES_RPC = 3,
        ES_DB = 4,
        ES_DBSUPP = 5,
        ES_DM = 6,
        ES_SERVER = 7,
        ES_CLIENT = 8,
        ES_INFO = 9,
        ES_HELP = 10,
        ES_SPEC = 11,
        ES_FTPD = 12,
        ES_BROKER = 13,
    }

    /// <summary>
    /// Whether the server was reached at the last connect.
    /// </summary>
    public enum ServerState
    {
        Unknown,
        Offline,
        Online,
    }

    public enum ConnectionStatus
    {
        Disconnected,
        Connected,
    }

    /// <summary>
    /// Action of a file revision or of an opened file.
    /// </summary>
    public enum FileAction
    {
        None,
        Add,
        Edit,
        Delete,
        Branch,
        Integrate,
        MoveAdd,
        MoveDelete,
        Import,
        Purge,
        Archive,
        Unknown,
    }

    /// <summary>
    /// Base type of a file ("text", "binary", "unicode", "utf16", ...).
    /// </summary>
    public enum BaseFileType
    {
        Text,
        Binary,
        Symlink,
        Apple,
        Resource,
        Unicode,
        UTF16,
        UTF8,
    }

    public enum ChangeListStatus
    {
        None,
        Pending,
        Submitted,
        Shelved,
    }

    internal static class EnumText
    {
        /// <summary>
        /// "move/delete" to FileAction.MoveDelete; an unknown or empty action gives None.
        /// </summary>
        public static FileAction Action(String text)
        {
            FileAction action;
            if (String.IsNullOrEmpty(text))
                return FileAction.None;
            return Enum.TryParse(text.Replace("/", ""), true, out action) ? action : FileAction.Unknown;
        }
    }
}
