/*
 * Compares per-metric GPU timings between test sessions and renders them as charts. RunTest takes
 * the latest build's GPU results from the first session and the history of those metrics from
 * every session. It folds long metric lists into nine entries plus "Other" and flags any change of
 * more than 5% between the first two history entries. GenerateGraphs reads the grouped results, so
 * it needs RunTest to have run first. It draws one pie chart and one line chart per test as PNG
 * memory streams and records each in PerTestGraphs under its test name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Model.Statistics.Captures;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Web.UI;

namespace LORVIVIO.Model.Report.Reports.GameStatsReports.Tests
{
    /// <summary>
    /// Smoke test registered under the name "Gpu"; its four dictionaries stay null until RunTest
    /// fills them.
    /// </summary>
    public class GpuSmokeTest : SmokeTestBase
    {
        #region Embedded classes
        #region GpuInfo
        /// <summary>
        /// One GPU metric result paired with the timestamp of the session that produced it;
        /// instances order by the metric's time.
        /// </summary>
        public class GpuInfo : IComparable<GpuInfo>
        {
            #region Properties
            public GpuResult Result { get; private set; }
            
            /// <summary>
            /// Session timestamp for recorded results, or DateTime.Now for a synthesized "Other"
            /// entry in the latest build.
            /// </summary>
            public DateTime Timestamp { get; private set; }
            #endregion // Properties

            #region Constructor
            
            public GpuInfo(GpuResult result, DateTime time)
            {
                this.Result = result;
                this.Timestamp = time;
            }

            #endregion // Constructor

            #region IComparable Implementation

            /// <summary>
            /// Orders by Result.Time alone, so the name and timestamp play no part; sorting then
            /// reversing a list puts the slowest metric first.
            /// </summary>
            public int CompareTo(GpuInfo other)
            {
                // A null other counts as smaller, so nulls sort before every real entry.
                if (other == null)
                    return 1;

                return this.Result.Time.CompareTo(other.Result.Time);
            }

            #endregion // IComparable Implementation
        } // GpuInfo
        #endregion // GpuInfo

        #region GpuMetricKey
        /// <summary>
        /// Dictionary key for one metric of one test; two keys are equal when both names match
        /// exactly, case-sensitively.
        /// </summary>
        public class GpuMetricKey : IEquatable<GpuMetricKey>
        {
            #region Properties
            public String TestName { get; private set; }

            public String MetricName { get; private set; }
            #endregion // Properties

            #region Constructor

            /// <summary>
            /// Both names must be non-null before the key is hashed, since GetHashCode calls
            /// GetHashCode on each name.
            /// </summary>
            public GpuMetricKey(String testName, String metricName)
            {
                this.TestName = testName;
                this.MetricName = metricName;
            }

            #endregion // Constructor

            #region Object Overriden Methods

            public override String ToString()
            {
                // Display form is the test name and metric name separated by a space, for example
                // "Boot Frame".
                return (String.Format("{0} {1}", this.TestName, this.MetricName));
            }

            public override bool Equals(object obj)
            {
                // Check for null values and compare run-time types.
                if (obj == null)
                    return base.Equals(obj);

                // Any object that is not a GpuMetricKey compares unequal; a null obj already
                // returned false through base.Equals.
                if (!(obj is GpuMetricKey))
                    return false;

                return Equals(obj as GpuMetricKey);
            }

            public override int GetHashCode()
            {
                // XOR of the two name hashes keeps the hash consistent with Equals, which also
                // compares both names.
                return (this.TestName.GetHashCode() ^ this.MetricName.GetHashCode());
            }

            #endregion // Object Overriden Methods

            #region IEquatable Interface Methods

            public bool Equals(GpuMetricKey other)
            {
                if (other == null)
                    return false;

                return (this.TestName == other.TestName && this.MetricName == other.MetricName);
            }
            #endregion // IEquatable Interface Methods
        } // GpuMetricKey 
        #endregion // GpuMetricKey
        #endregion // Embedded Classes

        #region Constants
        /// <summary>
        /// Smoke test name passed to the base class; RunTest lowercases it inside its messages.
        /// </summary>
        private const String c_name = "Gpu";
        /// <summary>
        /// Chart sizes in WPF device-independent units; at the 96 dpi used for rendering, each unit
        /// is one pixel.
        /// </summary>
        private const int c_lineGraphWidth = 1000;
        private const int c_lineGraphHeight = 500;
        private const int c_pieGraphWidth = 400;
        private const int c_pieGraphHeight = 300;
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Latest build results keyed by test name, each list sorted slowest first.
        /// </summary>
        public IDictionary<String, IList<GpuInfo>> LatestBuildStats { get; private set; }

        /// <summary>
        /// Same as LatestBuildStats, except that tests with more than ten metrics are cut to nine
        /// plus a summed "Other" entry.
        /// </summary>
        public IDictionary<String, IList<GpuInfo>> GroupedLatestBuildStats { get; private set; }

        /// <summary>
        /// Every session's value for each metric that appears in the latest build, in the order of
        /// the sessions passed to RunTest.
        /// </summary>
        public IDictionary<GpuMetricKey, IList<GpuInfo>> HistoricalStats { get; private set; }

        /// <summary>
        /// History shaped to match GroupedLatestBuildStats, so each line chart has the same metrics
        /// as its test's pie chart.
        /// </summary>
        public IDictionary<GpuMetricKey, IList<GpuInfo>> GroupedHistoricalStats { get; private set; }

        #endregion // Properties

        #region Constructor
        public GpuSmokeTest()
            : base(c_name)
        {
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Order matters: the history filter reads LatestBuildStats, and the grouped history reads
        /// GroupedLatestBuildStats, so each must be built before the step that uses it.
        /// </summary>
        public override void RunTest(IList<TestSession> testSessions)
        {
            base.RunTest(testSessions);

            // Ensure we have data to look for.
            this.LatestBuildStats = GatherLatestBuildStats(testSessions.FirstOrDefault());

            // Gather all of the historical statistics for the different gpus we are tracking
            this.HistoricalStats = GatherHistoricalStats(testSessions);

            //Group all the smaller stats to other groups
            this.GroupedLatestBuildStats = GroupLatestStats();
            // Uses the raw sessions rather than HistoricalStats, because metrics folded into
            // "Other" must also be summed across history.
            this.GroupedHistoricalStats = GroupHistoricalStats(testSessions);

            // Go through the historical gpus and find if any are faster or slower then the
            // compared session.
            foreach (KeyValuePair<GpuMetricKey, IList<GpuInfo>> pair in this.HistoricalStats)
            {
                String testName = pair.Key.TestName;
                String statName = pair.Key.MetricName;
                // The first history entry comes from the earliest session in the list that had the
                // metric, normally the latest build.
                GpuInfo comparison = pair.Value.FirstOrDefault();
                GpuInfo baseLine = null;
                if (pair.Value.Count > 1)
                {
                    // The baseline is the next session that recorded the same metric; with only
                    // one entry, no comparison is made.
                    baseLine = pair.Value[1];
                }

                // Zero times are skipped so the division below never divides by zero and a zero
                // baseline is never reported as a 100% change.
                if (comparison != null && baseLine != null && comparison.Result.Time != 0 && baseLine.Result.Time != 0)
                {
                    // Baseline over current: for example, a baseline of 10 ms and a current time
                    // of 12 ms give 0.833, so the metric got slower.
                    float ratio = baseLine.Result.Time / comparison.Result.Time;
                    // Below 0.95 is an error; with the 0.833 ratio above, the message reports
                    // -(0.833 - 1) * 100 = 16.67% slower.
                    if (ratio < 0.95f)
                    {
                        Errors.Add(String.Format("{0} {1} {2} metric is slower by {3:0.##}%", 
                            testName, statName, SmokeTestName.ToLower(), -(ratio - 1d) * 100d));
                    }
                    // Above 1.05 is only an informational message; for example, 12 ms down to 10
                    // ms gives 1.2, reported as 20% faster.
                    if (ratio > 1.05f)
                    {
                        Messages.Add(String.Format("{0} {1} {2} metric is faster by {3:0.##}%", 
                            testName, statName, SmokeTestName.ToLower(), (ratio - 1d) * 100d));
                    }
                }
            }
        }

        /// <summary>
        /// Needs RunTest to have run, because it reads the grouped dictionaries; the returned
        /// streams are left open for GraphImage.
        /// </summary>
        public override IList<GraphImage> GenerateGraphs(DateTime start, DateTime end)
        {
            IList<GraphImage> graphs = new List<GraphImage>();
            foreach (KeyValuePair<String, IList<GpuInfo>> pair in this.GroupedLatestBuildStats)
            {
                String testName = pair.Key;
                
                // Workaround for known memory leak in dlls.  Pass in a memory stream instead of file stream
                Stream stream = GeneratePieGraph(testName, pair.Value);
                // Image name comes from the test name with parentheses and spaces removed, so
                // "Boot (Fast)" becomes "gpu_pie_BootFast".
                string name = string.Format("gpu_pie_{0}", testName.Replace("(", "").Replace(")", "").Replace(" ", ""));
                GraphImage graph = new GraphImage(name, stream);
                // The per-test graph list is created on first use, and both charts for a test are
                // added to it.
                if (!this.PerTestGraphs.ContainsKey(testName))
                    this.PerTestGraphs.Add(testName, new List<GraphImage>());
                this.PerTestGraphs[testName].Add(graph);
                graphs.Add(graph);
            }

            // Grouping the (test, metric) keys by test name gives one line chart per test, with
            // one line per metric.
            foreach (IGrouping<String, KeyValuePair<GpuMetricKey, IList<GpuInfo>>> group in 
                this.GroupedHistoricalStats.GroupBy(pair => pair.Key.TestName))
            {
                String testName = group.Key;

                // Workaround for known memory leak in dlls.  Pass in a memory stream instead of file stream
                Stream stream = GenerateLineGraph(testName, group);
                string name = string.Format("gpu_line_{0}", testName.Replace("(", "").Replace(")", "").Replace(" ", ""));
                GraphImage graph = new GraphImage(name, stream);
                if (!this.PerTestGraphs.ContainsKey(testName))
                    this.PerTestGraphs.Add(testName, new List<GraphImage>());
                this.PerTestGraphs[testName].Add(graph);
                graphs.Add(graph);
            }
            // Pie charts come first in the result, followed by line charts, each in dictionary
            // enumeration order.
            return graphs;
        }

        public override void WriteReport(HtmlTextWriter writer, String test, bool includeHeader, uint tableResults, bool email)
        {
            base.WriteReport(writer, test, includeHeader, tableResults, email);
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// A null session gives an empty dictionary; a test that has no GPU results gets no entry
        /// at all.
        /// </summary>
        private IDictionary<String, IList<GpuInfo>> GatherLatestBuildStats(TestSession session)
        {
            IDictionary<String, IList<GpuInfo>> stats = new Dictionary<String, IList<GpuInfo>>();
            if (session != null)
            {
                // Only the first TestResults with a given name in the session is used; later
                // results with the same name are ignored.
                ISet<String> foundTests = new HashSet<String>();
                foreach (TestResults testResult in session.TestResults)
                {
                    if (!foundTests.Contains(testResult.Name))
                    {
                        foundTests.Add(testResult.Name);
                        foreach (GpuResult result in testResult.GpuResults)
                        {
                            if (!stats.ContainsKey(testResult.Name))
                                stats.Add(testResult.Name, new List<GpuInfo>());
                            // The list is re-sorted after every add, so it always ends up slowest
                            // first; the casts need these lists to be List<GpuInfo>.
                            stats[testResult.Name].Add(new GpuInfo(result, session.Timestamp));
                            ((List<GpuInfo>)stats[testResult.Name]).Sort();
                            ((List<GpuInfo>)stats[testResult.Name]).Reverse();
                        }
                    }
                }
            }
            return stats;
        }

        /// <summary>
        /// Returns a new dictionary; lists with ten or fewer entries are shared with
        /// LatestBuildStats, not copied.
        /// </summary>
        private IDictionary<String, IList<GpuInfo>> GroupLatestStats()
        {
            // A copy is made so replacing lists does not touch LatestBuildStats. Replacements go
            // through trimmedStats because changing a dictionary while enumerating it throws.
            IDictionary<String, IList<GpuInfo>> groupedStats = new Dictionary<String, IList<GpuInfo>>(this.LatestBuildStats);
		    // Collects the replacement lists, which are written back after the loop below has
		    // finished enumerating.
		    IDictionary<String, List<GpuInfo>> trimmedStats = new Dictionary<String, List<GpuInfo>>();

            // Each latest-build list is already sorted slowest first, so taking the first nine
            // keeps the nine largest times.
            foreach (KeyValuePair<String, IList<GpuInfo>> pair in groupedStats)
            {
                //More than ten initial metrics we need to take the largest nine and create an other metric to hold the rest
                if (pair.Value.Count > 10)
                {
                    // For example, 14 metrics become the 9 slowest plus an "Other" entry that sums
                    // the remaining 5, giving 10 slices; exactly 10 metrics are kept as they are.
                    List<GpuInfo> topNineEntries = pair.Value.Take<GpuInfo>(9).ToList<GpuInfo>();
                    IEnumerable<GpuInfo> entriesToOther = pair.Value.Skip<GpuInfo>(9);

                    // Always true here, since the count is above ten, leaving at least two entries
                    // after the first nine.
                    if (entriesToOther.Count() > 0)
                    {
                        float otherTime = entriesToOther.Sum(item => item.Result.Time);
                        // The "Other" entry is stamped with DateTime.Now because it comes from no
                        // single session.
                        topNineEntries.Add(new GpuInfo(new GpuResult("Other", otherTime), DateTime.Now));
                    }
                        
                    trimmedStats.Add(pair.Key, topNineEntries);                    
                }
            }

            //Foreach that has been added to dictionary update its value to be the new list
            foreach (KeyValuePair<String, List<GpuInfo>> pair in trimmedStats)
            {
                groupedStats[pair.Key] = pair.Value;
            }
            return groupedStats;
        }

        /// <summary>
        /// Gather the historical GPU statistics from the test sessions.
        /// </summary>
        private IDictionary<GpuMetricKey, IList<GpuInfo>> GatherHistoricalStats(IList<TestSession> testSessions)
        {
            // Keeps only metrics whose test and metric name both appear in the latest build, so
            // metrics missing there are dropped.
            IDictionary<GpuMetricKey, IList<GpuInfo>> stats = new Dictionary<GpuMetricKey, IList<GpuInfo>>();
            
            foreach (TestSession session in testSessions)
            {
                // As in GatherLatestBuildStats, only the first result with each test name per
                // session is used, so each session adds at most one point per metric.
                ISet<String> foundTests = new HashSet<String>();
                foreach (TestResults testResult in session.TestResults)
                {
                    if (!foundTests.Contains(testResult.Name))
                    {
                        foundTests.Add(testResult.Name);
                        foreach (GpuResult result in testResult.GpuResults)
                        {
                            // Ensure we store all test results.
                            if (this.LatestBuildStats.ContainsKey(testResult.Name))
                            {
                                // Matches the ungrouped latest list, so metrics later folded into
                                // "Other" still get their own history for RunTest's comparison.
                                if (this.LatestBuildStats[testResult.Name].Any(info => info.Result.Name == result.Name))
                                {
                                    GpuMetricKey key = new GpuMetricKey(testResult.Name, result.Name);
                                    if (!stats.ContainsKey(key))
                                        stats.Add(key, new List<GpuInfo>());
                                    // Entries are appended in session order and never sorted, so
                                    // index 0 and index 1 are the two sessions RunTest compares.
                                    stats[key].Add(new GpuInfo(result, session.Timestamp));
                                }
                            }
                        }
                    }
                }
            }
            return stats;
        }

        /// <summary>
        /// Builds the history the line charts use, matching the grouping applied to the latest
        /// build. It must run after GroupLatestStats.
        /// </summary>
        private IDictionary<GpuMetricKey, IList<GpuInfo>> GroupHistoricalStats(IList<TestSession> testSessions)
        {
            // Unlike GatherHistoricalStats, this loop does not skip repeated test names within a
            // session; each one's results are added.
            IDictionary<GpuMetricKey, IList<GpuInfo>> groupedStats = new Dictionary<GpuMetricKey, IList<GpuInfo>>();

            foreach (TestSession session in testSessions)
            {
                foreach (TestResults testResult in session.TestResults)
                {
                    foreach (GpuResult result in testResult.GpuResults)
                    {
                        // Ensure we store all test results.
                        if (this.GroupedLatestBuildStats.ContainsKey(testResult.Name))
                        {
                            //We must see if this was a group created for this smoke test because it has no corresponding value.                            
                            if (this.GroupedLatestBuildStats[testResult.Name].Any(info => info.Result.Name == result.Name))
                            {
                                //It was an preexisting value create list if necessary and add value
                                GpuMetricKey key = new GpuMetricKey(testResult.Name, result.Name);
                                // The metric is still shown on its own in the latest pie chart, so
                                // it keeps its own line.
                                if (!groupedStats.ContainsKey(key))
                                    groupedStats.Add(key, new List<GpuInfo>());
                                groupedStats[key].Add(new GpuInfo(result, session.Timestamp));
                            }
                            else
                            {
                                //It was from the other set for this session create the list if necessaryh                                
                                GpuMetricKey key = new GpuMetricKey(testResult.Name, "Other");
                                // Any metric not shown on its own in the latest grouping, whether
                                // folded into "Other" there or absent from the latest build, adds
                                // to this test's "Other" line.
                                if (!groupedStats.ContainsKey(key))
                                    groupedStats.Add(key, new List<GpuInfo>());

                                //The group might possibly not exist if the session didnt capture any other values
                                List<GpuInfo> plot = (List<GpuInfo>)groupedStats[key];                                
                                // One "Other" point per session timestamp; a zero entry is created
                                // the first time that session contributes to it.
                                if (!plot.Where(info => info.Timestamp == session.Timestamp).Any())
                                {
                                    groupedStats[key].Add(new GpuInfo(new GpuResult("Other", 0), session.Timestamp));                                            
                                }

                                //Sum this into the entire result
                                List<GpuInfo> otherPlot = (List<GpuInfo>)groupedStats[key];
                                // The point is found by timestamp, so sessions with identical
                                // timestamps share and add to the same point.
                                GpuInfo existing = otherPlot.Where(info => info.Timestamp == session.Timestamp).First();
                                // Adds in place, for example 3 ms and 4 ms from two folded metrics
                                // give an "Other" point of 7 ms for that session.
                                existing.Result.Time += result.Time;
                            }
                        }
                        else
                        {
                            // Test absent from the latest build, so every one of its metrics is
                            // kept as its own line.
                            GpuMetricKey key = new GpuMetricKey(testResult.Name, result.Name);
                            if (!groupedStats.ContainsKey(key))
                                groupedStats.Add(key, new List<GpuInfo>());
                            groupedStats[key].Add(new GpuInfo(result, session.Timestamp));
                        }
                    }                        
                }
            }
            
            return groupedStats;
        }
        
        /// <summary>
        /// Renders without a window, producing a pie chart with one slice per metric sized by
        /// Result.Time.
        /// </summary>
        private Stream GeneratePieGraph(String testName, IList<GpuInfo> stats)
        {
            // Create the chart
            Chart chart = new Chart();
            // Width, height and title are set between BeginInit and EndInit so the chart applies
            // them as one batch.
            chart.BeginInit();
            chart.Width = c_pieGraphWidth;
            chart.Height = c_pieGraphHeight;

            chart.Title = String.Format("Latest Gpu Stats Breakdown for '{0}'", testName);
            chart.LegendTitle = "Individual Metrics";

            // Create the rendering target for the graph
            chart.EndInit();
            // Bitmap size is the chart size at 96 dpi, for example 400 × 300 pixels for the pie
            // chart.
            RenderTargetBitmap target = new System.Windows.Media.Imaging.RenderTargetBitmap(
                (int)chart.Width, (int)chart.Height, 96, 96, PixelFormats.Default);

            // Create the pie series and add to the chart
            PieSeries series = new PieSeries()
            {
                ItemsSource = stats,
                IndependentValueBinding = new System.Windows.Data.Binding("Result.Name"),
                DependentValueBinding = new System.Windows.Data.Binding("Result.Time"),
            };
            // The bindings are resolved by property path, so renaming Result, Name or Time on
            // these types breaks the chart.
            chart.Series.Add(series);

            // Render the chart
            chart.Measure(new Size(chart.Width, chart.Height));
            // The chart is never shown, so Measure, Arrange and UpdateLayout are needed for it to
            // have a size and layout before rendering.
            chart.Arrange(new Rect(new Size(chart.Width, chart.Height)));
            chart.UpdateLayout();
            
            // Draws the laid-out chart into the bitmap, which becomes the one PNG frame below.
            target.Render(chart);
            // Write the result
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(target));

            // Workaround for known memory leak in dlls.  Pass in a memory stream instead of file stream
            MemoryStream memoryStream = new MemoryStream();
            // The PNG is written to memory rather than a file, in keeping with the workaround
            // noted above.
            encoder.Save(memoryStream);
            // Rewinds the stream so the reader starts at the first PNG byte and not at the end of
            // the written data.
            memoryStream.Position = 0;
            
            // The caller owns the returned stream and must dispose it.
            return memoryStream;
        }

        /// <summary>
        /// Same render pipeline as the pie chart, but with one line per metric key, plotting time
        /// per session over time.
        /// </summary>
        private Stream GenerateLineGraph(String testName, IEnumerable<KeyValuePair<GpuMetricKey, IList<GpuInfo>>> stats)
        {
            // Create the chart
            Chart chart = new Chart();
            chart.BeginInit();
            chart.Width = c_lineGraphWidth;
            chart.Height = c_lineGraphHeight;

            chart.Title = String.Format("Historical Gpu Stats for '{0}'", testName);
            chart.LegendTitle = "Individual Metrics";

            // Create the rendering target for the graph
            chart.EndInit();
            RenderTargetBitmap target = new System.Windows.Media.Imaging.RenderTargetBitmap(
                (int)chart.Width, (int)chart.Height, 96, 96, PixelFormats.Default);

            // Add all the plot groups to the chart
            foreach (KeyValuePair<GpuMetricKey, IList<GpuInfo>> pair in stats)
            {
                // The series title is the metric name, which becomes the legend entry for each
                // line.
                LineSeries series = new LineSeries()
                {
                    Title = pair.Key.MetricName,
                    ItemsSource = pair.Value,
                    IndependentValueBinding = new System.Windows.Data.Binding("Timestamp"),
                    DependentValueBinding = new System.Windows.Data.Binding("Result.Time"),
                };
                // The ItemsSource lists are used in their stored order, which is session order,
                // not sorted by date.
                chart.Series.Add(series);
            }
            
            // Create the axis
            DateTimeAxis xAxis = new DateTimeAxis();
            xAxis.Orientation = AxisOrientation.X;
            // One tick per day on the date axis, whatever the actual spacing between sessions.
            xAxis.Interval = 1;
            xAxis.IntervalType = DateTimeIntervalType.Days;
            xAxis.Title = "Date";
            chart.Axes.Add(xAxis);

            // The y axis is labeled in milliseconds, which is the unit assumed for Result.Time.
            LinearAxis yAxis = new LinearAxis();
            yAxis.Orientation = AxisOrientation.Y;
            yAxis.Title = "Milliseconds";
            yAxis.ShowGridLines = true;
            chart.Axes.Add(yAxis);
            
            // Render the chart
            chart.Measure(new Size(chart.Width, chart.Height));
            // Layout must again be forced before rendering, because the chart is not in any visual
            // tree.
            chart.Arrange(new Rect(new Size(chart.Width, chart.Height)));
            chart.UpdateLayout();

            // Render the graph
            target.Render(chart);

            // Write the result
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(target));

            // Workaround for known memory leak in dlls.  Pass in a memory stream instead of file stream
            MemoryStream memoryStream = new MemoryStream();
            // Encodes to a rewound MemoryStream that the caller owns, just as GeneratePieGraph
            // does.
            encoder.Save(memoryStream);
            memoryStream.Position = 0;
            
            return memoryStream;
        }

        #endregion // Private Methods
    }
}
