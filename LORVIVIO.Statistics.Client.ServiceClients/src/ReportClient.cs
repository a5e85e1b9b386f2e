using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Async;
using LORVIVIO.Statistics.Common.Dto.Reports;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Client proxy for report running and report presets. It also implements IQueryAsyncService,
    /// so the same instance can start an async report and later poll it with Query.
    /// </summary>
    public class ReportClient : ClientBaseEx<IReportService>, IReportService,
        IQueryAsyncService
    {
        #region Constructor
        public ReportClient()
            : base()
        {
        }

        /// <summary>
        /// displayMessageBox is handed to the base wrapper and decides whether failures are shown
        /// in a message box.
        /// </summary>
        public ReportClient(bool displayMessageBox)
            : base(displayMessageBox)
        {

        }

        /// <summary>
        /// Talks to the given statistics server.
        /// </summary>
        public ReportClient(LORVIVIO.Statistics.Common.Config.IServer server)
            : base(server)
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public ReportClient(Binding binding, EndpointAddress remoteAddress, bool displayMessageBox)
            : base(binding, remoteAddress, displayMessageBox)
        {
        }
        #endregion // Constructor

        #region IReportService Methods
        /// <summary>
        /// Return a list of available reports.
        /// </summary>
        public List<String> GetAvailableReportList()
        {
            // The names returned here are the identifiers the other report calls expect.
            return ExecuteCommand<List<String>>
                (()=>Channel.GetAvailableReportList());
        }

        /// <summary>
        /// Return a list of a reports parameters.
        /// </summary>
        public List<ReportParameter> GetReportParameters(string identifier)
        {
            return ExecuteCommand<List<ReportParameter>>
                (()=>Channel.GetReportParameters(identifier));
        }

        /// <summary>
        /// Run a report/query with the specified parameters.
        /// </summary>
        public Object RunReport(String identifier, bool forceRegen, List<ReportParameter> parameters)
        {
            // forceRegen is passed through unchanged; the result is typed as Object because its
            // shape depends on the report.
            return ExecuteCommand<Object>(()=>Channel.RunReport(identifier, forceRegen, parameters));
        }

        /// <summary>
        /// Returns a handle rather than the report itself; poll it through Query with its guid
        /// until the result is ready.
        /// </summary>
        public IAsyncCommandResult RunReportAsync(String identifier, bool forceRegen, List<ReportParameter> parameters)
        {
            return ExecuteCommand<IAsyncCommandResult>
                (()=>Channel.RunReportAsync(identifier, forceRegen, parameters));
        }

        /// <summary>
        /// Return a list of available stylesheets for the specified report identifier.
        /// </summary>
        public List<string> GetReportStylesheetNames(string identifier)
        {
            return ExecuteCommand<List<string>>
                (()=>Channel.GetReportStylesheetNames(identifier));
        }

        /// <summary>
        /// Return a specified report stylesheet.
        /// </summary>
        public Stream GetReportStylesheet(string identifier, string stylesheet)
        {
            // The caller owns the returned stream and must dispose it.
            return ExecuteCommand<Stream>
                (()=>Channel.GetReportStylesheet(identifier, stylesheet));
        }

        /// <summary>
        /// Return a list of available report presets.
        /// </summary>
        public List<ReportPreset> GetPresets()
        {
            return ExecuteCommand<List<ReportPreset>>(()=>Channel.GetPresets());
        }

        /// <summary>
        /// Create a preset.
        /// </summary>
        public ReportPreset CreatePreset(ReportPreset preset)
        {
            return ExecuteCommand<ReportPreset>(()=>Channel.CreatePreset(preset));
        }

        /// <summary>
        /// Delete a specified preset.
        /// </summary>
        public void DeletePreset(String id)
        {
            ExecuteCommand(()=>Channel.DeletePreset(id));
        }
        #endregion // IReportService Methods

        #region IQueryAsyncService Methods
        /// <summary>
        /// Async query method.
        /// </summary>
        public IAsyncCommandResult Query(String guid)
        {
            // Takes the guid of a command started by RunReportAsync and returns its current state.
            return ExecuteCommand<IAsyncCommandResult>(()=>Channel.Query(guid));
        }
        #endregion // IQueryAsyncService Methods
    }

} // LORVIVIO.Statistics.Client.ServiceClients namespace
