using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CrtImplementationDetails
{
    ///------------------------------------------------------------------------------
    ///<summary>
    /// Base module load exception.
    ///</summary>
    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        #region ModuleLoadException() -  Standard Constructors
        ///--------------------------------------------------------------------------
        ///<summary>
        /// Standard constructor.  This constructor supports the standard module load
        /// exception pattern.
        ///</summary>
        ///<param name="message">
        /// Message for the exception.
        ///</param>
        ///<param name="innerException">
        /// Inner <see cref="System.Exception"/> for the exception.
        ///</param>
        public ModuleLoadException(String message, System.Exception innerException)
        : base(message, innerException)
        {
        }

        ///--------------------------------------------------------------------------
        ///<summary>
        /// Standard constructor.  This constructor supports the standard module load
        /// exception pattern.
        ///</summary>
        ///<param name="message">
        /// Message for the exception.
        ///</param>
        public ModuleLoadException(String message)
        : base(message)
        {
        }
        #endregion
    
        #region ModuleLoadException() - Serializable Constructor
        ///--------------------------------------------------------------------------
        ///<summary>
        /// Serialization constructor.  This constructor supports the standard module
        /// load exception pattern.
        ///</summary>
        ///<param name="info">
        /// <see cref="SerializationInfo"/> for the exception. 
        ///</param>
        ///<param name="context">
        /// <see cref="StreamingContext"/> for the exception. 
        ///</param>
        protected ModuleLoadException(SerializationInfo info,
                                      StreamingContext context)
        : base(info, context)
        {
        }
        #endregion
    
        #region Format String Properties
        ///<summary>
        /// Format string for nested exceptions.
        ///</summary>
        public const String Nested = 
            "A nested exception occurred after the " +
            "primary exception that caused the C++ module to " +
            "fail to load.\n";
        #endregion
    }
};
