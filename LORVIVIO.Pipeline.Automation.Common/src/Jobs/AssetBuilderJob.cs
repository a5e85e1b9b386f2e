/*
 * Defines the asset build job and its result. The job adds one setting, EngineFlags, to the base
 * Job. Serialise writes it as an extra element, and Deserialise reads it back after the base
 * fields, falling back to the default when the element is missing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// An asset build: the pipeline engine builds the content its trigger names, with the given engine flags.
    /// </summary>
    [DataContract]
    public class AssetBuilderJob : Job, IJob
    {
        #region Properties
        [DataMember]
        public EngineFlags EngineFlags { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public AssetBuilderJob()
            : base()
        {
            // Only this constructor sets Role here; the other passes the same capability to the
            // base constructor.
            this.Role = CapabilityType.ProcessBuilder;
            this.EngineFlags = EngineFlags.Default;
        }

        public AssetBuilderJob(IBranch branch, Changelist change, IEnumerable<String> pathnamesToProcess, IEnumerable<String> monitoringPaths)
            : base(branch, CapabilityType.ProcessBuilder, change, pathnamesToProcess, monitoringPaths, null, null, null, Guid.Empty)
        {
            this.EngineFlags = EngineFlags.Default;
        }
        #endregion // Constructor(s)

        #region Serialisation
        public override XElement Serialise()
        {
            XElement xmlJob = base.Serialise();
            // The element holds the enum's ToString text, which Enum.Parse reads back in
            // Deserialise.
            xmlJob.Add(new XElement("EngineFlags", this.EngineFlags));
            return (xmlJob);
        }

        public override bool Deserialise(XElement xmlJobElem)
        {
            // A false result from the base is kept even when the flags parse.
            bool success = base.Deserialise(xmlJobElem);
            try
            {
                XElement xmlFlags = xmlJobElem.Element("EngineFlags");
                // A missing element gives EngineFlags.Default. Text that is not an EngineFlags
                // value throws; the exception is logged, the result becomes false, and the flags
                // keep their previous value.
                this.EngineFlags = (null != xmlFlags) ? (EngineFlags)Enum.Parse(typeof(EngineFlags), xmlFlags.Value) : EngineFlags.Default;
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising asset builder job.");
                success = false;
            }
            return (success);
        }
        #endregion // Serialisation
    } // AssetBuilderJob

    /// <summary>
    /// Result of an asset build, with the changelist it submitted its output in.
    /// </summary>
    [DataContract]
    public class AssetBuilderJobResult : SubmittedChangelistJobResult
    {
        public AssetBuilderJobResult()
            : base()
        {
        }

        /// <summary>
        /// The submitted changelist number is -1 when the caller gives none.
        /// </summary>
        public AssetBuilderJobResult(Guid jobId, bool succeeded, int submittedChangelistNumber = -1)
            : base(jobId, succeeded, submittedChangelistNumber)
        {
        }
    } // AssetBuilderJobResult
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
