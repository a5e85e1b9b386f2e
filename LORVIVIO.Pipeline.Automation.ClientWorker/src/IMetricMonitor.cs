using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.UniversalLog.Util;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// Collects the metrics the game writes for each test location while a smoke test runs, scores
    /// them against the last published results (the baseline), and publishes them: a row per
    /// location in the metrics CSV (the next run's baseline), the smoke test database when one is
    /// configured, and a mail to the recipients when a metric got worse than its threshold.
    /// The game writes one metrics file per location (an XML file whose name holds the location
    /// name) into the metrics directory.
    /// </summary>
    internal abstract class IMetricMonitor
    {
        #region Constants
        protected static readonly String LOG_CTX = "Metric Monitor";

        private static readonly String METRICS_LOCATIONS = "Metrics Locations";
        private static readonly String METRICS_DIRECTORY = "Metrics Directory";
        private static readonly String DB_SERVER_NAME = "DB Server Name";
        private static readonly String DB_NAME = "DB Name";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Name of the metrics (names the CSV file and the mail).
        /// </summary>
        protected String MetricName;

        protected IEnumerable<String> LocationNames;
        protected PerfMetrics[] LocationPerfMetrics;
        protected PerfMetrics[] LocationBaseline;
        protected bool[] LocationProcessed;
        protected int[] LocationMetricsScore;
        protected String[] LocationLastProcessed;
        protected DateTime[] LocationLastProcessedDataTime;
        protected IPerfMetrics Thresholds;

        protected String DBServerName;
        protected String DBName;
        protected String MetricsDirectory;

        /// <summary>
        /// Body of the results mail.
        /// </summary>
        protected StringBuilder Body = new StringBuilder();

        protected CommandOptions Options;
        protected IDictionary<String, Object> Parameters;
        protected LORVIVIO.Platform.Platform Platform;
        protected String ExePath;
        protected IUniversalLog Log;
        protected IBranch Branch;
        protected IList<String> MailRecipients;
        protected IList<ISmoketestTarget> Targets;
        #endregion // Properties

        #region Constructor(s)
        protected IMetricMonitor(CommandOptions options, IDictionary<String, Object> parameters, LORVIVIO.Platform.Platform platform, String exePath, IUniversalLog log, IBranch branch, IList<String> mailRecipients, IList<ISmoketestTarget> targets)
        {
            this.Options = options;
            this.Parameters = parameters;
            this.Platform = platform;
            this.ExePath = exePath;
            this.Log = log;
            this.Branch = branch;
            this.MailRecipients = mailRecipients ?? new List<String>();
            this.Targets = targets;

            String locations = parameters.ContainsKey(METRICS_LOCATIONS) ? (String)parameters[METRICS_LOCATIONS] : String.Empty;
            this.LocationNames = locations.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToList();
            this.MetricsDirectory = parameters.ContainsKey(METRICS_DIRECTORY) ?
                Environment.ExpandEnvironmentVariables((String)parameters[METRICS_DIRECTORY]) : Path.Combine(branch.Build, "metrics");
            this.DBServerName = parameters.ContainsKey(DB_SERVER_NAME) ? (String)parameters[DB_SERVER_NAME] : null;
            this.DBName = parameters.ContainsKey(DB_NAME) ? (String)parameters[DB_NAME] : null;

            int count = this.LocationNames.Count();
            this.LocationPerfMetrics = new PerfMetrics[count];
            this.LocationBaseline = new PerfMetrics[count];
            this.LocationProcessed = new bool[count];
            this.LocationMetricsScore = new int[count];
            this.LocationLastProcessed = new String[count];
            this.LocationLastProcessedDataTime = new DateTime[count];
        }
        #endregion // Constructor(s)

        #region Abstract Methods
        /// <summary>
        /// Make the per-location metrics and the thresholds.
        /// </summary>
        public abstract void AllocatePerfMetrics();

        protected abstract String AppendMailSubject(int locationIndex);

        public abstract String FailMailFirstCrash(StringBuilder emailBody);

        public abstract void FailMailRemainders(StringBuilder emailBody);

        /// <summary>
        /// Read a location's metrics file; false when it cannot be read.
        /// </summary>
        protected abstract bool ProcessFile(String filename, PerfMetrics outPerf);

        /// <summary>
        /// Score new metrics against existing ones (0 when nothing got worse than its threshold).
        /// </summary>
        protected abstract int CompareMetrics(IPerfMetrics existingPerf, IPerfMetrics newPerf, String locationName);
        #endregion // Abstract Methods

        #region Controller Methods
        /// <summary>
        /// Read the baseline of each location: its last row in the metrics CSV (none: zero, so the
        /// run's results become the baseline).
        /// </summary>
        public void DetermineBaseline()
        {
            String csv = CsvFilename();
            String[] lines = File.Exists(csv) ? File.ReadAllLines(csv) : new String[0];
            for (int i = 0; i < this.LocationNames.Count(); i++)
            {
                String location = this.LocationNames.ElementAt(i);
                String[] row = lines.Skip(1).Select(l => l.Split(',')).LastOrDefault(r => r.Length >= 7 && r[0] == location);
                this.LocationBaseline[i] = (null == row) ?
                    new PerfMetrics(Log, 0.0f, 0.0f, 0, 0, 0) :
                    new PerfMetrics(Log, Single.Parse(row[4], CultureInfo.InvariantCulture), Single.Parse(row[5], CultureInfo.InvariantCulture),
                        UInt64.Parse(row[6], CultureInfo.InvariantCulture), 0, 0);
                Log.MessageCtx(LOG_CTX, "Baseline {0}: FPS {1}", location, this.LocationBaseline[i].PerfResults.FPS.Average.Value);
            }
        }

        /// <summary>
        /// Read the metrics files the game wrote since the last search; true when every location has
        /// its metrics.
        /// </summary>
        public bool SearchForMetrics()
        {
            if (Directory.Exists(this.MetricsDirectory))
            {
                for (int i = 0; i < this.LocationNames.Count(); i++)
                {
                    if (this.LocationProcessed[i])
                        continue;
                    String location = this.LocationNames.ElementAt(i);
                    FileInfo file = new DirectoryInfo(this.MetricsDirectory).GetFiles("*.xml")
                        .Where(f => f.Name.IndexOf(location, StringComparison.OrdinalIgnoreCase) >= 0)
                        .OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                    if (null == file || file.LastWriteTime <= this.LocationLastProcessedDataTime[i])
                        continue;

                    this.LocationLastProcessed[i] = file.FullName;
                    this.LocationLastProcessedDataTime[i] = file.LastWriteTime;
                    if (ProcessFile(file.FullName, this.LocationPerfMetrics[i]))
                    {
                        this.LocationProcessed[i] = true;
                        this.LocationPerfMetrics[i].TestComplete = true;
                        Log.MessageCtx(LOG_CTX, "Metrics found for {0}: {1}", location, file.FullName);
                    }
                }
            }
            return (MeasureSuccess() == this.LocationNames.Count());
        }

        /// <summary>
        /// Number of locations whose metrics were read.
        /// </summary>
        public int MeasureSuccess()
        {
            return (this.LocationProcessed.Count(p => p));
        }

        /// <summary>
        /// Score each location's metrics against its baseline, append them to the metrics CSV, write
        /// them to the smoke test database (when one is configured), and mail the results when a
        /// metric got worse.
        /// </summary>
        public void PublishResults()
        {
            String csv = CsvFilename();
            bool newFile = !File.Exists(csv);
            Directory.CreateDirectory(Path.GetDirectoryName(csv));
            using (StreamWriter writer = new StreamWriter(csv, true))
            {
                for (int i = 0; i < this.LocationNames.Count(); i++)
                {
                    if (!this.LocationProcessed[i])
                        continue;
                    String location = this.LocationNames.ElementAt(i);
                    PerfMetrics metrics = this.LocationPerfMetrics[i];
                    this.LocationMetricsScore[i] = CompareMetrics(this.LocationBaseline[i] ?? new PerfMetrics(Log, 0.0f, 0.0f, 0, 0, 0), metrics, location);
                    if (newFile)
                    {
                        metrics.DumpHeaderToCSV(writer);
                        newFile = false;
                    }
                    metrics.DumpToCSV(location, writer);
                    metrics.Dump(Log);

                    if (!String.IsNullOrEmpty(this.DBServerName))
                    {
                        try
                        {
                            Log.MessageCtx(LOG_CTX, metrics.DumpToDB(this.LocationNames, location, this.Targets.FirstOrDefault()));
                        }
                        catch (Exception ex)
                        {
                            Log.ToolExceptionCtx(LOG_CTX, ex, "Metrics of {0} not written to {1}.", location, this.DBServerName);
                        }
                    }
                }
            }

            for (int i = 0; i < this.LocationNames.Count(); i++)
            {
                int score = this.LocationMetricsScore[i];
                if (score <= 0 || score == NEW_BASELINE || !this.MailRecipients.Any())
                    continue;
                String subject = String.Format("[{0} Smoketest] {1} {2}{3}", this.MetricName, this.Branch.Project.Name,
                    this.LocationNames.ElementAt(i), AppendMailSubject(i));
                Log.MessageCtx(LOG_CTX, "Mailing results: {0}", subject);
                Email.SendEmail(this.Branch.Project.Config, this.MailRecipients.ToArray(), subject, this.Body.ToString(), new String[0]);
            }
        }
        #endregion // Controller Methods

        #region Protected Methods
        /// <summary>
        /// Compare a value with its baseline: 1 (and a line in the mail body) when it got worse by
        /// more than the threshold (higher is better for a rate, worse for a time or size); a zero
        /// threshold is not checked.
        /// </summary>
        protected int CompareMetric(float existing, float current, float threshold, String name, String valueName, bool higherIsBetter)
        {
            float worse = higherIsBetter ? existing - current : current - existing;
            if (threshold <= 0.0f || worse <= threshold)
                return (0);
            Body.AppendFormat("{0} {1}: {2} -> {3} (threshold {4})\n", name, valueName, existing, current, threshold);
            return (1);
        }

        /// <summary>
        /// Compare a size with its baseline: 1 (and a line in the mail body) when it grew by more
        /// than the threshold; a zero threshold is not checked.
        /// </summary>
        protected int CompareMetric64(ulong existing, ulong current, ulong threshold, String name, String valueName, bool higherIsBetter)
        {
            ulong worse = higherIsBetter ? (existing > current ? existing - current : 0) : (current > existing ? current - existing : 0);
            if (0 == threshold || worse <= threshold)
                return (0);
            Body.AppendFormat("{0} {1}: {2} -> {3} (threshold {4})\n", name, valueName, existing, current, threshold);
            return (1);
        }

        /// <summary>
        /// The value attribute of a metrics element (&lt;used value="123"/&gt;).
        /// </summary>
        protected ulong GetNodeValue(XElement element)
        {
            return (UInt64.Parse(element.Attribute("value").Value, CultureInfo.InvariantCulture));
        }

        protected int GetNodeValueInt(XElement element)
        {
            return (Int32.Parse(element.Attribute("value").Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The average of a sampled metrics element (its &lt;average value=".."/&gt; child), else its value.
        /// </summary>
        protected ulong GetNodeValueAverage(XElement element)
        {
            XElement average = element.Elements().FirstOrDefault(e => String.Equals(e.Name.LocalName, "average", StringComparison.OrdinalIgnoreCase));
            String value = (null != average ? average : element).Attribute("value").Value;
            return ((ulong)Double.Parse(value, CultureInfo.InvariantCulture));
        }
        #endregion // Protected Methods

        #region Private Methods
        private String CsvFilename()
        {
            return (Path.Combine(this.MetricsDirectory, String.Format("{0}_{1}.csv", this.MetricName,
                LORVIVIO.Platform.PlatformUtils.PlatformToRagebuilderPlatform(this.Platform))));
        }
        #endregion // Private Methods

        /// <summary>
        /// Score CompareMetrics gives a location without a baseline (its results become the baseline).
        /// </summary>
        private const int NEW_BASELINE = 100;
    }
}
