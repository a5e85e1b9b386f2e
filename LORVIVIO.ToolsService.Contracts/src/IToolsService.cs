using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;

namespace LORVIVIO.ToolsService.Contracts
{
    /// <summary>
    /// Interface for a tools service.  A tools service is a .Net 
    /// assembly containing a class that implements this interface.
    /// </summary>
    public interface IToolsService
    {
        #region Properties

        /// <summary>
        /// The name of this service.
        /// </summary>
        string ServiceName { get; }

        /// <summary>
        /// The description of this service.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The current service status.
        /// </summary>
        ServiceState Status { get; }
        #endregion
        
        #region Methods

        /// <summary>
        /// Start the tools service.
        /// </summary>
        void Start(IUniversalLog log, IConfig config);
        
        /// <summary>
        /// Stop the tools service.
        /// </summary>
        void Stop(IUniversalLog log);
        #endregion
    } // IToolsService
}
