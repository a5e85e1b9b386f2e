using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.SceneXml;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Forwards scene xml operations to the channel through the shared error handling.
    /// </summary>
    public class SceneXmlManipulationClient : ClientBaseEx<ISceneXmlManipulationService>, ISceneXmlManipulationService
    {
        #region Constructor(s)
        /// <summary>
        /// Talks to the given statistics server.
        /// </summary>
        public SceneXmlManipulationClient(IServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Lets a caller supply the binding and address in code.
        /// </summary>
        public SceneXmlManipulationClient(Binding binding, EndpointAddress remoteAddress, Boolean displayMessageBox)
            : base(binding, remoteAddress, displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region ISceneXmlManipulationService Methods
        /// <summary>
        /// Stores the objects and materials of a scene xml file.
        /// </summary>
        public void PopulateSceneXmlFile(String filename, Scene scene)
        {
            ExecuteCommand(() => Channel.PopulateSceneXmlFile(filename, scene));
        }
        #endregion // ISceneXmlManipulationService Methods
    } // SceneXmlManipulationClient
} // LORVIVIO.Statistics.Client.ServiceClients
