/*
 * Tracks frame-rate results per test across sessions, flags a change between the first two entries
 * of each test, and renders a trend chart and an HTML table. RunTest builds GroupedFpsInfo, one
 * list per test name holding the first result of that name from each session in the order the
 * sessions were given. It then compares each list's first two entries and adds to Errors or
 * Messages. GenerateGraphs and WriteReport both read GroupedFpsInfo, so RunTest must run before
 * either. GenerateGraphs draws one line per test over time into a single PNG; WriteReport writes
 * timestamp, average, minimum and maximum rows for one test.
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
using LORVIVIO.Model.Statistics.Captures;

namespace LORVIVIO.Model.Report.Reports.GameStatsReports.Tests
{

    /// <summary>
    /// FPS smoke test class.
    /// </summary>
    public class FpsSmokeTest : SmokeTestBase
    {
        #region Constants

        /// <summary>
        /// Name of this smoke test.
        /// </summary>
        private const String c_name = "Fps";

        /// <summary>
        /// 
        /// </summary>
        private const Int32 c_lineGraphWidth = 1280;

        /// <summary>
        /// 
        /// </summary>
        private const Int32 c_lineGraphHeight = 600;

        #endregion // Constants

        #region Properties

        /// <summary>
        /// 
        /// </summary>
        public IDictionary<String, IList<FpsInfo>> GroupedFpsInfo { get; private set; }
        
        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Constructor; initialises the base class with the name parameter.
        /// </summary>
        public FpsSmokeTest() 
            : base(c_name)
        {
        }
        #endregion // Constructor

        #region Public Functions

        /// <summary>
        /// 
        /// </summary>
        /// <param name="testSessions"></param>
        public override void RunTest(IList<TestSession> testSessions)
        {
            // GroupedFpsInfo is rebuilt on every call, while the checks below only append to
            // Errors and Messages and never clear them.
            base.RunTest(testSessions);
            this.GroupedFpsInfo = GatherFpsResults(testSessions);

            // Iterate over grouped Fps Info so we can generate our own warnings and errors.
            foreach (KeyValuePair<String, IList<FpsInfo>> kvp in this.GroupedFpsInfo)
            {
                String name = kvp.Key;
                // Index 0 is treated as the current result and index 1 as the previous one,
                // following the session order kept by GatherFpsResults; a test with a single entry
                // has nothing to compare and is skipped.
                FpsInfo info = kvp.Value.FirstOrDefault();
                FpsInfo prevInfo = null;
                if (kvp.Value.Count > 1)
                {
                    prevInfo = kvp.Value[1];
                }

                // Zero averages are skipped: a zero current average would divide by zero, and a
                // zero previous one would give a multiplier of 0 that reads as 100% faster.
                if (info != null && prevInfo != null && info.Result.Average != 0 && prevInfo.Result.Average != 0)
                {
                    // Previous over current, so a drop in fps pushes the multiplier above 1. For
                    // example, previous 60 and current 50 give 1.2, reported as slower by 20%;
                    // previous 60 and current 66 give about 0.909, reported as faster by 9.09%.
                    Single multiplier = prevInfo.Result.Average / info.Result.Average;
                    // Changes within 5% either way raise nothing; a slowdown beyond 5% becomes an
                    // error, while a speedup beyond 5% is only a message.
                    if (multiplier > 1.05f)
                    {
                        this.Errors.Add(String.Format("{0} {1} test is slower by {2:0.##}%",
                            name, this.SmokeTestName.ToLower(), (multiplier - 1d) * 100d));
                    }
                    if (multiplier < 0.95f)
                    {
                        this.Messages.Add(String.Format("{0} {1} test is faster by {2:0.##}%",
                            name, this.SmokeTestName.ToLower(), -(multiplier - 1d) * 100d));
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override IList<GraphImage> GenerateGraphs(DateTime start, DateTime end)
        {
            IList<GraphImage> graphs = new List<GraphImage>();

            // A single chart covers every test; start and end appear only in its title and do not
            // limit the plotted points.
            Chart chart = new Chart();
            chart.BeginInit();
            chart.Width = c_lineGraphWidth;
            chart.Height = c_lineGraphHeight;
            chart.Title = String.Format("Average Fps ({0} - {1})", start, end);
            chart.LegendTitle = "Individual Tests";
            chart.EndInit();

            // At 96 DPI each unit maps to one pixel, so the bitmap is c_lineGraphWidth by
            // c_lineGraphHeight pixels.
            RenderTargetBitmap renderTargetBitmap =
                new RenderTargetBitmap(
                    (Int32)chart.Width, (Int32)chart.Height,
                    96, 96, PixelFormats.Default);

            // Adds one line per test name, with session timestamps along X and Result.Average up
            // Y; the binding paths must match the FpsInfo and FpsResult property names.
            foreach (KeyValuePair<String, IList<FpsInfo>> kvp in this.GroupedFpsInfo)
            {
                LineSeries series = new LineSeries();
                series.Title = kvp.Key;
                series.ItemsSource = kvp.Value;
                series.IndependentValueBinding = new Binding("Timestamp");
                series.DependentValueBinding = new Binding("Result.Average");
                chart.Series.Add(series);
            }

            // Date ticks are placed one day apart, however many sessions fall on a day.
            DateTimeAxis xAxis = new DateTimeAxis();
            xAxis.Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.X;
            xAxis.Interval = 1;
            xAxis.IntervalType = DateTimeIntervalType.Days;
            xAxis.Title = "Date";
            chart.Axes.Add(xAxis);

            LinearAxis yAxis = new LinearAxis();
            yAxis.Orientation = System.Windows.Controls.DataVisualization.Charting.AxisOrientation.Y;
            yAxis.Title = "Fps";
            yAxis.ShowGridLines = true;
            chart.Axes.Add(yAxis);
            
            // The chart sits in no window, so layout must be forced before Render or nothing would
            // be drawn.
            chart.Measure(new Size(chart.Width, chart.Height));
            chart.Arrange(new Rect(new Size(chart.Width, chart.Height)));
            chart.UpdateLayout();
            renderTargetBitmap.Render(chart);

            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            MemoryStream stream = new MemoryStream();
            pngImage.Save(stream);
            // Rewound so whoever reads the GraphImage starts at the first byte of the PNG.
            stream.Position = 0;

            // The image goes into CommonGraphs rather than a per-test collection because it mixes
            // all tests.
            GraphImage graphImage = new GraphImage(c_name, stream);
            this.CommonGraphs.Add(graphImage);
            graphs.Add(graphImage);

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
        public override void WriteReport(HtmlTextWriter writer, String test, Boolean includeHeader, UInt32 tableResults, Boolean email)
        {            
            // A test with no fps results writes nothing at all, not even the section header.
            if (this.GroupedFpsInfo.ContainsKey(test) == false)
            {
                return;
            }

            if (includeHeader) WriteSectionHeader(test, writer);

            writer.AddAttribute(HtmlTextWriterAttribute.Border, "1");
            // The table is transposed: columns are sessions, up to tableResults of them from the
            // front of the list, and rows are timestamp, Avg, Min and Max, each led by a label
            // cell.
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            {   // Begin Table
                // Date time row
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                {   // Begin Row: Buildtime
                    // This empty corner cell keeps the timestamps aligned above the value columns
                    // of the rows below.
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.RenderEndTag();
                    // Take stops at the end of the list, so asking for more columns than there are
                    // entries just shows them all.
                    foreach (FpsInfo info in this.GroupedFpsInfo[test].Take((Int32)tableResults))
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        {   // Begin Cell
                            writer.RenderBeginTag(HtmlTextWriterTag.I);
                            // Timestamps print as day, month, year and then 24-hour time.
                            writer.Write(info.Timestamp.ToString("dd/MM/yyyy HH:mm"));
                            writer.RenderEndTag();
                        }   // End Cell
                        writer.RenderEndTag();
                    }
                }
                writer.RenderEndTag();// End Row: Buildtime

                // Average Row
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                {   // Begin Row: Average
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.RenderBeginTag(HtmlTextWriterTag.B);
                    writer.Write("Avg");
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                    // Each value row walks the same Take range as the timestamp row, so all cells
                    // in a column belong to the same session.
                    foreach (FpsInfo info in this.GroupedFpsInfo[test].Take((Int32)tableResults))
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        {   // Begin Cell
                            writer.Write(info.Result.Average);
                        }   // End Cell
                        writer.RenderEndTag();
                    }
                }
                writer.RenderEndTag(); // End Row: Average

                // Min Row
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                {   // Begin Row: Min
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.RenderBeginTag(HtmlTextWriterTag.B);
                    writer.Write("Min");
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                    foreach (FpsInfo info in this.GroupedFpsInfo[test].Take((Int32)tableResults))
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        {   // Begin Cell
                            writer.Write(info.Result.Min);
                        }   // End Cell
                        writer.RenderEndTag();
                    }
                }
                writer.RenderEndTag(); // End Row: MIn

                // Max Row
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                {   // Begin Row: Max
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.RenderBeginTag(HtmlTextWriterTag.B);
                    writer.Write("Max");
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                    foreach (FpsInfo info in this.GroupedFpsInfo[test].Take((Int32)tableResults))
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        {   // Begin Cell
                            writer.Write(info.Result.Max);
                        }   // End Cell
                        writer.RenderEndTag();
                    }
                }
                writer.RenderEndTag(); // End Row: Max
            }   // End Table
            writer.RenderEndTag();
        }
        #endregion // Public Functions

        #region Private Functions

        /// <summary>
        /// 
        /// </summary>
        /// <param name="testSessions"></param>
        /// <returns></returns>
        private Dictionary<String, IList<FpsInfo>> GatherFpsResults(IList<TestSession> testSessions)
        {
            // Builds one list per test name, appending in the caller's session order, so RunTest's
            // entries 0 and 1 come from the first two listed sessions that contained that test.
            Dictionary<String, IList<FpsInfo>> results = new Dictionary<String, IList<FpsInfo>>();
            foreach (TestSession session in testSessions)
            {
                // Reset for each session, so a name is deduplicated only within one session and
                // still gets one entry from each later session.
                ISet<String> currentSessionNames = new HashSet<String>();
                foreach (TestResults result in session.TestResults)
                {
                    // Only the first result of a name within a session is kept; a session holding
                    // two "Menu" results adds only the first to the "Menu" list.
                    if (currentSessionNames.Contains(result.Name) == false)
                    {   // Drop multiple tests in same session (offline tools)
                        currentSessionNames.Add(result.Name);
                        if (results.ContainsKey(result.Name) == false)
                            results.Add(result.Name, new List<FpsInfo>());

                        // Each entry takes the session's timestamp rather than a per-result time,
                        // so every test from one session shares one X position on the chart.
                        FpsInfo info = new FpsInfo(result.FpsResult, session.Timestamp);
                        results[result.Name].Add(info);
                    }
                }
            }

            return (results);
        }
        #endregion // Private Functions

        #region Helper Classes

        /// <summary>
        /// 
        /// </summary>
        public class FpsInfo
        {
            /// <summary>
            /// 
            /// </summary>
            public FpsResult Result { get; private set; }

            /// <summary>
            /// 
            /// </summary>
            public DateTime Timestamp { get; private set; }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="result"></param>
            /// <param name="time"></param>
            public FpsInfo(FpsResult result, DateTime time)
            {
                // Pairs one FpsResult with its session timestamp; GenerateGraphs binds to
                // Timestamp and Result.Average through these property names.
                this.Result = result;
                this.Timestamp = time;
            }
        }

        #endregion // Helper Classes
    }

} // LORVIVIO.Model.Report.Reports.GameStatsReports.Tests namespace
