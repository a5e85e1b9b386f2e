/*
 * Builds a report that fetches comparative section export statistics from the statistics server
 * and saves them as a CSV file. Reading GenerationTask creates, on first access, a task that runs
 * GenerateReport. That method calls the web service and, if data arrives, builds the CSV in memory
 * with GenerateComparativeCsv, then copies it to Filename. The CSV has five rows per section, with
 * one column per user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Base.Configuration.Reports;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Base.Logging;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using LORVIVIO.Statistics.Common.Dto.ExportStats;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;
using System.IO;

namespace LORVIVIO.Model.Report.Reports.Map.Exports
{

    public class ComparativeReport : CSVReport, IDynamicReport
    {
        #region Constants

        private const string c_name = "Comparative Export Stat Report";

        private const string c_description = "Report showing comparisons of section export statistics on a per user basis.";

        #endregion

        #region Member Data

        /// <summary>
        /// The private field used for the <see cref="GenerationTask"/> property.
        /// </summary>
        private ITask m_task;
        
        #endregion

        #region Properties

        /// <summary>
        /// The task is created on first access and reused afterwards. It casts its context to
        /// DynamicReportContext, so running it with any other context type throws
        /// InvalidCastException.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (m_task == null)
                {
                    m_task = new ActionTask("Generating report", (context, progress) => GenerateReport((DynamicReportContext)context, progress));
                }
                return m_task;
            }
        }
        
        #endregion

        #region Constructor

        public ComparativeReport()
            : base(c_name, c_description)
        {
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Any failure while fetching is logged and swallowed, leaving comparativeStats null, so no
        /// file is written and any existing file at Filename stays as it was.
        /// </summary>
        private void GenerateReport(DynamicReportContext context, IProgress<TaskProgress> progress)
        {
            ComparativeExportStatDtos comparativeStats = null;
            try
            {
                IStatisticsConfig config = new StatisticsConfig();
                EndpointAddress endpoint = new EndpointAddress(String.Format("http://{0}:{1}/MapExportStats", config.DefaultServer.Address, config.DefaultServer.HttpPort));
                MapExportStatClient mapExportStatClient = new MapExportStatClient(
                    new WebHttpBinding(WebHttpSecurityMode.None) { MaxReceivedMessageSize = 4194304 },
                    endpoint, false);
                // WebHttpBehavior lets calls on this WebHttpBinding endpoint be sent as plain HTTP
                // requests.
                mapExportStatClient.Endpoint.Behaviors.Add(new WebHttpBehavior());
                comparativeStats = mapExportStatClient.GetComparitiveExportStats();
                mapExportStatClient.Close();
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Exception occurred while attempting to retrieve the daily map export stats from the statistics server.");
            }

            if (comparativeStats != null)
            {
                Stream outputStream = GenerateComparativeCsv(comparativeStats);
                if (Filename != null)
                {
                    // FileMode.Create replaces any existing file of that name.
                    using (Stream stream = new FileStream(Filename, FileMode.Create))
                    {
                        // Rewinding ensures the whole CSV is copied, from its first byte.
                        outputStream.Position = 0;
                        outputStream.CopyTo(stream);
                    }
                }
            }
        }

        private Stream GenerateComparativeCsv(ComparativeExportStatDtos comparativeStats)
        {
            Stream outputStream = new MemoryStream();
            StreamWriter writer = new StreamWriter(outputStream);

            if (comparativeStats != null)
            {
                // Sorting by section and then by username makes GroupBy, which keeps source order,
                // produce sections in alphabetical order with users in alphabetical order inside
                // each. Every row of a section then lists users in the same order, so the columns
                // line up.
                IOrderedEnumerable<ComparativeExportStatDto> sectionsAndNames =
                    comparativeStats.Items.OrderBy(item => item.SectionName).ThenBy(item => item.Username);
                IEnumerable<IGrouping<String, ComparativeExportStatDto>> groupedBySections =
                    sectionsAndNames.GroupBy(item => item.SectionName);

                foreach (IGrouping<String, ComparativeExportStatDto> subList in groupedBySections)
                {
                    // For example, section "A" with users bob and ann gives "A - Name,ann,bob". In
                    // the time rows below, a null time becomes an empty cell, so each value stays
                    // under its user's column.
                    String namesRow = String.Format("{0} - Name,{1}", subList.Key, String.Join(",", subList.Select(item => item.Username)));
                    String totalTime = String.Format("{0} - Total Time,{1}", subList.Key, String.Join(",", subList.Select(item => item.TotalTime != null ? TruncateTimeSpan((TimeSpan)item.TotalTime).ToString() : "")));
                    String exportTime = String.Format("{0} - Export Time,{1}", subList.Key, String.Join(",", subList.Select(item => item.ExportTime != null ? TruncateTimeSpan((TimeSpan)item.ExportTime).ToString() : "")));
                    String buildTime = String.Format("{0} - Build Time,{1}", subList.Key, String.Join(",", subList.Select(item => item.BuildTime != null ? TruncateTimeSpan((TimeSpan)item.BuildTime).ToString() : "")));
                    String dates = String.Format("{0} - Date,{1}", subList.Key, String.Join(",", subList.Select(item => item.ExportDate)));
                    writer.WriteLine(namesRow);
                    writer.WriteLine(totalTime);
                    writer.WriteLine(exportTime);
                    writer.WriteLine(buildTime);
                    writer.WriteLine(dates);
                }

                // Flushing moves the writer's buffered text into the memory stream before it is
                // rewound; without it the stream could be empty or incomplete. The writer is not
                // disposed, because that would close the returned stream.
                writer.Flush();
                outputStream.Position = 0;
            }

            return outputStream;
        }

        #endregion
    }
} // LORVIVIO.Model.Report.Reports.Map.Exports namespace
