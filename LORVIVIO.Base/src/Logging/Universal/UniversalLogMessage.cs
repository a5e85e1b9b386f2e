using System;
using System.ComponentModel;

namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// Class to represent message in a Universal log
    /// </summary>
    [Obsolete]
    public class UniversalLogMessage
    {
        /// <summary>
        /// Type of message.
        /// </summary>
        public string MsgType { get; set; }
        /// <summary>
        /// Message context.
        /// </summary>
        public string Context { get; set; }
        /// <summary>
        /// Time of log.
        /// </summary>
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Created message.
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// Additional object context.
        /// </summary>
        public string ObjectContext { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public UniversalLogMessage()
        {
        }

        /// <summary>
        /// Constructor for universal log message.
        /// </summary>
        /// <param name="msgType">Message type.</param>
        /// <param name="context">Message context.</param>
        /// <param name="msg">Message.</param>
        /// <param name="objectContext">Object context.</param>
        /// <param name="timestamp">Time of creation.</param>
        public UniversalLogMessage(string msgType, string context, string msg, string objectContext = "", DateTime timestamp = default(DateTime))
        {
            // Values are stored as given, and null is allowed for every string. When no timestamp
            // is passed it stays default(DateTime), so callers must set the time themselves.
            this.MsgType = msgType;
            this.Context = context;
            this.Msg = msg;
            this.ObjectContext = objectContext;
            this.Timestamp = timestamp;
        }

        /// <summary>
        /// Access to attributes by name.
        /// </summary>
        /// <param name="propertyName">Name of property.</param>
        /// <returns>Requested attribute.</returns>
        public object this[string propertyName]
        {
            get
            {
                // Looks up the public property whose name matches exactly, including case, and
                // reads it through reflection. An unknown name makes the collection return null,
                // so GetValue throws NullReferenceException rather than returning null. The
                // indexer is read-only and boxes value types such as Timestamp.
                return TypeDescriptor.GetProperties(this)[propertyName].GetValue(this);
            }
        }
    }

    /// <summary>
    /// Universal log changed event arguments.
    /// </summary>
    [Obsolete]
    public class UniversalLogMsgEventArgs : LogMessageEventArgs
    {
        #region Members
        /// <summary>
        /// Internal log message.
        /// </summary>
        private UniversalLogMessage _message;

        /// <summary>
        /// Public accessor for universal log message.
        /// </summary>
        public UniversalLogMessage ULogMessage { get { return _message; } }
        #endregion // Members

        #region Constructor(s)
        /// <summary>
        /// Constructor for universal log message event arguments.
        /// </summary>
        /// <param name="args"></param>
        [Obsolete]
        public UniversalLogMsgEventArgs(UniversalLogMsgEventArgs args)
            : base(LogLevel.Info, args.ULogMessage.Context, args.ULogMessage.Msg)
        {
            // Shares the same UniversalLogMessage instance with the source arguments instead of
            // copying it, so later changes to its properties are seen through both. A null args
            // throws before this line, in the base constructor call.
            this._message = args.ULogMessage;
        }

        /// <summary>
        /// Constructor for universal log message event arguments.
        /// </summary>
        /// <param name="msg"></param>
        [Obsolete]
        public UniversalLogMsgEventArgs(UniversalLogMessage msg)
            : base(LogLevel.Info, msg.Context, msg.Msg)
        {
            // The message is kept by reference. The base constructor dereferences msg first, so a
            // null msg throws NullReferenceException.
            this._message = msg;
        }

        /// <summary>
        /// Constructor for universal log message event arguments.
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="context"></param>
        /// <param name="msg"></param>
        /// <param name="objectContext"></param>
        /// <param name="timestamp"></param>
        [Obsolete]
        public UniversalLogMsgEventArgs(string msgType, String context, String msg, String objectContext = "", DateTime timestamp = default(DateTime))
            : base(LogLevel.Info, context, msg)
        {
            // Builds a fresh message from the parameters. The base class gets the same context and
            // msg values, so both views hold the same text.
            this._message = new UniversalLogMessage();
            this._message.MsgType = msgType;
            this._message.Context = context;
            this._message.Msg = msg;
            this._message.ObjectContext = objectContext;
            this._message.Timestamp = timestamp;
        }

        /// <summary>
        /// Constructor for universal log message event arguments.
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="baseArgs"></param>
        [Obsolete]
        public UniversalLogMsgEventArgs(string msgType, LogMessageEventArgs baseArgs)
            : base(LogLevel.Info, baseArgs.Context, baseArgs.Message)
        {
            // The timestamp is the DateTime default (January 1 of year 1), not the creation time,
            // and the object context is an empty string. The level is always Info, whatever level
            // baseArgs had.
            this._message = new UniversalLogMessage(msgType, baseArgs.Context, baseArgs.Message, "", new DateTime());
        }
        #endregion // Constructor(s)
    }

    /// <summary>
    /// Universal log changed event arguments.
    /// </summary>
    [Obsolete]
    public class UniversalLogChangedEventArgs : UniversalLogMsgEventArgs
    {
        /// <summary>
        /// Constructor for universal log changed event arguments.
        /// </summary>
        /// <param name="msgargs"></param>
        public UniversalLogChangedEventArgs(UniversalLogMsgEventArgs msgargs) : base(msgargs)
        {
        }
    }

    /// <summary>
    /// Delegate for universal logging.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void UniversalLogChangedEventHandler(object sender, UniversalLogChangedEventArgs e);

    /// <summary>
    /// Delegate for universal logging.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void UniversalLogMsgEventHandler(object sender, UniversalLogMsgEventArgs e);
}
