/*
 * Records the outcome of one job by its ID and a success flag, plus the build tokens the job acted
 * on. XML serialisation writes only JobId and Succeeded, under a JobResult element with a type
 * attribute for JobResultFactory; the token list travels only as a data member. KnownTypes reuses
 * Job's scan, so results and jobs share one known-type set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// Outcome of a job: which job and whether it succeeded.
    /// </summary>
    [DataContract]
    [KnownType("KnownTypes")]
    public class JobResult : IJobResult
    {
        #region Properties
        [DataMember]
        public Guid JobId { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }

        /// <summary>
        /// Build tokens the job acted on ("token=value").
        /// </summary>
        [DataMember]
        public List<String> ProcessedBuildTokens { get; set; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Record that the job acted on a build token's value.
        /// </summary>
        public void RegisterBuildTokenProcessed(LORVIVIO.Pipeline.Automation.Common.Triggers.BuildToken buildToken, String value)
        {
            // The list is created on first use, because the parameterless constructor and
            // uninitialised instances leave it null. Example: a token X with value 7 is stored as
            // "X=7", using the token's string form.
            if (null == this.ProcessedBuildTokens)
                this.ProcessedBuildTokens = new List<String>();
            this.ProcessedBuildTokens.Add(String.Format("{0}={1}", buildToken, value));
        }
        #endregion // Methods

        #region Constructor(s)
        public JobResult()
        {
        }

        public JobResult(Guid jobId, bool succeeded)
        {
            this.JobId = jobId;
            this.Succeeded = succeeded;
        }
        #endregion // Constructor(s)

        #region Serialisation
        public virtual XElement Serialise()
        {
            return (new XElement("JobResult",
                new XAttribute("type", this.GetType().FullName),
                new XElement("JobId", this.JobId),
                new XElement("Succeeded", this.Succeeded)));
        }

        public virtual bool Deserialise(XElement xmlJobResultElem)
        {
            try
            {
                // Both elements are required; a missing one, or a value bool.Parse rejects, is
                // caught and makes the method return false.
                this.JobId = Guid.Parse(xmlJobResultElem.Element("JobId").Value);
                this.Succeeded = bool.Parse(xmlJobResultElem.Element("Succeeded").Value);
                return (true);
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising job result.");
                return (false);
            }
        }
        #endregion // Serialisation

        private static System.Collections.Generic.IEnumerable<Type> KnownTypes()
        {
            return (Job.KnownTypes());
        }
    } // JobResult
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
