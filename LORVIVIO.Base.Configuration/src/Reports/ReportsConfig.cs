/*
 * Loads a project's reports configuration from a fixed XML file under the tools root and exposes
 * it as custom report groups, automated reports and an optional report-generator configuration.
 * The constructor records the project and its config, derives the file path, then calls Reload.
 * Reload checks that the file exists, loads it and hands the document to ParseConfig. ParseConfig
 * validates the root element and rebuilds each section, passing this instance down so child
 * objects can reach the project and the file name. A static constructor sets up the logger that
 * CustomReport and CustomReportGroup also write their warnings to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Reports;

namespace LORVIVIO.Base.Configuration.Reports
{
    internal class ReportsConfig : IReportsConfig
    {
        #region Constants
        internal static readonly XName ELEM_REPORTS = "reports";
        internal static readonly XName ELEM_CUSTOM = "custom";
        internal static readonly XName ELEM_GROUP = "group";
        internal static readonly XName ELEM_AUTOMATED = "automated";
        internal static readonly XName ELEM_REPORT_GENERATOR = "report_generator";
        #endregion // Constants

        #region Properties and Associated Member Data
        /// <summary>
        /// Reports XML file.
        /// </summary>
        public String Filename
        {
            get { return this._filename; }
        }
        private readonly String _filename;

        /// <summary>
        /// Project configuration.
        /// </summary>
        public IConfig Config
        {
            get { return m_Config; }
            private set { m_Config = value; }
        }
        private IConfig m_Config;

        /// <summary>
        /// Project.
        /// </summary>
        public IProject Project
        {
            get { return m_Project; }
            private set { m_Project = value; }
        }
        private IProject m_Project;

        /// <summary>
        /// Custom reports organised into groups.
        /// </summary>
        public IList<ICustomReportGroup> ReportGroups
        {
            get { return m_ReportGroups; }
            private set { m_ReportGroups = value; }
        }
        private IList<ICustomReportGroup> m_ReportGroups;

        /// <summary>
        /// Automated reports.
        /// </summary>
        public IAutomatedReports AutomatedReports
        {
            get { return m_AutomatedReports; }
            private set { m_AutomatedReports = value; }
        }
        private IAutomatedReports m_AutomatedReports;

        /// <summary>
        /// The project's default branch; report paths are resolved against its environment.
        /// </summary>
        public IBranch Branch
        {
            // Goes through Config.Project rather than the Project property; ParseConfig takes the
            // report generator's environment from the same default branch.
            get { return this.Config.Project.DefaultBranch; }
        }

        public IReportGeneratorConfig ReportGeneratorConfig
        {
            get { return m_ReportGeneratorConfig; }
            private set { m_ReportGeneratorConfig = value; }
        }
        private IReportGeneratorConfig m_ReportGeneratorConfig;

        /// <summary>
        /// Shared by every instance and by the group and report parsers; it is assigned once, in
        /// the static constructor.
        /// </summary>
        internal static IUniversalLog Log
        {
            get;
            private set;
        }

        private static IUniversalLogTarget LogFile { get; set; }
        #endregion // Properties and Associated Member Data

        #region Constructor(s)

        /// <summary>
        /// Constructor; from a specified project.
        /// </summary>
        /// <param name="project"></param>
        public ReportsConfig(IProject project)
        {
            this.Project = project;
            this.Config = this.Project.Config;

            // Filename must be set before Reload, which both checks it and records it on any
            // ConfigurationException.
            this._filename = Path.Combine(this.Config.ToolsRootDirectory, "etc", "reports.xml");

            this.Reload();
        }

        static ReportsConfig()
        {
            // Runs once, before the first instance is made or Log is first read, so the shared log
            // exists before any parser writes a warning; the file target is kept in LogFile
            // alongside it.
            LogFactory.Initialize();
            Log = LogFactory.CreateUniversalLog("LORVIVIO.Base.Configuration.Reports");
            LogFile = LogFactory.CreateUniversalLogFile(Log);
        }

        #endregion // Constructor(s)

        #region Configuration Methods

        /// <summary>
        /// Reload reports configuration data.
        /// </summary>
        public void Reload()
        {
            if (!File.Exists(this.Filename))
            {
                // Debug.Fail stops only debug builds. The exception is what ends the load in every
                // build, and when Reload is called again, earlier parsed values are left in place.
                Debug.Fail(String.Format("Reports Xml '{0}' does not exist.", this.Filename));
                throw new ConfigurationException("Reports XML file does not exist.")
                {
                    Filename = this.Filename
                };
            }

            XDocument reportsDoc = XDocument.Load(this.Filename);
            this.ParseConfig(reportsDoc);
        }

        #endregion // Configuration Methods

        #region Private Helper Methods

        private void ParseConfig(XDocument doc)
        {
            XElement ltd = doc.Root;
            // Compared as an XName, so a root named reports but in an XML namespace is also
            // rejected.
            if (ltd.Name != ELEM_REPORTS)
            {
                Debug.Fail(String.Format("Invalid root element ({0}) detected while parsing the reports config file.", ltd.Name));
                throw new ConfigurationException(String.Format("Invalid root element ({0}) detected while parsing the reports config file.", ltd.Name))
                {
                    Filename = this.Filename
                };
            }

            this.ReportGroups = new List<ICustomReportGroup>();
            // Evaluated relative to the root, this selects only group elements directly under
            // custom; nested groups are built by CustomReportGroup itself.
            String xpath = String.Format("{0}/{1}", ELEM_CUSTOM, ELEM_GROUP);
            foreach (XElement groupElem in ltd.XPathSelectElements(xpath))
                this.ReportGroups.Add(new CustomReportGroup(groupElem));

            XElement automatedElem = ltd.Element(ELEM_AUTOMATED);
            if (null != automatedElem)
            {
                // AutomatedReports is always assigned, from the element when it is present and
                // with the one-argument constructor otherwise, so it is never left null after a
                // parse.
                this.AutomatedReports = new AutomatedReports(this, automatedElem);
            }
            else
            {
                this.AutomatedReports = new AutomatedReports(this);
            }

            XElement reportgenElem = ltd.Element(ELEM_REPORT_GENERATOR);
            // Unlike the other sections, ReportGeneratorConfig is not reset when the element is
            // missing: it stays null on a first load and keeps any earlier value on a later
            // Reload.
            if (null != reportgenElem)
            {
                this.ReportGeneratorConfig = new ReportGeneratorConfig(this, reportgenElem, this.Config.Project.DefaultBranch.Environment);
            }
        }
        #endregion // Private Helper Methods
    }

} // LORVIVIO.Base.Configuration.Reports
