using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Automation.Common.Utils
{
    /// <summary>
    /// Reads the automation settings files: a section of elements, each optionally limited to branches.
    /// </summary>
    public static class SettingsXml
    {
        /// <summary>
        /// The elements at the path under the named section (the root or a descendant of that name) that
        /// apply to the branch: those without a "branch" attribute and those naming the branch (comma-separated).
        /// </summary>
        public static IEnumerable<XElement> GetElements(IBranch branch, ILog log, XDocument xdoc, String section, String path)
        {
            XElement xmlSection = (xdoc.Root.Name.LocalName == section) ? xdoc.Root : xdoc.Root.Descendants(section).FirstOrDefault();
            if (null == xmlSection)
            {
                log.Debug("No {0} section in settings.", section);
                return (Enumerable.Empty<XElement>());
            }
            return (xmlSection.XPathSelectElements(path).Where(e => AppliesTo(e, branch)).ToList());
        }

        private static bool AppliesTo(XElement xmlElem, IBranch branch)
        {
            XAttribute xmlBranch = xmlElem.Attribute("branch");
            if (null == xmlBranch || null == branch)
                return (true);
            return (xmlBranch.Value.Split(',').Select(b => b.Trim()).Any(b => String.Equals(b, branch.Name, StringComparison.OrdinalIgnoreCase)));
        }
    } // SettingsXml
} // LORVIVIO.Pipeline.Automation.Common.Utils namespace
