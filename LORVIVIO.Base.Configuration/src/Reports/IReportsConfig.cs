using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;

namespace LORVIVIO.Base.Configuration.Reports
{
    /// <summary>
    /// Reports configuration (etc/reports.xml under the tools root).
    /// </summary>
    public interface IReportsConfig
    {
        /// <summary>
        /// Reports XML file.
        /// </summary>
        String Filename { get; }

        IConfig Config { get; }

        IProject Project { get; }

        /// <summary>
        /// Branch whose environment the report paths are resolved against (the project's default
        /// branch).
        /// </summary>
        IBranch Branch { get; }

        /// <summary>
        /// Custom reports organised into groups.
        /// </summary>
        IList<ICustomReportGroup> ReportGroups { get; }

        IAutomatedReports AutomatedReports { get; }

        /// <summary>
        /// Report generator settings; null when the file has none.
        /// </summary>
        IReportGeneratorConfig ReportGeneratorConfig { get; }

        /// <summary>
        /// Reload reports configuration data.
        /// </summary>
        void Reload();
    }

    /// <summary>
    /// A group of custom reports, with its sub-groups.
    /// </summary>
    public interface ICustomReportGroup
    {
        String Name { get; }
        IList<ICustomReportGroup> SubGroups { get; }
        IList<ICustomReport> Reports { get; }
    }

    /// <summary>
    /// A custom report: an executable run with arguments that writes an output file.
    /// </summary>
    public interface ICustomReport
    {
        String Name { get; }
        String Executable { get; }
        String Arguments { get; }
        String Output { get; }
    }

} // LORVIVIO.Base.Configuration.Reports namespace
