using System;

namespace LORVIVIO.Base
{
    /// <summary>
    /// Result of an operation: success, or failure with an error message.
    /// </summary>
    public class rageStatus
    {
        #region Member Data
        private String m_errorMessage;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// A successful status.
        /// </summary>
        public rageStatus()
        {
            m_errorMessage = null;
        }

        /// <summary>
        /// A failed status with the given error message.
        /// </summary>
        public rageStatus(String errorMessage)
        {
            m_errorMessage = errorMessage ?? String.Empty;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Whether the operation succeeded.
        /// </summary>
        public bool Success()
        {
            return (m_errorMessage == null);
        }

        /// <summary>
        /// The error message; empty on success.
        /// </summary>
        public override string ToString()
        {
            return (m_errorMessage ?? String.Empty);
        }
        #endregion // Public Methods
    }
}
