using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
    #region ModuleUninitializer
    ///------------------------------------------------------------------------------
    ///<summary>
    /// Uninitializes a mixed assembly. An assembly might necessitate such a
    /// mechanism if it requires processing at process shutdown, or because the 
    /// runtime does not support unloading mixed or unmanaged assemblies.
    ///</summary>
    internal class ModuleUninitializer : System.Collections.Stack
    {
        #region ModuleUninitializer() -  Singleton Constructor.
        ///--------------------------------------------------------------------------
        ///<summary>
        /// Default singleton constructor.
        ///</summary>
        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The static constructor builds the only instance, and that instance registers its
            // unload handlers as it is constructed.
            _ModuleUninitializer = new ModuleUninitializer();
        }
        #endregion

        ///--------------------------------------------------------------------------
        ///<summary>
        /// This constructor is private, preventing external instantiation.
        ///</summary>
        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // Register our event handlers so that we get uninitialize notifications

            EventHandler singletonDomainUnloadHandler = 
                new EventHandler(this.SingletonDomainUnload);

            // Hooks both events because DomainUnload is not raised for the default AppDomain;
            // ProcessExit covers that case. Both call the same handler.
            AppDomain.CurrentDomain.DomainUnload += 
                singletonDomainUnloadHandler;

            AppDomain.CurrentDomain.ProcessExit += 
                singletonDomainUnloadHandler;
        }

        ///--------------------------------------------------------------------------
        ///<summary>
        /// This Method adds an EventHandler to the internal list, the EventHandler
        /// will be <see cref="Push">pushed</see> onto the ModuleUninitializer stack
        /// and thus be added to the beginning of the list for execution.
        ///</summary>
        ///<param name='handler'>EventHandler to be called upon uninitialization.</param>
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // Enter with a ref flag means Exit runs only when the lock was really taken, even if
            // an exception lands during Enter.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lock, ref lockTaken);
                // The handler is prepared ahead of time so it can run during shutdown without
                // needing to be compiled then.
                RuntimeHelpers.PrepareDelegate(handler);
                // This is a stack, so handlers added later run earlier at unload.
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lock);
                }
            }
        }

        /// <summary>
        /// Runs during domain unload or process exit. PrePrepareMethod lets it be prepared ahead of
        /// that time.
        /// </summary>
        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(_lock, ref lockTaken);

                // Enumerating the Stack yields newest first. Handlers run while the lock is held,
                // so an AddHandler from another thread waits until all of them finish. An
                // exception from one handler stops the rest.
                foreach (EventHandler uninitializer in this)
                {
                    uninitializer(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_lock);
                }
            }
        }

        #region Fields
            /// <summary>
            /// Shared by AddHandler and the unload handler, so the list is not changed while it is
            /// being walked.
            /// </summary>
            static Object _lock = new object();

            internal static ModuleUninitializer _ModuleUninitializer = null;
        #endregion
    }
    #endregion ModuleUninitialize

    #region OpenMPWithMultipleAppdomainsException
    ///------------------------------------------------------------------------------
    ///<summary>
    /// This <see cref="System.Exception">exception</see> is thrown when OpenMP is being 
    /// used within an AppDomain that is not the default AppDomain of the process.
    /// Please refer to the .NET Framework documentation on how to make an
    /// executable's <see cref="AppDomain.CurrentDomain">CurrentDomain</see> the
    /// default AppDomain of the process.  Alternatively, users may remove the
    /// dependency on the C-Runtime library.
    ///</summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        #region OpenMP() - Serializable Constructor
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
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, 
                                                        StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    
        #region OpenMP() - Standard Constructors
        ///--------------------------------------------------------------------------
        ///<summary>
        /// Standard constructor.
        ///</summary>
        public OpenMPWithMultipleAppdomainsException()
        {
        }
        #endregion
        
    }

    #endregion
    #region Exception
    ///------------------------------------------------------------------------------
    ///<summary>
    /// Base exception of this namespace.
    ///</summary>
    [Serializable]
    internal class Exception : System.Exception
    {
        #region Exception() - Serializable Constructor
        ///--------------------------------------------------------------------------
        ///<summary>
        /// Serialization constructor.
        ///</summary>
        ///<param name="info">
        /// <see cref="SerializationInfo"/> for the exception. 
        ///</param>
        ///<param name="context">
        /// <see cref="StreamingContext"/> for the exception. 
        ///</param>
        protected Exception(SerializationInfo info, 
                            StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Exception() - Standard Constructors
        ///--------------------------------------------------------------------------
        ///<summary>
        /// Standard constructor.
        ///</summary>
        ///<param name="message">
        /// Message for the exception.
        ///</param>
        ///<param name="innerException">
        /// Inner <see cref="System.Exception"/> for the exception.
        ///</param>
        public Exception(String message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        ///--------------------------------------------------------------------------
        ///<summary>
        /// Standard constructor.
        ///</summary>
        ///<param name="message">
        /// Message for the exception.
        ///</param>
        public Exception(String message)
            : base(message)
        {
        }
        #endregion
    }
    #endregion
    #region ModuleLoadExceptionHandlerException
    ///------------------------------------------------------------------------------
    ///<summary>
    /// Module load exception that also carries the
    /// <see cref="System.Exception">exception</see> thrown from the
    /// exception handler.
    ///</summary>
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        #region ModuleLoadExceptionHandlerException() -  Standard Constructors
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
        ///<param name="nestedException">
        /// <see cref="System.Exception"/> thrown from the exception handler.
        ///</param>
        public ModuleLoadExceptionHandlerException(String message, 
                                                    System.Exception innerException, 
                                                    System.Exception nestedException)
            : base(message, innerException)
        {
            // The nested exception is the one thrown from the handler while the inner exception
            // was being handled.
            NestedException = nestedException;
        }
        #endregion
        
        #region ModuleLoadExceptionHandlerException() - Serializable Constructor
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
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, 
                                                       StreamingContext context)
            : base(info, context)
        {
            // The key "NestedException" must match the one written in GetObjectData, or
            // deserialization fails.
            NestedException = (System.Exception)info.GetValue(
                                            "NestedException", 
                                            typeof(System.Exception));
        }
        #endregion
    
        #region ToString() - Public Member Function
        ///--------------------------------------------------------------------------
        ///<summary>
        /// Retrieve string representation of module load 
        /// exception handler exception.
        ///</summary>
        ///<returns>String representation of the exception.</returns>
        public override String ToString()
        {
            // Missing inner or nested exceptions become empty sections rather than the text
            // "null".
            String innerString = 
                InnerException != null ?
                InnerException.ToString()
                :
                String.Empty;

            String nestedString = 
                NestedException != null ?
                NestedException.ToString()
                :
                String.Empty;

            // Fills formatString as {0} type, {1} message, {2} primary exception, {3} nested
            // exception.
            return String.Format(
                        formatString,
                        GetType(),
                        Message != null ? Message : String.Empty,
                        innerString != null ? innerString : String.Empty,
                        nestedString != null ? nestedString : String.Empty
                        );
        }
        #endregion
        
        #region GetObjectData() - Public Member Function
        ///--------------------------------------------------------------------------
        ///<summary>
        /// Retrieve object data for module load exception handler exception.
        ///</summary>
        ///<param name="info">Serialization information.</param>
        ///<param name="context">Streaming context for serialization.</param>
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, 
                                           StreamingContext context)
        {
            // The base data is written first so the standard exception fields are stored alongside
            // the nested one.
            base.GetObjectData(info, context);
            // Stored with the declared type System.Exception so the serialization constructor can
            // read it back under the same key.
            info.AddValue("NestedException", 
                          NestedException, 
                          typeof(System.Exception));
        }
        #endregion
        
        #region NestedException - Public Accessor Property
        ///--------------------------------------------------------------------------
        ///<summary>
        /// <see cref="System.Exception">Exception</see> thrown from the
        /// exception handler.
        ///</summary>
        public System.Exception NestedException
        {
            set
            {
                m_nestedException = value;
            }
            
            get
            {
                return m_nestedException;
            }
        }
        #endregion
    
        #region m_nestedException - Private Member Field
        ///<summary>
        /// Private <see cref="System.Exception">exception</see> value for
        /// accessor property.
        ///</summary>
        private System.Exception m_nestedException;
        #endregion 
        #region Format String Properties
        ///<summary>
        /// Format string for <see cref="ToString">string representation
        /// of exception</see>.
        ///</summary>
        private const String formatString =
            "\n{0}: {1}\n" +
            "--- Start of primary exception ---\n{2}\n" + 
            "--- End of primary exception ---\n\n" +
            "--- Start of nested exception ---\n{3}\n" +
            "--- End of nested exception ---\n";
        #endregion    
    }
    #endregion ModuleLoadExceptionHandlerException
}
