using System;

namespace LORVIVIO.Services.Configuration.Exceptions
{

    /// <summary>
    /// Thrown when a service contract type named by the configuration cannot be found.
    /// </summary>
    public class ServiceTypeNotFoundException : Exception
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; specifying the message and the name of the type that was not found.
        /// </summary>
        public ServiceTypeNotFoundException(String message, String typeName)
            : base(message)
        {
            this.TypeName = typeName;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Name of the contract type that was not found.
        /// </summary>
        public String TypeName { get; private set; }
        #endregion // Properties
    }

} // LORVIVIO.Services.Configuration.Exceptions namespace
