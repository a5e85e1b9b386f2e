namespace LORVIVIO.Model.Common.Report
{
    /// <summary>
    /// Handles a progress update of a running report.
    /// </summary>
    public delegate void ReportProgressEventHandler(object sender, ReportProgressEventArgs e);

    /// <summary>
    /// A report that can be run by name and tells of its progress.
    /// </summary>
    public interface IReport
    {
        #region Events
        /// <summary>
        /// Raised when the progress of the report changes.
        /// </summary>
        event ReportProgressEventHandler ProgressChanged;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Name of the report.
        /// </summary>
        string Name { get; }
        #endregion // Properties
    } // IReport

    /// <summary>
    /// What a report is generated from (for instance the database session and the parameters).
    /// </summary>
    public interface IReportContext
    {
    } // IReportContext
} // LORVIVIO.Model.Common.Report namespace
