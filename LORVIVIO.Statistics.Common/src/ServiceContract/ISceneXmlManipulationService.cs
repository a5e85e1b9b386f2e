using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.SceneXml;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's scene xml manipulation service.
    /// </summary>
    [ServiceContract]
    public interface ISceneXmlManipulationService
    {
        #region Methods
        /// <summary>
        /// Stores the objects and materials of a scene xml file.
        /// </summary>
        [OperationContract]
        void PopulateSceneXmlFile(String filename, Scene scene);
        #endregion // Methods
    } // ISceneXmlManipulationService
} // LORVIVIO.Statistics.Common.ServiceContract
