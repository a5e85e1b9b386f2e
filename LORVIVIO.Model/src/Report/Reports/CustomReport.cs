/*
 * Runs an external executable named in an ICustomReport and, when the run succeeds, points the
 * report's Uri at the configured output if that output is an .html file. The generation task is a
 * single step, created lazily and cached. The process is started with the configured arguments and
 * waited on synchronously. A nonzero exit code marks the run as failed. An empty executable skips
 * the run and leaves the result as success, so an existing html output is still linked.
 */
using LORVIVIO.Base.Configuration.Reports;
using LORVIVIO.Base.Logging;
using System;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Model.Report;
using LORVIVIO.Configuration;

namespace LORVIVIO.Model.Report.Reports
{

    /// <summary>
    /// 
    /// </summary>
    public class CustomReport : UriReport, IDynamicReport
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public ICustomReport Report
        {
            get; private set;
        }

        /// <summary>
        /// 
        /// </summary>
        public ITask GenerationTask 
        { 
            get 
            {
                // Created once and cached. GenerateReport ignores its context argument, so a
                // failed cast has no effect.
                if (m_task == null)
                    m_task = new ActionTask("Generating report", (context, progress) => this.GenerateReport(context as DynamicReportContext, progress));
                
                return m_task; 
            } 
        }

        private ITask m_task;
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="report"></param>
        public CustomReport(ICustomReport report)
            : base(report.Name, string.Empty)
        {
            this.Report = report;
        }
        #endregion // Constructor(s)

        #region Private Functions
        /// <summary>
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="progress"></param>
        private void GenerateReport(DynamicReportContext context, IProgress<TaskProgress> progress)
        {
            bool result = true;

            if (!String.IsNullOrEmpty(this.Report.Executable))
            {
                Log.Log__Message("Running the following custom report: {0} {1}", this.Report.Executable, this.Report.Arguments);
                try
                {
                    Process process = new Process();
                    process.StartInfo.FileName = this.Report.Executable;
                    process.StartInfo.Arguments = this.Report.Arguments;

                    process.Start();
                    // Blocks the generating task until the executable exits, so the exit code and
                    // the output file are read only after the run finishes.
                    process.WaitForExit();

                    if (process.ExitCode == 0)
                    {
                        result = true;
                        Log.Log__Message("Report was successfully executed.");
                    }
                    else
                    {
                        result = false;
                        Log.Log__Error("An error occurred while running the '{0}' report (exit code {1}).", Name, process.ExitCode);
                    }
                }
                catch (Exception ex)
                {
                    Log.Log__Exception(ex, "An exception was thrown while running the {0} report.", Name);
                }
            }

            // Cleared first, so a failed run or a non-html output leaves no Uri from an earlier
            // generation.
            this.Uri = null;

            // The extension check is exact and case-sensitive, so ".HTML" does not match. new Uri
            // needs Output to be an absolute path or URI, or it throws.
            if (result && Path.GetExtension(this.Report.Output) == ".html")
                this.Uri = new Uri(this.Report.Output);
        }
        #endregion // Private Functions
    } // CustomReport
} // LORVIVIO.Model.Report.Reports
