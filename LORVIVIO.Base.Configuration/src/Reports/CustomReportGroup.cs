/*
 * Builds a tree of custom report groups from nested XML. Each element yields a group named by its
 * name attribute. Its sub-groups are built recursively from its direct group children, and its
 * reports from its direct report children. Both lists keep document order and are empty, not null,
 * when no such children exist.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace LORVIVIO.Base.Configuration.Reports
{
    internal class CustomReportGroup : ICustomReportGroup
    {
        #region Constants
        internal static readonly XName ELEM_GROUP = "group";
        internal static readonly XName ELEM_REPORT = "report";
        internal static readonly String ATTR_NAME = "name";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Name of report group.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Sub-groups.
        /// </summary>
        public IList<ICustomReportGroup> SubGroups { get; private set; }

        /// <summary>
        /// Reports within group.
        /// </summary>
        public IList<ICustomReport> Reports { get; private set; }
        #endregion // Properties

        #region Constructor
        public CustomReportGroup(XElement xmlElem)
        {
            // An absent name attribute leaves Name null; every other attribute is logged as
            // unknown, and matching is case-sensitive.
            this.ParseConfigReportGroupAttributes(xmlElem);

            this.SubGroups = new List<ICustomReportGroup>();
            // Elements looks only one level down, so deeper group elements are reached through
            // this recursion, one CustomReportGroup per level.
            foreach (XElement subGroupElem in xmlElem.Elements(ELEM_GROUP))
                this.SubGroups.Add(new CustomReportGroup(subGroupElem));

            this.Reports = new List<ICustomReport>();
            // Reports nested inside sub-groups belong to those sub-groups, not to this one.
            foreach (XElement reportElem in xmlElem.Elements(ELEM_REPORT))
                this.Reports.Add(new CustomReport(reportElem));
        }
        #endregion // Constructor
        #region Private Methods
        private void ParseConfigReportGroupAttributes(XElement xmlElem)
        {
            foreach (XAttribute xmlAttr in xmlElem.Attributes())
            {
                if (0 == String.Compare(CustomReportGroup.ATTR_NAME, xmlAttr.Name.LocalName))
                {
                    this.Name = xmlAttr.Value.Trim();
                }
                else
                {
                    ReportsConfig.Log.Warning(
                        "Unknown report group attribute: '{0}'.", xmlAttr.Name.LocalName);
                }
            }
        }
        #endregion // Private Methods
    }
}
