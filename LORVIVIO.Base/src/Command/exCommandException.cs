using System;

namespace LORVIVIO.Base.Command
{
    /// <summary>
    /// cCommandManager catches this type but does nothing with it, so it never reaches the code
    /// that called Do, Undo or Redo.
    /// </summary>
    public class exCommandException : Exception
    {
        #region Properties and Associated Member Data
        /// <summary>
        /// Command that threw the exception
        /// </summary>
        public iCommand Command
        {
            get { return m_Command; }
            private set { m_Command = value; }
        }
        private iCommand m_Command;
        #endregion // Properties and Associated Member Data

        #region Constructors
        /// <summary>
        /// Constructors.
        /// </summary>
        /// <param name="command">Command that threw the exception.</param>
        public exCommandException(iCommand command)
            : base()
        {
            // The command may be null, since nothing here checks it.
            this.Command = command;
        }

        /// <summary>
        /// Constructors.
        /// </summary>
        /// <param name="command">Command that threw the exception.</param>
        /// <param name="message">Error message.</param>
        public exCommandException(iCommand command, String message)
            : base(message)
        {
            this.Command = command;
        }

        /// <summary>
        /// Constructors.
        /// </summary>
        /// <param name="command">Command that threw the exception.</param>
        /// <param name="message">Error message.</param>
        /// <param name="innerException">Inner exception triggering this exception.</param>
        public exCommandException(iCommand command, String message, Exception innerException)
            : base(message, innerException)
        {
            this.Command = command;
        }
        #endregion // Constructors
    }

} // LORVIVIO.Base.Command namespace
