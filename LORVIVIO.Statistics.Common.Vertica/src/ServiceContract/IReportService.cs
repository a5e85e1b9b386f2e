using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using LORVIVIO.Statistics.Common.Vertica.Report;

namespace LORVIVIO.Statistics.Common.Vertica.ServiceContract
{
    /// <summary>
    /// The WCF contract for the reports service
    /// </summary>
    [ServiceKnownType("GetKnownTypes", typeof(VerticaReportCollection))]
    [ServiceContract]
    public interface IReportService
    {
        #region Methods

        /// <summary>
        /// Runs a report with a specified id and params
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{reportIdentifier}")]
        object RunReport(String reportIdentifier, Object parameters);
        #endregion // Methods
    } // IReportService
} // LORVIVIO.Statistics.Common.Vertica.ServiceContract
