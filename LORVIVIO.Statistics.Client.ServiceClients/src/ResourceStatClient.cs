using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Model.Statistics.Platform;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Client proxy for uploading resource statistics. It has a single write operation, and that
    /// call goes through the shared error wrapper.
    /// </summary>
    public class ResourceStatClient : ClientBaseEx<IResourceStatService>, IResourceStatService
    {
        #region Constructors
        public ResourceStatClient()
            : base()
        {
        }

        /// <summary>
        /// displayMessageBox is passed to the base wrapper and controls whether failures are shown
        /// in a message box.
        /// </summary>
        public ResourceStatClient(bool displayMessageBox)
            : base(displayMessageBox)
        {

        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ResourceStatClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public ResourceStatClient(IServer server)
            : base(server)
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public ResourceStatClient(Binding binding, EndpointAddress remoteAddress, bool displayMessageBox)
            : base(binding, remoteAddress, displayMessageBox)
        {
        }
        #endregion // Constructors

        #region IResourceStatService Methods
        /// <summary>
        /// Create an array of resource stats.
        /// </summary>
        public void CreateResourceStats(List<ResourceStat> stats)
        {
            // The whole list goes in one service call, so a failure affects the full batch.
            ExecuteCommand(()=>Channel.CreateResourceStats(stats));
        }
        #endregion // IResourceStatService Methods
    } // ResourceStatClient
} // LORVIVIO.Statistics.Client.ServiceClients namespace
