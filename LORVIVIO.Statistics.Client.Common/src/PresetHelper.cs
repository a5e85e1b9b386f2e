using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.Reports;

namespace LORVIVIO.Statistics.Client.Common
{
    /// <summary>
    /// Creates named report presets over a date range on the statistics server and has the
    /// server cache the reports that take that range.
    /// </summary>
    public class PresetHelper
    {
        #region Constants
        /// <summary>
        /// Names of the report parameters the preset's range fills.
        /// </summary>
        private const String c_startDateParam = "StartDate";
        private const String c_endDateParam = "EndDate";
        #endregion // Constants

        #region Fields
        private readonly IServer m_server;
        private readonly ILog m_log;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public PresetHelper(IServer server, ILog log)
        {
            m_server = server;
            m_log = log;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Creates the preset if no preset of that name exists yet, then runs (without forcing
        /// regeneration) every report that takes a start and end date, so the server caches it.
        /// </summary>
        public void CacheReports(DateTime start, DateTime end, String presetName)
        {
            String startValue = start.ToString("o");
            String endValue = end.ToString("o");
            using (ReportClient client = new ReportClient(m_server))
            {
                if (!client.GetPresets().Any(item => item.Name == presetName))
                {
                    ReportPreset preset = new ReportPreset();
                    preset.Name = presetName;
                    preset.Parameters.Add(new ReportPresetParameter { Key = c_startDateParam, Value = startValue });
                    preset.Parameters.Add(new ReportPresetParameter { Key = c_endDateParam, Value = endValue });
                    client.CreatePreset(preset);
                    m_log.Message("Created report preset '{0}' ({1} - {2}).", presetName, start, end);
                }

                foreach (String identifier in client.GetAvailableReportList())
                {
                    List<ReportParameter> parameters = client.GetReportParameters(identifier);
                    ReportParameter startParam = parameters.FirstOrDefault(item => item.Name == c_startDateParam);
                    ReportParameter endParam = parameters.FirstOrDefault(item => item.Name == c_endDateParam);
                    if (startParam == null || endParam == null)
                    {
                        continue;
                    }

                    startParam.Value = startValue;
                    endParam.Value = endValue;
                    try
                    {
                        client.RunReport(identifier, false, parameters);
                        m_log.Message("Cached report '{0}' for preset '{1}'.", identifier, presetName);
                    }
                    catch (Exception ex)
                    {
                        m_log.ToolException(ex, "Report '{0}' failed for preset '{1}'.", identifier, presetName);
                    }
                }
            }
        }
        #endregion // Public Methods
    } // PresetHelper
} // LORVIVIO.Statistics.Client.Common
