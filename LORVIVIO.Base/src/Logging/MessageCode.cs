using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Identifies a kind of log message by a prefix of two to five capitals and a number,
    /// written as the prefix followed by four digits (e.g. "CFG0001").
    /// </summary>
    [DataContract(Namespace = CallbackService.LogCallbackServiceNamespace.Namespace)]
    public class MessageCode : IEquatable<MessageCode>
    {
        #region Constants
        /// <summary>
        /// Pattern of a written message code.
        /// </summary>
        private static readonly Regex CodeRegex = new Regex(@"^(?'prefix'[A-Z]{2,5})(?'number'\d{4})$", RegexOptions.Compiled);
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Code prefix (e.g. "CFG").
        /// </summary>
        [DataMember]
        public String Prefix { get; private set; }

        /// <summary>
        /// Code number (e.g. 1 for "CFG0001").
        /// </summary>
        [DataMember]
        public UInt16 Number { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Creates a message code from its prefix and number.
        /// </summary>
        public MessageCode(String prefix, UInt16 number)
        {
            if (prefix == null)
                throw new ArgumentNullException("prefix");
            this.Prefix = prefix;
            this.Number = number;
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Reads a written message code; returns false (and a null code) when the text is not
        /// one.
        /// </summary>
        public static bool TryParse(String text, out MessageCode code)
        {
            code = null;
            if (text == null)
                return (false);

            Match match = CodeRegex.Match(text.Trim());
            if (!match.Success)
                return (false);

            code = new MessageCode(match.Groups["prefix"].Value,
                UInt16.Parse(match.Groups["number"].Value, CultureInfo.InvariantCulture));
            return (true);
        }
        #endregion // Static Methods

        #region Object Overrides
        /// <summary>
        /// The written code: prefix followed by the number as four digits.
        /// </summary>
        public override String ToString()
        {
            return (String.Format(CultureInfo.InvariantCulture, "{0}{1:0000}", this.Prefix, this.Number));
        }

        /// <summary>
        /// Codes are equal when prefix and number are.
        /// </summary>
        public bool Equals(MessageCode other)
        {
            return (other != null && this.Number == other.Number && String.Equals(this.Prefix, other.Prefix));
        }

        public override bool Equals(Object obj)
        {
            return (this.Equals(obj as MessageCode));
        }

        public override int GetHashCode()
        {
            return (this.ToString().GetHashCode());
        }
        #endregion // Object Overrides
    } // MessageCode

    /// <summary>
    /// A message code that also defines the level and format of the message it logs.
    /// </summary>
    [DataContract(Namespace = CallbackService.LogCallbackServiceNamespace.Namespace)]
    public abstract class LoggableMessageCode : MessageCode
    {
        #region Properties
        /// <summary>
        /// Level the message is logged at.
        /// </summary>
        [DataMember]
        public LogLevel Level { get; private set; }

        /// <summary>
        /// Composite format string of the message.
        /// </summary>
        [DataMember]
        public String MessageFormat { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Creates a loggable message code.
        /// </summary>
        protected LoggableMessageCode(String prefix, UInt16 number, LogLevel level, String messageFormat)
            : base(prefix, number)
        {
            this.Level = level;
            this.MessageFormat = messageFormat;
        }
        #endregion // Constructor(s)
    } // LoggableMessageCode
} // LORVIVIO.Base.Logging namespace
