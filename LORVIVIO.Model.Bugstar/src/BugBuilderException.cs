namespace LORVIVIO.Model.Bugstar
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Bug builder exception class
    /// </summary>
    public class BugBuilderException : Exception
    {
        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public BugBuilderException()
        { 
        }
        
        /// <summary>
        /// Message constructor
        /// </summary>
        public BugBuilderException(String message)
            : base(message)
        {
        }
        
        /// <summary>
        /// Message and inner exception constructor
        /// </summary>
        public BugBuilderException(String message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialisation constructor
        /// </summary> 
        public BugBuilderException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        {
        }
        #endregion // Constructors
    } // BugBuilderException
}
