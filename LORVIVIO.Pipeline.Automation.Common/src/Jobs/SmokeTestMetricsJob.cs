/*
 * A smoke test job that adds a client name to the base smoke-test settings and uses its runtime
 * type name as its friendly name. When built from configuration XML, a missing ClientName only
 * logs a warning and leaves an empty string. During Deserialise a missing ClientName makes the
 * call return false. Environment variables are expanded in the client name on both paths.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Platform;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common.Monitoring;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    [DataContract]
    public class SmokeTestMetricsJob : BaseSmokeTestJob
    {
        #region Properties
        [DataMember]
        public string ClientName { get; set; }
        #endregion // Properties

        /// <summary>
        /// Constructor
        /// </summary>
        public SmokeTestMetricsJob(XElement jobEle, CapabilityType type, ITrigger trigger,
            LORVIVIO.Platform.Platform platform, BuildConfig buildConfig, IBranch branch, uint exeCL, uint rageCL, uint originalCL, uint shelvedCL = 0)
            : base(jobEle, trigger, type, platform, buildConfig, branch, exeCL, rageCL, originalCL, shelvedCL)
        {
            // GetType().ToString() gives the full runtime type name, so a subclass gets its own
            // name rather than this class's.
            this.FriendlyName = this.GetType().ToString();
            XElement labelNameEle = jobEle.Element("ClientName");
            if (null != labelNameEle)
            {
                this.ClientName = Environment.ExpandEnvironmentVariables(labelNameEle.Value);
            }
            else
            {
                Log.Log__Warning("Warning creating SmoketestJob from XML. Missing <ClientName>");
                this.ClientName = "";
            }
        }

        #region Serialisation
        public override XElement Serialise()
        {
            XElement xmlJobElem = base.Serialise();
            xmlJobElem.Add(new XElement("ClientName", ClientName));
            return (xmlJobElem);
        }

        /// <summary>
        /// A missing ClientName element makes .Value throw. The exception is caught, logged, and
        /// turned into false, as is a false result from the base.
        /// </summary>
        public override bool Deserialise(XElement xmlJobElem)
        {
            bool success = true;
            try
            {
                success &= base.Deserialise(xmlJobElem);
                this.ClientName = Environment.ExpandEnvironmentVariables(xmlJobElem.XPathSelectElement("ClientName").Value);

            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising Smoketest Metrics Job.");
                success = false;
            }

            return success;
        }
        #endregion // Serialisation
    } // SmokeTestMetricsJob
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
