using System;

namespace LORVIVIO.Statistics.Server.Report.Util
{
    /// <summary>
    /// Validation methods that report parameters name in their
    /// <see cref="ReportParameterAttribute"/>.
    /// </summary>
    public static class Validation
    {
        #region Static Methods
        /// <summary>
        /// An end date is inclusive: a date given without a time of day stands for the whole
        /// day, so it becomes the last moment of that day. Null stays null (open ended).
        /// </summary>
        public static Object ValidateEndDate(Object value)
        {
            DateTime? endDate = (DateTime?)value;
            if (endDate.HasValue && endDate.Value.TimeOfDay == TimeSpan.Zero)
            {
                return (DateTime?)endDate.Value.Date.AddDays(1).AddTicks(-1);
            }
            return endDate;
        }
        #endregion // Static Methods
    } // Validation
} // LORVIVIO.Statistics.Server.Report.Util
