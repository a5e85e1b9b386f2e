/*
 * Builds per-test pedestrian and vehicle count charts from smoke test results. RunTest passes the
 * sessions to the base class, then reads only the first session and keeps one PedAndVehicleResult
 * per test name in LatestStats. GenerateGraphs must run after RunTest. It renders each entry
 * off-screen into a 1280x600 PNG column chart with eighteen series and records every image both in
 * the returned list and in the base class's PerTestGraphs under the test name. Since each list
 * holds one result, each chart shows a single category with all eighteen columns.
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
    public class PedAndVehicleSmokeTest : SmokeTestBase
    {
        #region Constants
        /// <summary>
        /// The name of this test as it should be displayed on the report.
        /// </summary>
        private const String NAME = "Peds and Vehicles";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Null until RunTest runs; afterwards it maps each test name in the first session to a
        /// one-item list, and it is empty when there was no session.
        /// </summary>
        public IDictionary<String, IList<PedAndVehicleResult>> LatestStats
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        public PedAndVehicleSmokeTest()
            : base(NAME)
        {
        }
        #endregion // Constructor(s)

        #region SmokeTestBase Overrides
        public override void RunTest(IList<TestSession> testSessions)
        {
            base.RunTest(testSessions);
            // Only the first session is used; an empty list yields a null session and so an empty
            // dictionary, which makes GenerateGraphs return an empty list.
            LatestStats = GatherLatestBuildStats(testSessions.FirstOrDefault());
        }

        public override IList<GraphImage> GenerateGraphs(DateTime start, DateTime end)
        {
            IList<GraphImage> graphs = new List<GraphImage>();
            // Throws if LatestStats has not been set by RunTest.
            foreach (KeyValuePair<String, IList<PedAndVehicleResult>> kvp in this.LatestStats)
            {
                String name = kvp.Key;
                Stream stream = GenerateColumnGraph(name, kvp.Value);
                // Parentheses and spaces are removed from the test name, so "Docks (Night)"
                // becomes the cache name memory_column_DocksNight.
                String cacheName = String.Format("memory_column_{0}", name.Replace("(", "").Replace(")", "").Replace(" ", ""));
                GraphImage graph = new GraphImage(cacheName, stream);
                // The base class's PerTestGraphs is only ever added to, so repeated calls
                // accumulate graphs under the same name.
                if (!PerTestGraphs.ContainsKey(name))
                {
                    PerTestGraphs.Add(name, new List<GraphImage>());
                }
                PerTestGraphs[name].Add(graph);
                graphs.Add(graph);
            }
            return (graphs);
        }
        #endregion // SmokeTestBase Overrides

        #region Private Functions
        /// <summary>
        /// A name seen again later in the session is ignored, so the first result with that name
        /// wins.
        /// </summary>
        private IDictionary<String, IList<PedAndVehicleResult>> GatherLatestBuildStats(TestSession session)
        {
            IDictionary<String, IList<PedAndVehicleResult>> ret = new Dictionary<String, IList<PedAndVehicleResult>>();
            if (null != session)
            {
                foreach (TestResults result in session.TestResults)
                {
                    if (!ret.ContainsKey(result.Name))
                    {
                        ret.Add(result.Name, new List<PedAndVehicleResult>());
                        // Exactly one result is stored per name, so every list passed to
                        // GenerateColumnGraph has a single item and the chart has one x-axis
                        // category.
                        ret[result.Name].Add(result.PedAndVehicleResult);
                    }
                }
            }
            return (ret);
        }

        /// <summary>
        /// Every series binds its x value to the item's Name and its height to one Average property
        /// on that item, all against one shared Number axis.
        /// </summary>
        private Stream GenerateColumnGraph(String testName, IList<PedAndVehicleResult> stats)
        {
            Chart chart = new Chart();
            chart.BeginInit();
            chart.Width = 1280;
            chart.Height = 600;
            chart.Title = String.Format("Average Pedestrian and Vehicle Metrics for '{0}'", testName);
            chart.LegendTitle = "Individual Metrics";
            chart.EndInit();

            // Same size and 96 DPI as the chart, so one layout unit is one pixel.
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)chart.Width, (int)chart.Height, 96.0, 96.0, PixelFormats.Default);

            // Every series below shares this ItemsSource and x binding and differs only in title
            // and the Average path it reads; the order of the Add calls sets both column order
            // within the category and legend order.
            ColumnSeries seriesPeds = new ColumnSeries();
            seriesPeds.Title = "Peds";
            seriesPeds.ItemsSource = stats;
            seriesPeds.IndependentValueBinding = new Binding("Name");
            seriesPeds.DependentValueBinding = new Binding("NumPeds.Average");
            chart.Series.Add(seriesPeds);

            // ColumnSeries draws columns side by side, so the active and inactive counts appear as
            // separate bars next to the total rather than stacked on it.
            ColumnSeries seriesActivePeds = new ColumnSeries();
            seriesActivePeds.Title = "Active Peds";
            seriesActivePeds.ItemsSource = stats;
            seriesActivePeds.IndependentValueBinding = new Binding("Name");
            seriesActivePeds.DependentValueBinding = new Binding("NumActivePeds.Average");
            chart.Series.Add(seriesActivePeds);

            ColumnSeries seriesInactivePeds = new ColumnSeries();
            seriesInactivePeds.Title = "Inactive Peds";
            seriesInactivePeds.ItemsSource = stats;
            seriesInactivePeds.IndependentValueBinding = new Binding("Name");
            seriesInactivePeds.DependentValueBinding = new Binding("NumInactivePeds.Average");
            chart.Series.Add(seriesInactivePeds);

            // The Hi and Lo variants for event scan, motion task, physics and entity scan are
            // added in adjacent pairs, so each pair sits together in the chart and legend.
            ColumnSeries seriesEventScanHiPeds = new ColumnSeries();
            seriesEventScanHiPeds.Title = "Event Scan Hi Peds";
            seriesEventScanHiPeds.ItemsSource = stats;
            seriesEventScanHiPeds.IndependentValueBinding = new Binding("Name");
            seriesEventScanHiPeds.DependentValueBinding = new Binding("NumEventScanHiPeds.Average");
            chart.Series.Add(seriesEventScanHiPeds);

            ColumnSeries seriesEventScanLoPeds = new ColumnSeries();
            seriesEventScanLoPeds.Title = "Event Scan Lo Peds";
            seriesEventScanLoPeds.ItemsSource = stats;
            seriesEventScanLoPeds.IndependentValueBinding = new Binding("Name");
            seriesEventScanLoPeds.DependentValueBinding = new Binding("NumEventScanLoPeds.Average");
            chart.Series.Add(seriesEventScanLoPeds);

            ColumnSeries seriesMotionTaskHiPeds = new ColumnSeries();
            seriesMotionTaskHiPeds.Title = "Motion Task Hi Peds";
            seriesMotionTaskHiPeds.ItemsSource = stats;
            seriesMotionTaskHiPeds.IndependentValueBinding = new Binding("Name");
            seriesMotionTaskHiPeds.DependentValueBinding = new Binding("NumMotionTaskHiPeds.Average");
            chart.Series.Add(seriesMotionTaskHiPeds);

            ColumnSeries seriesMotionTaskLoPeds = new ColumnSeries();
            seriesMotionTaskLoPeds.Title = "Motion Task Lo Peds";
            seriesMotionTaskLoPeds.ItemsSource = stats;
            seriesMotionTaskLoPeds.IndependentValueBinding = new Binding("Name");
            seriesMotionTaskLoPeds.DependentValueBinding = new Binding("NumMotionTaskLoPeds.Average");
            chart.Series.Add(seriesMotionTaskLoPeds);

            ColumnSeries seriesPhysicsHiPeds = new ColumnSeries();
            seriesPhysicsHiPeds.Title = "Physics Hi Peds";
            seriesPhysicsHiPeds.ItemsSource = stats;
            seriesPhysicsHiPeds.IndependentValueBinding = new Binding("Name");
            seriesPhysicsHiPeds.DependentValueBinding = new Binding("NumPhysicsHiPeds.Average");
            chart.Series.Add(seriesPhysicsHiPeds);

            ColumnSeries seriesPhysicsLoPeds = new ColumnSeries();
            seriesPhysicsLoPeds.Title = "Physics Lo Peds";
            seriesPhysicsLoPeds.ItemsSource = stats;
            seriesPhysicsLoPeds.IndependentValueBinding = new Binding("Name");
            seriesPhysicsLoPeds.DependentValueBinding = new Binding("NumPhysicsLoPeds.Average");
            chart.Series.Add(seriesPhysicsLoPeds);

            ColumnSeries seriesEntityScanHiPeds = new ColumnSeries();
            seriesEntityScanHiPeds.Title = "Entity Scan Hi Peds";
            seriesEntityScanHiPeds.ItemsSource = stats;
            seriesEntityScanHiPeds.IndependentValueBinding = new Binding("Name");
            seriesEntityScanHiPeds.DependentValueBinding = new Binding("NumEntityScanHiPeds.Average");
            chart.Series.Add(seriesEntityScanHiPeds);

            ColumnSeries seriesEntityScanLoPeds = new ColumnSeries();
            seriesEntityScanLoPeds.Title = "Entity Scan Lo Peds";
            seriesEntityScanLoPeds.ItemsSource = stats;
            seriesEntityScanLoPeds.IndependentValueBinding = new Binding("Name");
            seriesEntityScanLoPeds.DependentValueBinding = new Binding("NumEntityScanLoPeds.Average");
            chart.Series.Add(seriesEntityScanLoPeds);

            // The seven vehicle series follow the eleven ped series in the same chart rather than
            // a separate one, so both groups share one category and one scale.
            ColumnSeries seriesVehicles = new ColumnSeries();
            seriesVehicles.Title = "Vehicles";
            seriesVehicles.ItemsSource = stats;
            seriesVehicles.IndependentValueBinding = new Binding("Name");
            seriesVehicles.DependentValueBinding = new Binding("NumVehicles.Average");
            chart.Series.Add(seriesVehicles);

            ColumnSeries seriesActiveVehicles = new ColumnSeries();
            seriesActiveVehicles.Title = "Active Vehicles";
            seriesActiveVehicles.ItemsSource = stats;
            seriesActiveVehicles.IndependentValueBinding = new Binding("Name");
            seriesActiveVehicles.DependentValueBinding = new Binding("NumActiveVehicles.Average");
            chart.Series.Add(seriesActiveVehicles);

            ColumnSeries seriesInactiveVehicles = new ColumnSeries();
            seriesInactiveVehicles.Title = "Inactive Vehicles";
            seriesInactiveVehicles.ItemsSource = stats;
            seriesInactiveVehicles.IndependentValueBinding = new Binding("Name");
            seriesInactiveVehicles.DependentValueBinding = new Binding("NumInactiveVehicles.Average");
            chart.Series.Add(seriesInactiveVehicles);

            // The real, dummy, super dummy and network dummy counts follow the active and inactive
            // split, as four more separate columns.
            ColumnSeries seriesRealVehicles = new ColumnSeries();
            seriesRealVehicles.Title = "Real Vehicles";
            seriesRealVehicles.ItemsSource = stats;
            seriesRealVehicles.IndependentValueBinding = new Binding("Name");
            seriesRealVehicles.DependentValueBinding = new Binding("NumRealVehicles.Average");
            chart.Series.Add(seriesRealVehicles);

            ColumnSeries seriesDummyVehicles = new ColumnSeries();
            seriesDummyVehicles.Title = "Dummy Vehicles";
            seriesDummyVehicles.ItemsSource = stats;
            seriesDummyVehicles.IndependentValueBinding = new Binding("Name");
            seriesDummyVehicles.DependentValueBinding = new Binding("NumDummyVehicles.Average");
            chart.Series.Add(seriesDummyVehicles);

            ColumnSeries seriesSuperDummyVehicles = new ColumnSeries();
            seriesSuperDummyVehicles.Title = "Super Dummy Vehicles";
            seriesSuperDummyVehicles.ItemsSource = stats;
            seriesSuperDummyVehicles.IndependentValueBinding = new Binding("Name");
            seriesSuperDummyVehicles.DependentValueBinding = new Binding("NumSuperDummyVehicles.Average");
            chart.Series.Add(seriesSuperDummyVehicles);

            ColumnSeries seriesNetworkDummyVehicles = new ColumnSeries();
            seriesNetworkDummyVehicles.Title = "Network Dummy Vehicles";
            seriesNetworkDummyVehicles.ItemsSource = stats;
            seriesNetworkDummyVehicles.IndependentValueBinding = new Binding("Name");
            seriesNetworkDummyVehicles.DependentValueBinding = new Binding("NumNetworkDummyVehicles.Average");
            chart.Series.Add(seriesNetworkDummyVehicles);

            // Category labels come from each result's Name binding.
            CategoryAxis x = new CategoryAxis();
            x.Orientation = AxisOrientation.X;
            x.Title = "Ped/Vehicle";
            chart.Axes.Add(x);

            // With no minimum or maximum set, the axis ranges over the bound values, so the
            // largest of the eighteen averages sets the scale for every column.
            LinearAxis y = new LinearAxis();
            y.Orientation = AxisOrientation.Y;
            y.Title = "Number";
            y.ShowGridLines = true;
            chart.Axes.Add(y);

            // The chart is not hosted in a window, so this explicit layout pass is what sizes it
            // and creates its columns; skipping it renders a blank bitmap.
            chart.Measure(new Size(chart.Width, chart.Height));
            chart.Arrange(new Rect(new Size(chart.Width, chart.Height)));
            chart.UpdateLayout();

            renderBitmap.Render(chart);

            // Encodes the single rendered frame as PNG into memory.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
            MemoryStream imageStream = new MemoryStream();
            encoder.Save(imageStream);
            // Rewinds so the GraphImage reads from the start; the stream is not disposed here.
            imageStream.Position = 0;
            return (imageStream);
        }
        #endregion // Private Functions
    } // PedAndVehicleSmokeTest
}
