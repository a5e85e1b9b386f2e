/*
 * Holds one report-generator report entry read from an XML element: its required name and class
 * attributes, an optional output path, and a parameter list built from the same element with the
 * supplied environment. All values are set once in the constructor through private setters. A
 * missing name or class attribute makes construction fail with a ConfigurationException that
 * carries the owning generator config's file name. That is why the config is stored before the
 * attributes are parsed.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Implementation;

namespace LORVIVIO.Base.Configuration.Reports
{
    /// <summary>
    /// Report Generator support.
    /// </summary>
    internal class ReportConfig : IReportConfig
    {
        #region Constants
        internal static readonly String ATTR_NAME = "name";
        internal static readonly String ATTR_CLASS = "class";
        internal static readonly String ATTR_OUTPUT = "output";
        #endregion // Constants

        #region Properties and Associated Member Data

        /// <summary>
        /// See ReportGeneratorConfig property.
        /// </summary>
        private IReportGeneratorConfig ReportGeneratorConfig
        {
            get { return m_ReportGeneratorConfig; }
            set { m_ReportGeneratorConfig = value; }
        }
        /// <summary>
        /// Used here only to name the file in the configuration error raised by
        /// ParseReportAttributes.
        /// </summary>
        private IReportGeneratorConfig m_ReportGeneratorConfig;

        /// <summary>
        /// Report name.
        /// </summary>
        public String Name
        {
            get { return m_sName; }
            private set { m_sName = value; }
        }
        private String m_sName;

        /// <summary>
        /// Report class name.
        /// </summary>
        public String ClassName
        {
            get { return m_sClassName; }
            private set { m_sClassName = value; }
        }
        private String m_sClassName;

        /// <summary>
        /// Report output file path.
        /// </summary>
        public String OutputFilename
        {
            get { return m_sOutputFilename; }
            private set { m_sOutputFilename = value; }
        }
        private String m_sOutputFilename;

        /// <summary>
        /// Report Generator parameters.
        /// </summary>
        public IParameterList Parameters
        {
            get { return m_ParameterList; }
            private set { m_ParameterList = value; }
        }
        private IParameterList m_ParameterList;

        #endregion // Properties and Associated Member Data

        #region Constructor(s)

        public ReportConfig(IReportGeneratorConfig reportGeneratorConfig, XElement xmlElem, IEnvironment environment)
        {
            // Must come before ParseReportAttributes, whose exception reads
            // ReportGeneratorConfig.Filename; with the order swapped, a missing attribute would
            // raise a NullReferenceException instead.
            this.ReportGeneratorConfig = reportGeneratorConfig;
            this.ParseReportAttributes(xmlElem);
            // Runs after attribute parsing, so an element lacking name or class never gets its
            // parameters built.
            this.Parameters = new ParameterList(xmlElem, environment);
        }

        #endregion

        #region Private Methods

        private void ParseReportAttributes(XElement xmlElem)
        {
            XAttribute attrName = xmlElem.Attribute(ATTR_NAME);
            XAttribute attrClass = xmlElem.Attribute(ATTR_CLASS);
            XAttribute attrOutput = xmlElem.Attribute(ATTR_OUTPUT);
            // The asserts only fire in debug builds; the explicit check below enforces the same
            // rule in all builds.
            Debug.Assert(null != attrName, "Name attribute missing for report config element.");
            Debug.Assert(null != attrClass, "Class attribute missing for report config element.");
            if (null == attrName || null == attrClass)
            {
                throw new ConfigurationException("Encountered a report generator report that doesn't have name and/or class attributes set.")
                {
                    Filename = this.ReportGeneratorConfig.Filename
                };
            }

            this.Name = attrName.Value.Trim();
            this.ClassName = attrClass.Value.Trim();
            // Output is optional; when it is absent, OutputFilename stays null and callers must
            // handle that case.
            if (null != attrOutput)
                this.OutputFilename = attrOutput.Value.Trim();
        }

        #endregion
    }
} // LORVIVIO.Base.Configuration.Reports
