using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Async;
using LORVIVIO.Statistics.Common.Dto.Reports;
using LORVIVIO.Statistics.Common.Report;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Report service.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(AsyncCommandResult))]
    [ServiceKnownType("GetKnownTypes", typeof(ReportKnownTypesBehavior))]
    public interface IReportService : IQueryAsyncService
    {
        #region Methods
        /// <summary>
        /// Return a list of available reports.
        /// </summary>
        [OperationContract]
        List<String> GetAvailableReportList();

        /// <summary>
        /// Return a list of a reports parameters.
        /// </summary>
        [OperationContract]
        List<ReportParameter> GetReportParameters(string identifier);

        /// <summary>
        /// Run a report/query with the specified parameters.
        /// </summary>
        [OperationContract]
        Object RunReport(String identifier, bool forceRegen, List<ReportParameter> parameters);

        /// <summary>
        /// Returns a handle rather than the report itself; poll it through Query with its guid
        /// until the result is ready.
        /// </summary>
        [OperationContract]
        IAsyncCommandResult RunReportAsync(String identifier, bool forceRegen, List<ReportParameter> parameters);

        /// <summary>
        /// Return a list of available stylesheets for the specified report identifier.
        /// </summary>
        [OperationContract]
        List<string> GetReportStylesheetNames(string identifier);

        /// <summary>
        /// Return a specified report stylesheet.
        /// </summary>
        [OperationContract]
        Stream GetReportStylesheet(string identifier, string stylesheet);

        /// <summary>
        /// Return a list of available report presets.
        /// </summary>
        [OperationContract]
        List<ReportPreset> GetPresets();

        /// <summary>
        /// Create a preset.
        /// </summary>
        [OperationContract]
        ReportPreset CreatePreset(ReportPreset preset);

        /// <summary>
        /// Delete a specified preset.
        /// </summary>
        [OperationContract]
        void DeletePreset(String id);
        #endregion // Methods
    } // IReportService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
