using System;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// Exception relating to failure to configure an XGerator or process
    /// </summary>
    public class ConfigurationException : Exception
    {
        #region Constructors

        /// <summary>
        /// Parameterless form leaves the message to the base Exception default; pass a message when
        /// the cause of the configuration failure is known.
        /// </summary>
        public ConfigurationException() : base()
        {
        }

        public ConfigurationException(string message)
            : base(message)
        {

        }

        public ConfigurationException(string message, Exception inner)
            : base(message, inner)
        {

        }
        #endregion // Constructors   
    }
}
