using System;

namespace LORVIVIO.Configuration
{

    /// <summary>
    /// The exception that is thrown when the requested target is not found
    /// in the current configuration.
    /// </summary>
    public class TargetNotFoundException : ConfigurationException
    {
        #region Properties
        /// <summary>
        /// The platform that the exception relates to.
        /// </summary>
        public string Platform { get; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="TargetNotFoundException"/> class.
        /// </summary>
        public TargetNotFoundException(string message, string platform)
            : base(message)
        {
            // Platform is kept so handlers can report which platform had no matching target; it
            // may be null because the constructor does not check it.
            this.Platform = platform;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetNotFoundException"/> class with 
        /// a specified error message and a reference to the inner exception that is the cause
        /// of this exception.
        /// </summary>
        public TargetNotFoundException(String message, String platform, System.Exception inner)
            : base(message, inner)
        {
            // Same as the two-argument constructor, but keeps the inner exception so the original
            // cause stays in the chain.
            this.Platform = platform;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Configuration namespace
