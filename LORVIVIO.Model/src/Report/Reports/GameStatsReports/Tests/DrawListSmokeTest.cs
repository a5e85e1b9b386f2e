/*
 * Collects draw-list timings from test sessions and renders a PNG column chart for each test.
 * RunTest fills LatestStats from the first session in the list, keeping each test's draw lists
 * that have some non-zero value. It fills HistoricalStats from every session, keyed by test and
 * draw-list name, with each session's timestamp. GenerateGraphs reads LatestStats, so RunTest must
 * run first; it draws Minimum, Average and Maximum columns for each draw list and files each image
 * under its test name in PerTestGraphs as well as in the returned list. WriteReport passes
 * straight through to the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Model.Statistics.Captures;

namespace LORVIVIO.Model.Report.Reports.GameStatsReports.Tests
{

    /// <summary>
    /// 
    /// </summary>
    public class DrawListSmokeTest : SmokeTestBase
    {
        #region Constants

        /// <summary>
        /// 
        /// </summary>
        private const string NAME = "Draw List";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// 
        /// </summary>
        public IDictionary<string, IList<DrawListResult>> LatestStats { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public IDictionary<DrawListNameKey, IList<DrawListInfo>> HistoricalStats { get; private set; }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public DrawListSmokeTest()
            : base(NAME)
        {
        }

        #endregion // Constructor

        #region Public Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="testSessions"></param>
        public override void RunTest(IList<TestSession> testSessions)
        {
            // The base run comes first; both properties below are then reassigned on each call
            // rather than merged with earlier runs.
            base.RunTest(testSessions);
            // FirstOrDefault yields null for an empty list, which GatherLatestBuildStats turns
            // into an empty dictionary, so GenerateGraphs then produces no images.
            this.LatestStats =
                GatherLatestBuildStats(testSessions.FirstOrDefault());
            this.HistoricalStats =
                GatherHistoricalStats(testSessions);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override IList<GraphImage> GenerateGraphs(
            DateTime start, DateTime end)
        {
            IList<GraphImage> graphs = new List<GraphImage>();
            // Draws one chart per test name; a test whose draw lists were all filtered out still
            // gets a chart, just with no columns.
            foreach(KeyValuePair<string, IList<DrawListResult>> kvp in this.LatestStats)
            {
                string testName = kvp.Key;
                Stream stream =
                    GenerateColumnGraph(testName, kvp.Value);
                // Brackets and spaces are stripped from the test name, so a test called "Menu
                // (Low)" yields the image name drawlist_column_MenuLow.
                string name = String.Format("drawlist_column_{0}",
                    testName.Replace("(", "").Replace(")", "").Replace(" ", ""));
                GraphImage image = new GraphImage(name, stream);
                // Creates the per-test list on first use so the Add below cannot hit a missing
                // key.
                if (!this.PerTestGraphs.ContainsKey(testName))
                {
                    this.PerTestGraphs.Add(testName, new List<GraphImage>());
                }
                this.PerTestGraphs[testName].Add(image);
                graphs.Add(image);
            }

            return (graphs);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="test"></param>
        /// <param name="includeHeader"></param>
        /// <param name="tableResults"></param>
        /// <param name="email"></param>
        public override void WriteReport(HtmlTextWriter writer, string test,
            bool includeHeader, uint tableResults, bool email)
        {
            base.WriteReport(writer, test, includeHeader, tableResults, email);
        }

        #endregion // Public Methods
        
        #region Private Methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private IDictionary<string, IList<DrawListResult>> GatherLatestBuildStats(TestSession session)
        {
            IDictionary<string, IList<DrawListResult>> results =
                new Dictionary<string, IList<DrawListResult>>();
            // A null session, as passed when the caller's list is empty, gives an empty result
            // instead of throwing on TestResults.
            if (session == null)
            {
                return (results);
            }

            foreach (TestResults testResult in session.TestResults)
            {
                // Several results with the same test name in one session are merged into one list
                // under that name.
                if (!results.ContainsKey(testResult.Name))
                {
                    results.Add(testResult.Name, new List<DrawListResult>());
                }
                // Draw lists whose Average, Min and Max sum to zero are left out, so one measured
                // at 0, 0, 0 never reaches the chart; only this latest-build view is filtered, and
                // the historical one keeps them.
                results[testResult.Name].AddRange(testResult.DrawListResults.Where(result => result.Average + result.Min + result.Max > 0));
            }

            return (results);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="testSessions"></param>
        /// <returns></returns>
        private IDictionary<DrawListNameKey, IList<DrawListInfo>> GatherHistoricalStats(IList<TestSession> testSessions)
        {
            IDictionary<DrawListNameKey, IList<DrawListInfo>> results =
                new Dictionary<DrawListNameKey, IList<DrawListInfo>>();
            foreach (TestSession testSession in testSessions)
            {
                foreach (TestResults testResult in testSession.TestResults)
                {
                    foreach (DrawListResult drawList in testResult.DrawListResults)
                    {
                        // The key pairs the test name with the draw-list name, so identical
                        // draw-list names under different tests stay apart; DrawListNameKey's
                        // value equality is what lets ContainsKey find a key built on an earlier
                        // pass.
                        DrawListNameKey nameKey = new DrawListNameKey(
                            testResult.Name, drawList.Name);
                        if (!results.ContainsKey(nameKey))
                        {
                            results.Add(nameKey, new List<DrawListInfo>());
                        }
                        // Entries are appended in the order of testSessions, each stamped with its
                        // session's timestamp, so a list follows the caller's session order, not
                        // the timestamps.
                        results[nameKey].Add(new DrawListInfo(drawList, testSession.Timestamp));
                    }
                }
            }

            return (results);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="testName"></param>
        /// <param name="stats"></param>
        /// <returns></returns>
        private Stream GenerateColumnGraph(string testName, IList<DrawListResult> stats)
        {
            Chart chart = new Chart();
            // Properties are set between BeginInit and EndInit so the chart applies them as one
            // batch.
            chart.BeginInit();
            chart.Width = 1280;
            chart.Height = 600;
            chart.Title = String.Format("Draw List Breakdown for '{0}'", testName);
            chart.LegendTitle = "Metrics";
            chart.EndInit();

            // At 96 DPI one device-independent unit is one pixel, so the bitmap is exactly 1280 by
            // 600 pixels.
            RenderTargetBitmap renderTargetBitmap =
                new RenderTargetBitmap(
                    (Int32)chart.Width, (Int32) chart.Height,
                    96, 96, PixelFormats.Default);

            // All three series bind to the same list with Name as the category, so each draw list
            // gets Minimum, Average and Maximum columns side by side; the binding paths must match
            // DrawListResult's property names.
            ColumnSeries minColumnSeries = new ColumnSeries();
            minColumnSeries.Title = "Minimum";
            minColumnSeries.ItemsSource = stats;
            minColumnSeries.IndependentValueBinding = new Binding("Name");
            minColumnSeries.DependentValueBinding = new Binding("Min");
            chart.Series.Add(minColumnSeries);

            ColumnSeries avgColumnSeries = new ColumnSeries();
            avgColumnSeries.Title = "Average";
            avgColumnSeries.ItemsSource = stats;
            avgColumnSeries.IndependentValueBinding = new Binding("Name");
            avgColumnSeries.DependentValueBinding = new Binding("Average");
            chart.Series.Add(avgColumnSeries);

            ColumnSeries maxColumnSeries = new ColumnSeries();
            maxColumnSeries.Title = "Maximum";
            maxColumnSeries.ItemsSource = stats;
            maxColumnSeries.IndependentValueBinding = new Binding("Name");
            maxColumnSeries.DependentValueBinding = new Binding("Max");
            chart.Series.Add(maxColumnSeries);

            CategoryAxis xAxis = new CategoryAxis();
            xAxis.Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.X;
            xAxis.Title = "Draw List Name";
            chart.Axes.Add(xAxis);

            LinearAxis yAxis = new LinearAxis();
            yAxis.Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.Y;
            yAxis.ShowGridLines = true;
            chart.Axes.Add(yAxis);

            // The chart is never placed in a window, so nothing else lays it out; Measure, Arrange
            // and UpdateLayout must run before Render or the bitmap would capture a control with
            // no layout.
            chart.Measure(new Size(chart.Width, chart.Height));
            chart.Arrange(new Rect(new Size(chart.Width, chart.Height)));
            chart.UpdateLayout();
            renderTargetBitmap.Render(chart);

            // Encodes the rendered bitmap as a single PNG frame into a memory stream.
            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            MemoryStream stream = new MemoryStream();
            pngImage.Save(stream);
            // Rewinding lets the reader of the GraphImage start at the PNG's first byte; left at
            // the end, a read would return nothing.
            stream.Position = 0;
            
            return (stream);
        }

        #endregion // Private Methods

        #region Helper Classes

        /// <summary>
        /// 
        /// </summary>
        public class DrawListInfo
        {
            /// <summary>
            /// 
            /// </summary>
            public DrawListResult Result { get; private set; }
            
            /// <summary>
            /// 
            /// </summary>
            public DateTime Timestamp { get; private set; }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="result"></param>
            /// <param name="time"></param>
            public DrawListInfo(DrawListResult result, DateTime time)
            {
                // Pairs one draw-list result with the timestamp of the session it came from,
                // keeping the same DrawListResult instance it was given.
                this.Result = result;
                this.Timestamp = time;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public class DrawListNameKey : IEquatable<DrawListNameKey>
        {
            /// <summary>
            /// 
            /// </summary>
            public String TestName { get; private set; }

            /// <summary>
            /// 
            /// </summary>
            public String DrawListName { get; private set; }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="testName"></param>
            /// <param name="drawListName"></param>
            public DrawListNameKey(String testName, String drawListName)
            {
                // Identifies a draw list within a test by both names, and the equality and hashing
                // below use both, so the key works in a dictionary.
                this.TestName = testName;
                this.DrawListName = drawListName;
            }

            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public override String ToString()
            {
                return String.Format("{0} {1}", this.TestName, this.DrawListName);
            }
            
            /// <summary>
            /// 
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public override Boolean Equals(Object obj)
            {
                if (null == obj)
                    return base.Equals(obj);      
                // Anything that is not a DrawListNameKey is unequal; a key is compared by the
                // typed Equals below.
                return (!(obj is DrawListNameKey)) ? false : Equals((obj as DrawListNameKey));
            }
            
            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public override int GetHashCode()
            {
                // XOR of the two name hashes means swapped names such as ("A", "B") and ("B", "A")
                // share a hash, but Equals still tells them apart, so they only share a bucket.
                return (this.TestName.GetHashCode() ^ this.DrawListName.GetHashCode());
            }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public Boolean Equals(DrawListNameKey other)
            {
                if (other == null)
                    return (false);
                // String == compares by value and is case-sensitive, so "Main" and "main" make
                // different keys.
                return (this.TestName == other.TestName) && (this.DrawListName == other.DrawListName);
            }
        }

        #endregion // Helper Classes
    }

} // LORVIVIO.Model.Report.Reports.GameStatsReports.Tests namespace
