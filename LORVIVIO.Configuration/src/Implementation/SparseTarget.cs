/*
 * Builds a target that takes its conversion data from another platform's target on the same
 * branch. The base constructor reads the ordinary target data, then ParseTarget resolves the base
 * target and the resource compiler switch; GetRagebuilderExecutable later uses that base target's
 * platform to pick the conversion tool.
 */
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Sparse target class implementation; normal target but target data is
    /// converted into the base target data.
    /// </summary>
    internal class SparseTarget : Target, ISparseTarget
    {
        #region Constants
        private const string XmlElemBaseTarget = "BaseTarget";
        private const string XmlElemResourceCompilersUseBaseTarget = "ResourceCompilersUseBaseTarget";
        #endregion // Constants

        #region Member Data
        private bool _resourceCompilersUseBaseTarget;
        #endregion

        #region Constructor(s)
        internal SparseTarget(ILog log, IBranch branch, XElement xmlElem)
            : base(log, branch, xmlElem)
        {
            ParseTarget(log, branch, xmlElem);
        }
        #endregion // Constructor(s)

        #region ITarget Implementation
        public ITarget BaseTarget { get; private set; }

        public bool ResourceCompilersUseBaseTarget => _resourceCompilersUseBaseTarget;

        /// <summary>
        /// Uses the tool registered for the base target's platform, not this target's own, and
        /// expands environment tokens in its path, so BaseTarget must already have been resolved.
        /// </summary>
        public override string GetRagebuilderExecutable()
        {
            IBranch exportedDataTreeBranch = this.Branch;
            LORVIVIO.Platform.Platform exportedDataPlatform = this.BaseTarget.Platform;

            string ragebuilder = exportedDataTreeBranch.PlatformConversionTools[exportedDataPlatform].ExecutablePath;
            ragebuilder = exportedDataTreeBranch.Environment.Subst(ragebuilder);
            return ragebuilder;
        }
        #endregion

        #region Private Methods
        private void ParseTarget(ILog log, IBranch branch, XElement xmlElem)
        {
            XElement xmlBaseTargetElem = xmlElem.Element(XmlElemBaseTarget);
            if (null != xmlBaseTargetElem)
            {
                string platformString = xmlBaseTargetElem.Value.Trim();
                LORVIVIO.Platform.Platform basePlatform = LORVIVIO.Platform.PlatformUtils.PlatformFromString(platformString);
                // The lookup only sees targets already present in branch.Targets when this
                // constructor runs; otherwise CFG0015 is logged with both platforms and BaseTarget
                // stays unset.
                if (branch.Targets.ContainsKey(basePlatform))
                {
                    this.BaseTarget = branch.Targets[basePlatform];
                }
                else
                {
                    log.MessageCode(ConfigurationMessageCodes.CFG0015, this.Platform, basePlatform);
                }
            }
            else
            {
                log.MessageCode(ConfigurationMessageCodes.CFG0002, 
                    "Missing 'BaseTarget' element for Sparse Target ("+this.Branch.Project.Name+" "+this.Branch.Name+")");
            }

            XElement xmlResourceCompilersUseBaseTargetElem = xmlElem.Element(XmlElemResourceCompilersUseBaseTarget);
            // The value attribute is read as a boolean ignoring case; a missing element or
            // attribute, or text that does not parse, leaves the switch false, since a failed
            // TryParse writes false to its out argument.
            if (xmlResourceCompilersUseBaseTargetElem != null &&
                xmlResourceCompilersUseBaseTargetElem.Attribute("value") != null)
            {
                bool.TryParse(xmlResourceCompilersUseBaseTargetElem.Attribute("value").Value, out _resourceCompilersUseBaseTarget);
            }
            else
            {
                _resourceCompilersUseBaseTarget = false;
            }
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Configuration.Implementation
