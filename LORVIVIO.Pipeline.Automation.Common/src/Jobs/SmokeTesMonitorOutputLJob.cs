/*
 * A smoke test job that carries a label name, friendly name, success and failure message lists,
 * and files to update. The job-element constructor requires SuccessMessages, FriendlyName and
 * FilesToUpdate; if one is missing it logs an error and throws, while FailureMessages may be
 * absent. The label name comes from the caller, not the XML. Deserialise requires LabelName,
 * FriendlyName and all three list elements. Message text read by the constructor has environment
 * variables expanded, but Deserialise takes text literally. Serialise writes every element
 * Deserialise reads, even empty lists, so a serialised job reads back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Platform;
using System.Runtime.Serialization;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// Class representing a smoke test job for monitoring build output log.
    /// </summary>
    [DataContract]
    public class SmokeTesMonitorOutputLJob : BaseSmokeTestJob, ISmokeTestCompletedMessages
    {
        #region Properties
        [DataMember]
        public string LabelName { get; set; }

        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public IEnumerable<String> FilesToUpdate { get; set; }

        [DataMember]
        public IEnumerable<String> SuccessMessages { get; set; }

        [DataMember]
        public IEnumerable<String> FailureMessages { get; set; }        
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Empty lists and strings let Serialise run on a default-built job without null checks.
        /// </summary>
        public SmokeTesMonitorOutputLJob()
        {
            FilesToUpdate = new List<String>();
            LabelName = "";
            FailureMessages = new List<String>();
            SuccessMessages = new List<String>();
            FriendlyName = "";
        }

        /// <summary>
        /// The base constructor reads the shared smoke-test settings from jobEle. The lines below
        /// read only this job's own elements.
        /// </summary>
        public SmokeTesMonitorOutputLJob(XElement jobEle, CapabilityType type, string labelName, ITrigger trigger, 
                                        LORVIVIO.Platform.Platform platform, BuildConfig buildConfig, IBranch branch)
            : base(jobEle, trigger, type, platform, buildConfig, branch)
        {            
            this.LabelName = labelName;
            this.FilesToUpdate = new List<String>();
            this.FailureMessages = new List<String>();
            this.SuccessMessages = new List<String>();
            
            // Deserialise OuputLog success item
            XElement successMsgEle = jobEle.Element("SuccessMessages");
            if (null != successMsgEle)
            {
                // Descendants finds Message elements at any depth under SuccessMessages, not only
                // direct children.
                IEnumerable<XElement> msgEles = successMsgEle.Descendants("Message");
                // Select is deferred: expansion runs each time the list is enumerated and keeps a
                // reference to the source XML.
                this.SuccessMessages = msgEles.Select(msg => Environment.ExpandEnvironmentVariables(msg.Value));
            }
            else
            {
                string msg = "Error creating SmoketestMonitoringOuput from XML. Missing <SuccessMessages> item.";
                Log.Log__Error(msg);
                throw new Exception(msg);
            }

            // Deserialise OutputLog failure items
            XElement failMsgEle = jobEle.Element("FailureMessages");
            // FailureMessages is optional; without it the empty list set above remains.
            if (null != failMsgEle)
            {
                IEnumerable<XElement> msgEles = failMsgEle.Descendants("Message");
                this.FailureMessages = msgEles.Select(msg => Environment.ExpandEnvironmentVariables(msg.Value));
            }

            // Deserialise FriendlyName item
            XElement friendlyNameEle = jobEle.Element("FriendlyName");
            if (null != friendlyNameEle)
            {
                this.FriendlyName = friendlyNameEle.Value;
            }
            else
            {
                string msg = "Error creating SmoketestMonitoringOuput from XML. Missing <FriendlyName> item.";
                Log.Log__Error(msg);
                throw new Exception(msg);
            }

            // Deserialise list of files to update            
            XElement filesEle = jobEle.Element("FilesToUpdate");
            // fileEles is null only when the FilesToUpdate element is missing. An element with no
            // File children gives an empty sequence and is accepted.
            IEnumerable<XElement> fileEles = (null != filesEle) ? filesEle.Descendants("File") : null;
            if (null != fileEles)
            {
                this.FilesToUpdate = fileEles.Select(f => f.Value);
            }
            else
            {
                string msg = "Error creating SmoketestMonitoringOuput from XML. Missing <FilesToUpdate> item.";
                Log.Log__Error(msg);
                throw new Exception(msg);
            }
        }
        #endregion // Constructor(s)

        #region Serialisation
        /// <summary>
        /// Each list is written as a wrapper element, even when empty, so Deserialise always finds
        /// the wrapper on reading back.
        /// </summary>
        public override XElement Serialise()
        {
            XElement xmlJobElem = base.Serialise();
            xmlJobElem.Add(new XElement("LabelName", LabelName));
            xmlJobElem.Add(new XElement("FriendlyName", FriendlyName));

            // Serialise success msg
            List<XElement> successElems = new List<XElement>();
            foreach (string item in this.SuccessMessages)
            {
                successElems.Add(new XElement("Message", item));
            }
            xmlJobElem.Add(new XElement("SuccessMessages", successElems.ToArray<XElement>()));

            // Serialise failure msg
            List<XElement> failureElems = new List<XElement>();
            foreach (string item in this.FailureMessages)
            {
                failureElems.Add(new XElement("Message", item));
            }
            xmlJobElem.Add(new XElement("FailureMessages", failureElems.ToArray<XElement>()));

            // Serialise files to update
            List<XElement> fileElems = new List<XElement>();
            foreach (string item in this.FilesToUpdate)
            {
                fileElems.Add(new XElement("File", item));
            }
            xmlJobElem.Add(new XElement("FilesToUpdate", fileElems.ToArray<XElement>()));
            return (xmlJobElem);
        }

        /// <summary>
        /// Returns only the base result. A missing LabelName or FriendlyName throws a
        /// NullReferenceException, and a missing list element throws an Exception; neither is
        /// caught here.
        /// </summary>
        public override bool Deserialise(XElement xmlJobElem)
        {
            bool success = base.Deserialise(xmlJobElem);

            // Deserialise LabelName
                this.LabelName = xmlJobElem.XPathSelectElement("LabelName").Value;

            // Deserialise FriendlyName
                this.FriendlyName = xmlJobElem.XPathSelectElement("FriendlyName").Value;

            // Deserialise success messages
            XElement succEle = xmlJobElem.XPathSelectElement("SuccessMessages");
            if (null != succEle)
            {
                this.SuccessMessages = succEle.Descendants("Message").Select(f => f.Value);
            }
            else
            {
                throw new System.Exception("Missing \"SuccessMessages\" item during deserialisation of SmokeTesMonitorOutputLJob!");
            }

            // Deserialise failure messages
            succEle = xmlJobElem.XPathSelectElement("FailureMessages");
            if (null != succEle)
            {
                this.FailureMessages = succEle.Descendants("Message").Select(f => f.Value);
            }
            else
            {
                throw new System.Exception("Missing \"FailureMessages\" item during deserialisation of SmokeTesMonitorOutputLJob!");
            }

            // Deserialise FilesToUpdate
            XElement fileEle = xmlJobElem.XPathSelectElement("FilesToUpdate");
            if (null != fileEle)
            {
                this.FilesToUpdate = fileEle.Descendants("File").Select(f => f.Value);
            }
            else
            {
                throw new System.Exception("Missing \"FilesToUpdate\" item during deserialisation of SmokeTesMonitorOutputLJob!");
            }

            return (success);
        }
        #endregion // Serialisation
    } // SmokeTesMonitorOutputLJob class
}
