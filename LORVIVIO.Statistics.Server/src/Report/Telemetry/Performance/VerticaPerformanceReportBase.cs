/*
 * Adds the build, platform and build config parameters shared by the performance reports. Each is
 * a required string, and the Platform and BuildConfig properties parse their strings into enum
 * values on every read.
 */
using System;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    internal abstract class VerticaPerformanceReportBase<TResult> : VerticaReportBase<TResult>
        where TResult : class
    {
        #region Properties

        [ReportParameter(Required = true)]
        public string BuildIdentifier
        {
            get;
            set;
        }

        [ReportParameter(Required = true)]
        public string PlatformName
        {
            get;
            set;
        }
        protected LORVIVIO.Platform.Platform Platform
        {
            get
            {
                // The parse ignores case. An unknown name throws ArgumentException and a null one
                // throws ArgumentNullException, so a bad PlatformName fails the report when the
                // property is first read.
                return ((LORVIVIO.Platform.Platform)Enum.Parse(typeof(LORVIVIO.Platform.Platform), this.PlatformName, true));
            }
        }

        [ReportParameter(Required = true)]
        public string BuildConfigName
        {
            get;
            set;
        }
        protected BuildConfig BuildConfig
        {
            get
            {
                // Follows the same parsing rules as Platform, applied to BuildConfigName.
                return ((BuildConfig)Enum.Parse(typeof(BuildConfig), this.BuildConfigName, true));
            }
        }

        #endregion // Properties

        #region Constructor(s)
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public VerticaPerformanceReportBase(String name) : base(name) { }

        #endregion
    }
}
