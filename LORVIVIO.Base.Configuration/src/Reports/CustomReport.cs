/*
 * Builds one custom report's settings from the attributes of a single XML element and reads no
 * child elements. Each of four recognised attribute names fills its matching property with the
 * trimmed value, and a property whose attribute is absent stays null. Any other attribute is
 * reported as a warning through the shared log owned by ReportsConfig, whose static constructor
 * sets that log up before its first use.
 */
using System;
using System.Xml.Linq;

namespace LORVIVIO.Base.Configuration.Reports
{
    /// <summary>
    /// Report Configuration element.
    /// </summary>
    internal class CustomReport : ICustomReport
    {
        #region Constants
        internal static readonly String ATTR_NAME = "name";
        internal static readonly String ATTR_EXE = "exe";
        internal static readonly String ATTR_ARGS = "args";
        internal static readonly String ATTR_OUTPUT = "output";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Custom Report name.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Custom Report Executable (tools_dcc relative).
        /// </summary>
        public String Executable { get; private set; }

        /// <summary>
        /// Custom Report Arguments (hash substitutions allowed).
        /// </summary>
        public String Arguments { get; private set; }

        /// <summary>
        /// Custom Report output filename (tools_dcc relative).
        /// </summary>
        public String Output { get; private set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Parsing happens entirely in the constructor, and the setters are private, so the values
        /// never change afterwards.
        /// </summary>
        public CustomReport(XElement xmlElem)
        {
            this.ParseConfigReportGroupAttributes(xmlElem);
        }
        #endregion // Constructor
        #region Private Methods
        private void ParseConfigReportGroupAttributes(XElement xmlElem)
        {
            foreach (XAttribute xmlAttr in xmlElem.Attributes())
            {
                // String.Compare with two arguments is case-sensitive, so an attribute spelled
                // "Name" falls through to the warning branch instead of setting Name.
                if (0 == String.Compare(CustomReport.ATTR_NAME, xmlAttr.Name.LocalName))
                {
                    this.Name = xmlAttr.Value.Trim();
                }
                else if (0 == String.Compare(CustomReport.ATTR_EXE, xmlAttr.Name.LocalName))
                {
                    this.Executable = xmlAttr.Value.Trim();
                }
                else if (0 == String.Compare(CustomReport.ATTR_ARGS, xmlAttr.Name.LocalName))
                {
                    this.Arguments = xmlAttr.Value.Trim();
                }
                else if (0 == String.Compare(CustomReport.ATTR_OUTPUT, xmlAttr.Name.LocalName))
                {
                    this.Output = xmlAttr.Value.Trim();
                }
                else
                {
                    // Unknown attributes are only logged; construction still succeeds with
                    // whatever known attributes were found.
                    ReportsConfig.Log.Warning("Unknown report attribute: '{0}'.", xmlAttr.Name.LocalName);
                }
            }
        }
        #endregion // Private Methods
    }
}
