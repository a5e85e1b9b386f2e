using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using LORVIVIO.Model.Statistics.Captures;

namespace LORVIVIO.Model.Report.Reports.GameStatsReports.Tests
{
    /// <summary>
    /// Base of the smoke tests: one kind of measurement read from the game's test sessions, the
    /// errors and messages it raises, the graphs it draws and its part of the html report.
    /// </summary>
    public abstract class SmokeTestBase
    {
        #region Properties
        /// <summary>
        /// Name of this smoke test as it is displayed on the report.
        /// </summary>
        public String SmokeTestName
        {
            get;
            private set;
        }

        /// <summary>
        /// Errors raised by the last run.
        /// </summary>
        public IList<String> Errors
        {
            get;
            private set;
        }

        /// <summary>
        /// Messages raised by the last run.
        /// </summary>
        public IList<String> Messages
        {
            get;
            private set;
        }

        /// <summary>
        /// Graphs that cover all the tests.
        /// </summary>
        public IList<GraphImage> CommonGraphs
        {
            get;
            private set;
        }

        /// <summary>
        /// Graphs of each test, by test name.
        /// </summary>
        public IDictionary<String, IList<GraphImage>> PerTestGraphs
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        protected SmokeTestBase(String name)
        {
            this.SmokeTestName = name;
            this.Errors = new List<String>();
            this.Messages = new List<String>();
            this.CommonGraphs = new List<GraphImage>();
            this.PerTestGraphs = new Dictionary<String, IList<GraphImage>>();
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Reads the test sessions (newest first); the errors and messages of an earlier run are
        /// dropped.
        /// </summary>
        public virtual void RunTest(IList<TestSession> testSessions)
        {
            this.Errors.Clear();
            this.Messages.Clear();
        }

        /// <summary>
        /// Draws the graphs of the sessions read by <see cref="RunTest"/>.
        /// </summary>
        public abstract IList<GraphImage> GenerateGraphs(DateTime start, DateTime end);

        /// <summary>
        /// Writes this smoke test's part of the report for one test: the header (when asked for)
        /// and the test's graphs. A report sent by mail links each image by its content id (the
        /// image's name); otherwise the image is held in the page.
        /// </summary>
        public virtual void WriteReport(HtmlTextWriter writer, String test, bool includeHeader, uint tableResults, bool email)
        {
            if (includeHeader)
                WriteSectionHeader(test, writer);

            IList<GraphImage> graphs;
            if (!this.PerTestGraphs.TryGetValue(test, out graphs))
                return;

            foreach (GraphImage graph in graphs)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Alt, graph.Name);
                writer.AddAttribute(HtmlTextWriterAttribute.Src, email ? "cid:" + graph.Name : GetDataUri(graph));
                writer.RenderBeginTag(HtmlTextWriterTag.Img);
                writer.RenderEndTag();
                writer.WriteBreak();
            }
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Writes the header of this smoke test's section of the report.
        /// </summary>
        protected void WriteSectionHeader(String test, HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.WriteEncodedText(String.Format("{0} - {1}", test, this.SmokeTestName));
            writer.RenderEndTag();
        }
        #endregion // Protected Methods

        #region Private Methods
        /// <summary>
        /// The image as a data uri; the stream is read from its start and left there.
        /// </summary>
        private static String GetDataUri(GraphImage graph)
        {
            MemoryStream copy = new MemoryStream();
            graph.DataStream.Position = 0;
            graph.DataStream.CopyTo(copy);
            graph.DataStream.Position = 0;
            return "data:image/png;base64," + Convert.ToBase64String(copy.ToArray());
        }
        #endregion // Private Methods
    } // SmokeTestBase
} // LORVIVIO.Model.Report.Reports.GameStatsReports.Tests namespace
