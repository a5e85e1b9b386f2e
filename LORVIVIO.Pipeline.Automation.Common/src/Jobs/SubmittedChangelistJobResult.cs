/*
 * A job result that also records the changelist a job submitted. Serialise and Deserialise add one
 * SubmittedChangelistNumber element to the base result XML. ToString appends "CL:" followed by the
 * number when it is zero or above. For a negative value it shows a JobSubmissionState name, or the
 * number itself when that value matches no named member.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Export;
using LORVIVIO.SceneXml;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Pipeline.Automation.Common.Monitoring;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Platform;
using LORVIVIO.Base.Tasks;



namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    [DataContract]
    public class SubmittedChangelistJobResult : JobResult, IJobResult, ISubmittedChangelist
    {
        #region Constructor(s)
        public SubmittedChangelistJobResult()
            : base()
        {
        }

        /// <summary>
        /// -1 is the default when no changelist number is supplied.
        /// </summary>
        public SubmittedChangelistJobResult(Guid jobId, bool succeeded, int submittedChangelistNumber = -1)
            : base(jobId, succeeded)
        {
            this.SubmittedChangelistNumber = submittedChangelistNumber;
        }
        #endregion // Constructor(s)

        #region Serialisation
        public override XElement Serialise()
        {
            XElement xmlJobResultElem = base.Serialise();
            xmlJobResultElem.Add(new XElement("SubmittedChangelistNumber", this.SubmittedChangelistNumber));
            return (xmlJobResultElem);
        }

        public override bool Deserialise(XElement xmlJobResultElem)
        {
            bool success = true;
            try
            {
                success &= base.Deserialise(xmlJobResultElem);
                // A missing element or non-integer text throws. The exception is caught, logged,
                // and the method returns false.
                this.SubmittedChangelistNumber = int.Parse(xmlJobResultElem.XPathSelectElement("SubmittedChangelistNumber").Value);
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising Asset Builder Job.");
                success = false;
            }

            return success;
        }
        #endregion // Serialisation

        #region Overrides
        public override string ToString()
        {
            String changeListString = "?";
            // Zero and positive values are shown as changelist numbers, e.g. 12345 gives
            // "CL:12345".
            if (this.SubmittedChangelistNumber >= 0)
            {
                changeListString = this.SubmittedChangelistNumber.ToString();
            }
            else
            {
                JobSubmissionState parseResult;
                // Parses the negative number as JobSubmissionState. A value that matches a named
                // member shows that name; Enum.TryParse also accepts a numeric string that matches
                // no member, and then the number itself is shown.
                if (Enum.TryParse(this.SubmittedChangelistNumber.ToString(), out parseResult))
                {
                    changeListString = parseResult.ToString();
                }
                else
                {
                    Log.Log__Warning("Unknown JobSubmissionState enum {0}", this.SubmittedChangelistNumber);
                }
            }

            return String.Format("{0} CL:{1}", base.ToString(), changeListString);
        }
        #endregion // Overrides

        #region Properties
        /// <summary>
        /// Zero and above is a changelist number. A negative value is read as a JobSubmissionState
        /// code by ToString.
        /// </summary>
        [DataMember]
        public int SubmittedChangelistNumber { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
