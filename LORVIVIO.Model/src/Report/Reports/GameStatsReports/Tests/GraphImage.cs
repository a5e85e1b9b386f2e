using System;
using System.IO;

namespace LORVIVIO.Model.Report.Reports.GameStatsReports.Tests
{
    /// <summary>
    /// A graph drawn by a smoke test: the PNG image and the name it is cached and linked under.
    /// </summary>
    public class GraphImage
    {
        #region Properties
        /// <summary>
        /// Name of the image (letters and digits, usable as a file name and as a mail content id).
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// The PNG data.
        /// </summary>
        public Stream DataStream
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        public GraphImage(String name, Stream dataStream)
        {
            this.Name = name;
            this.DataStream = dataStream;
        }
        #endregion // Constructor(s)
    } // GraphImage
} // LORVIVIO.Model.Report.Reports.GameStatsReports.Tests namespace
