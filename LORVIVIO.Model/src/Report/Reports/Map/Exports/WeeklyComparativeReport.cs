using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.ExportStats;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Model.Report.Reports.Map.Exports
{
    /// <summary>
    /// Exports the weekly section export statistics as a csv file
    /// </summary>
    public class WeeklyComparativeReport : CSVReport, IDynamicReport
    {
        #region Constants
        /// <summary>
        /// The name of the report
        /// </summary>
        private const string c_name = "Weekly Export Stat Report";

        /// <summary>
        /// The description of the report
        /// </summary>
        private const string c_description = "Report showing comparisons of section export statistics on a per week basis.";
        #endregion // Constants

        #region Properties

        /// <summary>
        /// Returns the task that needs to have been run before exports can take place.
        /// </summary>
        public ITask GenerationTask
        {
            get
            {
                if (this.m_task == null)
                {
                    this.m_task = new ActionTask("Generating report", (context, progress) => GenerateReport((DynamicReportContext)context, progress));
                }
                return m_task;
            }
        }

        #endregion ITask

        #region Private members
        private ITask m_task = null;
        #endregion // Private members

        #region Constructor

        public WeeklyComparativeReport()
            : base(WeeklyComparativeReport.c_name, WeeklyComparativeReport.c_description)
        {
        }

        #endregion // Constructor

        /// <summary>
        /// Retrieves the weekly export stats from the statistics server and writes them to the report file
        /// </summary>
        private void GenerateReport(DynamicReportContext context, IProgress<TaskProgress> progress) 
        {
            // Grab the data from the stats server
            WeeklyExportStatDtos weeklyStats = null;
            
            try
            {
                // Every failure while building the client or calling the service lands in the
                // catch below, which only logs; weeklyStats then stays null and no file is written
                // at all.
                IStatisticsConfig serverConfig = new StatisticsConfig();
                IServiceHostConfig serverHostCfg = serverConfig.DefaultServer as IServiceHostConfig;
                EndpointAddress serverAddress = new EndpointAddress(
                    String.Format("http://{0}:{1}/MapExportStats", serverHostCfg.Address, serverHostCfg.HttpPort));
                MapExportStatClient serviceProxy = new MapExportStatClient(
                    new WebHttpBinding(WebHttpSecurityMode.None) { MaxReceivedMessageSize = 20971520 }, serverAddress, false);
                // The web behaviour is needed for the REST-style endpoint reached over
                // WebHttpBinding; without it the channel does not map the contract onto HTTP
                // requests.
                serviceProxy.Endpoint.Behaviors.Add(new WebHttpBehavior());

                weeklyStats = serviceProxy.GetWeeklyExportStats();
                // Close is reached only when the call succeeds; on an exception the proxy is left
                // to be collected.
                serviceProxy.Close();
            }
            catch (Exception ex)
            {
                LORVIVIO.Base.Logging.Log.Log__Exception(ex, "Exception occurred while attempting to retrieve the daily map export stats from the statistics server.");
            }

            if (null != weeklyStats)
            {
                // Generate the export stat csv
                Stream weeklyCsv = this.GenerateWeeklyCsv(weeklyStats);

                // With no file name set, the CSV is still built in memory but then dropped.
                if (null != this.Filename)
                {
                    // FileMode.Create truncates an existing report instead of appending to it.
                    using (Stream mapStream = new FileStream(this.Filename, FileMode.Create))
                    {
                        // Rewound here as well, so the copy starts from the first byte whatever
                        // the generator left the position at.
                        weeklyCsv.Position = 0;
                        weeklyCsv.CopyTo(mapStream);
                    }
                }
            }
        }

        /// <summary>
        /// Generates a memory stream containing the data for exporting into a csv file
        /// </summary>
        /// <param name="weeklyStats">Dtos</param>
        /// <returns>memory stream containing the data</returns>
        private Stream GenerateWeeklyCsv(WeeklyExportStatDtos weeklyStats)
        {            
            // The writer is left open on purpose: disposing it would also close the memory stream
            // before the caller copies it out.
            Stream returnValue = new MemoryStream();
            StreamWriter writer = new StreamWriter(returnValue);

            if (null != weeklyStats)
            {
                // Grab the start date of each week
                IList<DateTime> weeks = weeklyStats.Items.Select(item => item.StartOfWeek).ToList();

                // Get all unique section names
                IList<string> sections = weeklyStats.Items.SelectMany(item => item.SectionStats)
                    .Select(item => item.SectionName).Distinct().OrderBy(item => item).ToList();

                // Pipe time data into flattened dictionary
                IDictionary<DateTime, Dictionary<string, double>> weeklyTimes = weeklyStats.Items.ToDictionary(item => item.StartOfWeek, 
                    item => item.SectionStats.ToDictionary(sitem => sitem.SectionName, sitem => sitem.AverageExportTime));

                // We have all of the dates and data we need, now output the csv part by part
                StringBuilder rowBuilder = new StringBuilder();

                // 1) First output the header
                rowBuilder.Append("Section Name");
                // Columns follow the order in which the service returns the weeks; they are not
                // sorted here. The header and every data row walk the same list, so the columns
                // stay aligned.
                foreach (DateTime week in weeks)
                {
                    // The end date is only for the label: a week starting on the 1st is shown as
                    // 1st-7th. Dates use the short date pattern of the current culture, so a
                    // culture whose short date holds a comma would split the column.
                    DateTime endOfWeek = week.AddDays(6);
                    rowBuilder.Append(String.Format(",{0}-{1}", week.ToString("d"), endOfWeek.ToString("d")));
                }
                writer.WriteLine(rowBuilder.ToString());

                // 2) Then output a row for each section
                foreach (string section in sections)
                {
                    // One builder is reused for every row, so it has to be cleared or the row text
                    // would pile up.
                    rowBuilder.Clear();

                    // Output the section name
                    rowBuilder.Append(section);

                    // Now one for each week of the time
                    foreach (DateTime week in weeks)
                    {
                        // The comma is written even when a section has no time for that week,
                        // which leaves an empty cell and keeps later columns in place.
                        rowBuilder.Append(",");

                        if (weeklyTimes.ContainsKey(week) && weeklyTimes[week].ContainsKey(section))
                        {
                            // The average seconds are cut to whole seconds by the int cast, so
                            // 125.9 becomes 2 minutes 5 seconds; a value above int.MaxValue
                            // overflows.
                            TimeSpan exportTime = new TimeSpan(0, 0, (int)weeklyTimes[week][section]);
                            rowBuilder.Append(TruncateTimeSpan(exportTime));
                        }
                    }

                    writer.WriteLine(rowBuilder.ToString());
                }                

                // Flush is needed before rewinding, or buffered text never reaches the memory
                // stream.
                writer.Flush();
                returnValue.Position = 0;
            }

            return returnValue;
        }
    }
}
