using System;

namespace LORVIVIO.Metadata.Parser
{

    /// <summary>
    /// Parser error object.
    /// </summary>
    public class ParserError
    {
        #region Static Variables

        /// <summary>
        /// A fixed label shared by every parser error.
        /// </summary>
        public static readonly String Context = "PSC Parsing";

        #endregion // Static Variables

        #region Properties

        /// <summary>
        /// PSC Filename.
        /// </summary>
        public String Filename
        {
            get;
            set;
        }

        /// <summary>
        /// PSC line number.
        /// </summary>
        public int LineNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Error message.
        /// </summary>
        public String Message
        {
            get;
            set;
        }

        #endregion // Properties
        
        #region Constructor(s)

        /// <summary>
        /// Constructor; from filename, line number, and message.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="lineNumber"></param>
        /// <param name="message"></param>
        public ParserError(String filename, int lineNumber, String message)
        {
            // Values are stored as given, with no checks. All three properties stay publicly
            // settable afterwards.
            this.Filename = filename;
            this.LineNumber = lineNumber;
            this.Message = message;
        }

        #endregion // Constructor(s)
    } // ParserError

} // LORVIVIO.Metadata.Parser namespace
