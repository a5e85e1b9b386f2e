using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;

namespace LORVIVIO.Base.Configuration.Reports
{
    /// <summary>
    /// Report generator settings: the reports it renders, keyed by name.
    /// </summary>
    public interface IReportGeneratorConfig
    {
        /// <summary>
        /// The source xml filename this config was loaded from.
        /// </summary>
        String Filename { get; }

        IReportsConfig ReportsConfig { get; }

        IDictionary<String, IReportConfig> Reports { get; }
    }

    /// <summary>
    /// One report the report generator renders.
    /// </summary>
    public interface IReportConfig
    {
        String Name { get; }

        /// <summary>
        /// Report class name.
        /// </summary>
        String ClassName { get; }

        /// <summary>
        /// Report output file path; null when not set.
        /// </summary>
        String OutputFilename { get; }

        /// <summary>
        /// Report parameters, values with environment variables substituted.
        /// </summary>
        IParameterList Parameters { get; }
    }

} // LORVIVIO.Base.Configuration.Reports namespace
