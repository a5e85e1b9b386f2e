/*
 * Builds per-test memory column charts from smoke test results. RunTest passes the sessions to the
 * base class, then reads only the first session and groups its memory results by test name into
 * LatestStats. GenerateGraphs needs RunTest to have run first. It turns each entry into a 1280x600
 * PNG with four series and records every image both in the returned list and in the base class's
 * PerTestGraphs under the same test name. Charts are drawn off-screen by forcing a WPF layout pass
 * and rendering into a bitmap.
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
    public class MemorySmokeTest : SmokeTestBase
    {
        #region Constants
        /// <summary>
        /// The name of this test as it should be displayed on the report.
        /// </summary>
        private const String NAME = "Memory";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Null until RunTest runs; after that it is empty when there was no session.
        /// </summary>
        public IDictionary<String, IList<MemoryResult>> LatestStats
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        public MemorySmokeTest()
            : base(NAME)
        {
        }
        #endregion // Constructor(s)

        #region SmokeTestBase Overrides
        public override void RunTest(IList<TestSession> testSessions)
        {
            base.RunTest(testSessions);
            // Only the first session is read; an empty list makes FirstOrDefault return null,
            // which GatherLatestBuildStats turns into an empty dictionary, so GenerateGraphs then
            // yields no graphs.
            LatestStats = GatherLatestBuildStats(testSessions.FirstOrDefault());
        }

        public override IList<GraphImage> GenerateGraphs(DateTime start, DateTime end)
        {
            IList<GraphImage> graphs = new List<GraphImage>();
            // Throws if RunTest has not yet set LatestStats; one graph is made per test name.
            foreach (KeyValuePair<String, IList<MemoryResult>> kvp in this.LatestStats)
            {
                String name = kvp.Key;
                Stream stream = GenerateColumnGraph(name, kvp.Value);
                // Parentheses and spaces are stripped, so a test named "Docks (Night) 2" gets the
                // cache name memory_column_DocksNight2; other characters pass through unchanged.
                String cacheName = String.Format("memory_column_{0}", name.Replace("(", "").Replace(")", "").Replace(" ", ""));
                GraphImage graph = new GraphImage(cacheName, stream);
                // PerTestGraphs belongs to the base class and is appended to, never reset, so
                // calling GenerateGraphs twice leaves two graphs per test name.
                if (!PerTestGraphs.ContainsKey(name))
                {
                    PerTestGraphs.Add(name, new List<GraphImage>());
                }
                PerTestGraphs[name].Add(graph);
                graphs.Add(graph);
            }
            return (graphs);
        }

        public override void WriteReport(HtmlTextWriter writer, String test, bool includeHeader, uint tableResults, bool email)
        {
            base.WriteReport(writer, test, includeHeader, tableResults, email);
        }
        #endregion // SmokeTestBase Overrides

        #region Private Functions
        /// <summary>
        /// Only the first result seen for each name is kept; a later result with the same name is
        /// skipped, not merged. Its memory results go into a new list owned by the dictionary.
        /// </summary>
        private IDictionary<String, IList<MemoryResult>> GatherLatestBuildStats(TestSession session)
        {
            IDictionary<String, IList<MemoryResult>> ret = new Dictionary<String, IList<MemoryResult>>();
            if (null != session)
            {
                foreach (TestResults result in session.TestResults)
                {
                    if (!ret.ContainsKey(result.Name))
                    {
                        ret.Add(result.Name, new List<MemoryResult>());
                        ret[result.Name].AddRange(result.MemoryResults);
                    }
                }
            }
            return (ret);
        }

        /// <summary>
        /// Each item in stats becomes one x-axis category labelled by its Name, with its four
        /// averages drawn side by side against the Kilobytes axis.
        /// </summary>
        private Stream GenerateColumnGraph(String testName, IList<MemoryResult> stats)
        {
            Chart chart = new Chart();
            chart.BeginInit();
            chart.Width = 1280;
            chart.Height = 600;
            chart.Title = String.Format("Memory Stats Breakdown for '{0}'", testName);
            chart.LegendTitle = "Individual Metrics";
            chart.EndInit();

            // Matches the chart's 1280x600 size at 96 DPI, so one layout unit is one pixel.
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)chart.Width, (int)chart.Height, 96.0, 96.0, PixelFormats.Default);

            ColumnSeries seriesGameVirtual = new ColumnSeries();
            seriesGameVirtual.Title = "Game Virtual";
            seriesGameVirtual.ItemsSource = stats;
            seriesGameVirtual.IndependentValueBinding = new Binding("Name");
            seriesGameVirtual.DependentValueBinding = new Binding("GameVirtual.Average");
            chart.Series.Add(seriesGameVirtual);

            ColumnSeries seriesGamePhysical = new ColumnSeries();
            seriesGamePhysical.Title = "Game Physical";
            seriesGamePhysical.ItemsSource = stats;
            seriesGamePhysical.IndependentValueBinding = new Binding("Name");
            seriesGamePhysical.DependentValueBinding = new Binding("GamePhysical.Average");
            chart.Series.Add(seriesGamePhysical);

            ColumnSeries seriesResourceVirtual = new ColumnSeries();
            seriesResourceVirtual.Title = "Resource Virtual";
            seriesResourceVirtual.ItemsSource = stats;
            seriesResourceVirtual.IndependentValueBinding = new Binding("Name");
            seriesResourceVirtual.DependentValueBinding = new Binding("ResourceVirtual.Average");
            chart.Series.Add(seriesResourceVirtual);

            ColumnSeries seriesResourcePhysical = new ColumnSeries();
            seriesResourcePhysical.Title = "Resource Physical";
            seriesResourcePhysical.ItemsSource = stats;
            seriesResourcePhysical.IndependentValueBinding = new Binding("Name");
            seriesResourcePhysical.DependentValueBinding = new Binding("ResourcePhysical.Average");
            chart.Series.Add(seriesResourcePhysical);

            CategoryAxis x = new CategoryAxis();
            x.Orientation = AxisOrientation.X;
            x.Title = "Bucket Name";
            chart.Axes.Add(x);

            LinearAxis y = new LinearAxis();
            y.Orientation = AxisOrientation.Y;
            y.Title = "Kilobytes";
            y.ShowGridLines = true;
            chart.Axes.Add(y);

            // The chart is never shown in a window, so this explicit measure, arrange and layout
            // pass is what sizes it and builds its series; rendering without it gives an empty
            // image.
            chart.Measure(new Size(chart.Width, chart.Height));
            chart.Arrange(new Rect(new Size(chart.Width, chart.Height)));
            chart.UpdateLayout();

            renderBitmap.Render(chart);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
            MemoryStream imageStream = new MemoryStream();
            encoder.Save(imageStream);
            // Rewinds so readers get the PNG from its first byte; the stream is not disposed here
            // but handed to the GraphImage.
            imageStream.Position = 0;
            return (imageStream);
        }
        #endregion // Private Functions
    } // MemorySmokeTest
}
