using System;

namespace LORVIVIO.Model.Report
{
    /// <summary>
    /// A report over the game-asset models, shown by name with a description.
    /// </summary>
    public interface IReport
    {
        #region Properties
        /// <summary>
        /// Name of the report.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Description for this report.
        /// </summary>
        String Description { get; }
        #endregion // Properties
    } // IReport
} // LORVIVIO.Model.Report namespace
