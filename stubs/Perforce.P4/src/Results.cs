// Stand-in for the command results and errors of the P4API.NET client library (Perforce.P4): tagged objects,
// info messages, client errors, P4CommandResult and P4Exception.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Perforce.P4
{
    /// <summary>
    /// One tagged record: field name to value. Multi-valued fields are numbered ("depotFile0", "depotFile1").
    /// </summary>
    public class TaggedObject : Dictionary<String, String>
    {
    }

    public class TaggedObjectList : List<TaggedObject>
    {
    }

    /// <summary>
    /// A message the server sent with the output.
    /// </summary>
    public class P4ClientInfoMessage
    {
        public int MessageCode { get; internal set; }
        public int MessageLevel { get; internal set; }
        public String Message { get; internal set; }
    }

    public class P4ClientInfoMessageList : List<P4ClientInfoMessage>
    {
    }

    /// <summary>
    /// The info messages of a result as lines of text.
    /// </summary>
    public class InfoList : List<InfoLine>
    {
        public static implicit operator InfoList(P4ClientInfoMessageList messages)
        {
            InfoList list = new InfoList();
            list.AddRange(messages.Select(m => new InfoLine { Info = m.Message }));
            return list;
        }
    }

    public class InfoLine
    {
        public String Info { get; internal set; }
    }

    /// <summary>
    /// An error or warning the server reported.
    /// </summary>
    public class P4ClientError
    {
        #region Error codes
        // Codes are built as the server builds them: severity << 28 | generic << 16 | arguments << 24 |
        // subsystem << 10 | number.
        public const int MsgDm_NoSuchDomain2 = (3 << 28) | (0x02 << 16) | (1 << 24) | (6 << 10) | 62;
        public const int MsgOs_Sys = (3 << 28) | (0x21 << 16) | (2 << 24) | (0 << 10) | 3;
        public const int MsgOs_Sys2 = (3 << 28) | (0x21 << 16) | (3 << 24) | (0 << 10) | 9;
        public const int MsgOs_SysUn = (3 << 28) | (0x21 << 16) | (2 << 24) | (0 << 10) | 4;
        public const int MsgOs_SysUn2 = (3 << 28) | (0x21 << 16) | (3 << 24) | (0 << 10) | 10;
        public const int MsgOs_Net = (3 << 28) | (0x21 << 16) | (2 << 24) | (0 << 10) | 5;
        public const int MsgRpc_NameResolve = (4 << 28) | (0x26 << 16) | (1 << 24) | (3 << 10) | 31;
        #endregion // Error codes

        public ErrorSeverity SeverityLevel { get; private set; }
        public int ErrorCode { get; internal set; }
        public String ErrorMessage { get; private set; }

        public P4ClientError(ErrorSeverity severity, String message)
        {
            this.SeverityLevel = severity;
            this.ErrorMessage = message;
        }

        public override String ToString()
        {
            return this.ErrorMessage;
        }
    }

    public class P4ClientErrorList : List<P4ClientError>
    {
    }

    /// <summary>
    /// What a command gave back. Success is false when an error of MinThrowLevel or above was reported.
    /// </summary>
    public class P4CommandResult
    {
        public String Cmd { get; internal set; }
        public String[] CmdArgs { get; internal set; }
        public DateTime TimeStamp { get; internal set; }
        public bool Success { get; internal set; }
        public P4ClientErrorList ErrorList { get; internal set; }
        public P4ClientInfoMessageList InfoOutput { get; internal set; }
        public TaggedObjectList TaggedOutput { get; internal set; }
        public String TextOutput { get; internal set; }
    }

    /// <summary>
    /// Raised when a command reports errors of MinThrowLevel or above; further errors hang off NextError.
    /// </summary>
    public class P4Exception : Exception
    {
        /// <summary>
        /// Lowest severity that makes a command throw.
        /// </summary>
        public static ErrorSeverity MinThrowLevel = ErrorSeverity.E_FAILED;

        public ErrorSeverity ErrorLevel { get; private set; }
        public int ErrorCode { get; private set; }
        public P4Exception NextError { get; private set; }
        public List<P4ClientInfoMessage> Details { get; private set; }

        public P4Exception(ErrorSeverity severity, String message)
            : base(message)
        {
            this.ErrorLevel = severity;
        }

        /// <summary>
        /// One exception for the errors in the list, the first on top.
        /// </summary>
        public P4Exception(List<P4ClientError> errors)
            : this(errors[0].SeverityLevel, errors[0].ErrorMessage)
        {
            this.ErrorCode = errors[0].ErrorCode;
            if (errors.Count > 1)
                this.NextError = new P4Exception(errors.Skip(1).ToList());
        }
    }
}
