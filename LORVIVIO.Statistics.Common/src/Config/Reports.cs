/*
 * Reads the reports section of the statistics configuration from an XML element. It turns the
 * stylesheets and cache directory attributes into absolute paths and exposes them alongside the
 * parent configuration.
 */
using System;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Statistics.Common.Config
{
    /// <summary>
    /// Reports section of the statistics configuration.
    /// </summary>
    public class Reports :
        IReports
    {
        #region Constants
        /// <summary>
        /// Attribute names are matched case-sensitively against each attribute's local name.
        /// </summary>
        internal const String ATTR_STYLESHEETS_DIR = "stylesheets_dir";
        internal const String ATTR_CACHE_DIR = "cache_dir";
        #endregion Constants

        #region Properties
        /// <summary>
        /// Parent LORVIVIO.Statistics.Config object.
        /// </summary>
        public IStatisticsConfig Config { get; private set; }

        /// <summary>
        /// Reports directory.
        /// </summary>
        public String StylesheetsDirectory { get; private set; }

        /// <summary>
        /// Cache directory.
        /// </summary>
        public String CacheDirectory { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Leaves both directory properties null.
        /// </summary>
        internal Reports(IStatisticsConfig config)
        {
            this.Config = config;
        }

        internal Reports(IStatisticsConfig config, XElement xmlElem)
            : this(config)
        {
            ParseConfigAttributes(xmlElem);
        }
        #endregion Constructor(s)

        #region Private Methods
        /// <summary>
        /// A missing attribute leaves its property null. Unrecognised attributes are only logged as
        /// warnings, so a misspelt name quietly yields a null directory.
        /// </summary>
        private void ParseConfigAttributes(XElement xmlElem)
        {
            // Supplies the project's default branch environment, whose Subst is applied to each
            // directory value.
            IConfig config = ConfigFactory.CreateConfig();

            foreach (XAttribute attr in xmlElem.Attributes())
            {
                if (0 == String.Compare(ATTR_STYLESHEETS_DIR, attr.Name.LocalName))
                {
                    String value = attr.Value.Trim();
                    // Subst runs before GetFullPath, so the substituted text is what gets
                    // resolved. A result that is still relative is anchored at the current working
                    // directory.
                    this.StylesheetsDirectory = Path.GetFullPath(config.Project.DefaultBranch.Environment.Subst(value));
                    continue;
                }
                else if (0 == String.Compare(ATTR_CACHE_DIR, attr.Name.LocalName))
                {
                    String value = attr.Value.Trim();
                    this.CacheDirectory = Path.GetFullPath(config.Project.DefaultBranch.Environment.Subst(value));
                    continue;
                }
                else
                {
                    Log.Log__Warning("Unknown reports attribute: '{0}'.", attr.Name.LocalName);
                }
            }
        }
        #endregion Private Methods
    }
} // LORVIVIO.Statistics.Common.Config namespace
