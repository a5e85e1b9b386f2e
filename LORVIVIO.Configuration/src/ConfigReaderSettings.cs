using System;
using LORVIVIO.Base;
namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Controls what the <c>ConfigReader</c> will actually load.
    /// </summary>
    public sealed class ConfigReaderSettings
    {
        #region Member Data

        /// <summary>
        /// Set once in the constructor, so every read through these settings uses the same
        /// environment.
        /// </summary>
        private readonly IEnvironment _environment;
        #endregion // Member Data

        #region Constructor

        /// <summary>
        /// Constructor, which takes the environment to use on read.
        /// </summary>
        public ConfigReaderSettings(IEnvironment environment)
        {
            // Rejecting null here lets the Environment property always return a usable environment
            // to the reader.
            if (environment == null)
                throw new ArgumentNullException("environment");
            _environment = environment;
        }
        #endregion // Constructor

        #region Properties

        /// <summary>
        /// Get the environment that we're using on read.
        /// </summary>
        public IEnvironment Environment
        {
            get { return _environment; }
        }
        #endregion // Properties
    } // ConfigReaderSettings
} // LORVIVIO.Configuration
