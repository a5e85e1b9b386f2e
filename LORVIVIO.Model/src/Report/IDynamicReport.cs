using System.Collections.Generic;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Report
{
    /// <summary>
    /// A report generated on demand by running its task with a <see cref="DynamicReportContext"/>.
    /// </summary>
    public interface IDynamicReport
    {
        #region Properties
        /// <summary>
        /// Object representing the work to do to generate the report.
        /// </summary>
        ITask GenerationTask { get; }
        #endregion // Properties
    } // IDynamicReport

    /// <summary>
    /// A report generated over one level, run with a <see cref="DynamicLevelReportContext"/>.
    /// </summary>
    public interface IDynamicLevelReport : IDynamicReport
    {
        #region Properties
        /// <summary>
        /// Stats that have to be loaded for the level's map sections before the task runs (null
        /// when none are needed).
        /// </summary>
        IEnumerable<StreamableStat> RequiredStats { get; }
        #endregion // Properties
    } // IDynamicLevelReport

    /// <summary>
    /// A report generated over a list of map sections, run with a
    /// <see cref="DynamicSectionReportContext"/>.
    /// </summary>
    public interface IDynamicSectionReport : IDynamicReport
    {
    } // IDynamicSectionReport
} // LORVIVIO.Model.Report namespace
