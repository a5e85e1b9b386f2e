/*
 * A ScriptBuilder-role job that carries a script project filename, build config, tool name,
 * rebuild flag, skip-consume counter and post-job notification flag. Its settings come from a
 * ScriptProjectItem, from a job XML element, or from explicit values when restored field by field.
 * Serialise and Deserialise extend the base Job XML with six elements of the same names that the
 * XML constructor reads. The project filename has environment variables expanded when read from an
 * item or XML, but not in the field-by-field constructor. SetConsumed marks the job as absorbed by
 * another job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Pipeline.Automation.Common.JobManagement;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Common.Monitoring;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Platform;
using LORVIVIO.Base.Tasks;
using LORVIVIO.Pipeline.Automation.Common.Export;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    [DataContract]
    public class ScriptBuilderJob : Job, IJob
    {
        #region Static Constants
        /// <summary>
        /// These element names are shared by the XML constructor, Serialise and Deserialise.
        /// Changing one changes both the written and the expected XML.
        /// </summary>
        private static readonly String XML_ELEMENT_NAME_SCRIPTPROJECT_FILENAME = "ScriptProjectFilename";
        private static readonly String XML_ELEMENT_NAME_BUILD_CONFIG = "BuildConfig";
        private static readonly String XML_ELEMENT_NAME_REBUILD = "Rebuild";
        private static readonly String XML_ELEMENT_NAME_TOOL = "Tool";
        private static readonly String XML_ELEMENT_SKIP_CONSUME = "SkipConsume";
        private static readonly String XML_ELEMENT_REQUIRES_POST_JOB_NOTIFICATION = "RequiresPostJobNotification";
        #endregion
        #region Properties
        [DataMember]
        public string ScriptProjectFilename { get; private set; }

        [DataMember]
        public string BuildConfig { get; private set; }

        [DataMember]
        public string Tool { get; private set; }

        [DataMember]
        public bool Rebuild { get; private set; }

        [DataMember]
        public int SkipConsume { get; private set; }

        [DataMember]
        public bool RequiresPostJobNotification { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor, used for deserialisation.
        /// </summary>
        public ScriptBuilderJob()
            : base()
        {
            this.ScriptProjectFilename = null;
            this.BuildConfig = null;
            this.Tool = null;
            this.Rebuild = false;
            // -1 is the default skip-consume value; SetConsumed uses -2 to mark a consumed job.
            this.SkipConsume = -1;
            // Defaults to true. Deserialise also falls back to true when the element is absent.
            this.RequiresPostJobNotification = true;
            this.Role = CapabilityType.ScriptBuilder;
        }

        /// <summary>
        /// Construct a Script Builder job from an XML job element.
        /// </summary>
        /// <param name="xmlJobElement"></param>
        public ScriptBuilderJob(XElement xmlJobElement)
            : base()
        {
            // First() throws if an element is missing, so all six elements are required here,
            // including RequiresPostJobNotification. Deserialise treats that element as optional.
            this.ScriptProjectFilename = Environment.ExpandEnvironmentVariables(xmlJobElement.Elements(XML_ELEMENT_NAME_SCRIPTPROJECT_FILENAME).First().Value);
            this.BuildConfig = xmlJobElement.Elements(XML_ELEMENT_NAME_BUILD_CONFIG).First().Value;
            // bool.Parse accepts "true" or "false" in any letter case and throws on anything else.
            // int.Parse on the next lines throws on non-integer text.
            this.Rebuild = bool.Parse(xmlJobElement.Elements(XML_ELEMENT_NAME_REBUILD).First().Value);
            this.Tool = xmlJobElement.Elements(XML_ELEMENT_NAME_TOOL).First().Value;
            this.SkipConsume = int.Parse(xmlJobElement.Elements(XML_ELEMENT_SKIP_CONSUME).First().Value);
            this.RequiresPostJobNotification = bool.Parse(xmlJobElement.Elements(XML_ELEMENT_REQUIRES_POST_JOB_NOTIFICATION).First().Value);
            this.Role = CapabilityType.ScriptBuilder;
        }

        /// <summary>
        /// Create a Script Builder job with a given CL.
        /// </summary>
        public ScriptBuilderJob(Changelist change, IEnumerable<String> pathnamesToProcess, ScriptProjectItem scriptProjectItem, IBranch branch, IEnumerable<String> monitoringPaths = null, Guid triggerId = new Guid())
            : base(branch, CapabilityType.ScriptBuilder, change, pathnamesToProcess, monitoringPaths, scriptProjectItem.PrebuildCommands, scriptProjectItem.PostbuildCommands, scriptProjectItem.Labels, triggerId)
        {
            this.ScriptProjectFilename = Environment.ExpandEnvironmentVariables(scriptProjectItem.ScriptProjectFilename);
            this.BuildConfig = scriptProjectItem.BuildConfig;
            this.Rebuild = scriptProjectItem.Rebuild;
            this.Tool = scriptProjectItem.Tool;
            this.SkipConsume = scriptProjectItem.SkipConsume;
            this.RequiresPostJobNotification = scriptProjectItem.RequiresPostJobNotification;
        }

        /// <summary>
        /// Create a Script Builder job with no associated CL.
        /// </summary>
        public ScriptBuilderJob(IEnumerable<ITrigger> triggers, ScriptProjectItem scriptProjectItem, IBranch branch)
            : base(branch, CapabilityType.ScriptBuilder, triggers, scriptProjectItem.PrebuildCommands, scriptProjectItem.PostbuildCommands, scriptProjectItem.Labels)
        {
            this.ScriptProjectFilename = Environment.ExpandEnvironmentVariables(scriptProjectItem.ScriptProjectFilename);
            this.BuildConfig = scriptProjectItem.BuildConfig;
            this.Tool = scriptProjectItem.Tool;
            this.Rebuild = scriptProjectItem.Rebuild;
            this.SkipConsume = scriptProjectItem.SkipConsume;
            this.RequiresPostJobNotification = scriptProjectItem.RequiresPostJobNotification;
        }

        /// <summary>
        /// Create a Script Builder job with no associated CL.
        /// </summary>
        public ScriptBuilderJob(ITrigger trigger, ScriptProjectItem scriptProjectItem, IBranch branch)
            : base(branch, CapabilityType.ScriptBuilder, trigger, scriptProjectItem.PrebuildCommands, scriptProjectItem.PostbuildCommands, scriptProjectItem.Labels)
        {
            this.ScriptProjectFilename = Environment.ExpandEnvironmentVariables(scriptProjectItem.ScriptProjectFilename);
            this.BuildConfig = scriptProjectItem.BuildConfig;
            this.Tool = scriptProjectItem.Tool;
            this.Rebuild = scriptProjectItem.Rebuild;
            this.SkipConsume = scriptProjectItem.SkipConsume;
            this.RequiresPostJobNotification = scriptProjectItem.RequiresPostJobNotification;
        }

        /// <summary>
        /// Stores every value as given, with no environment-variable expansion. It suits rebuilding
        /// a job whose filename was already expanded.
        /// </summary>
        public ScriptBuilderJob(CapabilityType capabilityType, DateTime completedAt, Guid consumedBy, DateTime createdAt, Guid id,
                                IEnumerable<String> postbuildCommands, IEnumerable<String> prebuildCommands, JobPriority jobPriority, DateTime processedAt,
                                String processingHost, TimeSpan processingTime, JobState jobState, ITrigger trigger, Object userData,
                                String scriptProjectFilename, String targetDir, String publishDir, String zipFilePath,
                                String buildConfig, String tool, bool rebuild, int skipConsume, bool requiresPostJobNotification)
            : base(capabilityType, completedAt, consumedBy, createdAt, id, postbuildCommands, prebuildCommands, jobPriority, processedAt, processingHost, processingTime, jobState, trigger, userData)
        {
            this.ScriptProjectFilename = scriptProjectFilename;
            this.BuildConfig = buildConfig;
            this.Tool = tool;
            this.Rebuild = rebuild;
            this.SkipConsume = skipConsume;
            this.RequiresPostJobNotification = requiresPostJobNotification;
        }
        #endregion // Constructor(s)

        #region Serialisation
        /// <summary>
        /// Rebuild.ToString() writes "True" or "False", and the bool passed directly is written by
        /// XElement as "true" or "false". bool.Parse in Deserialise reads both forms.
        /// </summary>
        public override XElement Serialise()
        {
            XElement xmlJobElem = base.Serialise();
            xmlJobElem.Add(new XElement(XML_ELEMENT_NAME_SCRIPTPROJECT_FILENAME, this.ScriptProjectFilename));
            xmlJobElem.Add(new XElement(XML_ELEMENT_NAME_BUILD_CONFIG, this.BuildConfig));
            xmlJobElem.Add(new XElement(XML_ELEMENT_NAME_TOOL, this.Tool));
            xmlJobElem.Add(new XElement(XML_ELEMENT_NAME_REBUILD, this.Rebuild.ToString()));
            xmlJobElem.Add(new XElement(XML_ELEMENT_SKIP_CONSUME, this.SkipConsume));
            xmlJobElem.Add(new XElement(XML_ELEMENT_REQUIRES_POST_JOB_NOTIFICATION, this.RequiresPostJobNotification));
            return xmlJobElem;
        }

        /// <summary>
        /// Returns false if the base result is false or any step throws. A missing required element
        /// makes XPathSelectElement return null and .Value throw, which is caught here. Fields
        /// assigned before the failure keep their new values.
        /// </summary>
        public override bool Deserialise(XElement xmlJobElem)
        {
            bool success = true;
            try
            {
                success &= base.Deserialise(xmlJobElem);
                this.ScriptProjectFilename = Environment.ExpandEnvironmentVariables(xmlJobElem.XPathSelectElement(XML_ELEMENT_NAME_SCRIPTPROJECT_FILENAME).Value);
                this.BuildConfig = xmlJobElem.XPathSelectElement(XML_ELEMENT_NAME_BUILD_CONFIG).Value;
                this.Tool = xmlJobElem.XPathSelectElement(XML_ELEMENT_NAME_TOOL).Value;
                this.Rebuild = bool.Parse(xmlJobElem.XPathSelectElement(XML_ELEMENT_NAME_REBUILD).Value);
                this.SkipConsume = int.Parse(xmlJobElem.XPathSelectElement(XML_ELEMENT_SKIP_CONSUME).Value);
                // Only this element may be absent; a missing one becomes true, matching the
                // default constructor.
                this.RequiresPostJobNotification = (xmlJobElem.XPathSelectElement(XML_ELEMENT_REQUIRES_POST_JOB_NOTIFICATION) != null) 
                    ? bool.Parse(xmlJobElem.XPathSelectElement(XML_ELEMENT_REQUIRES_POST_JOB_NOTIFICATION).Value) : true;
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising ScriptBuilder Job.");
                success = false;
            }

            return success;
        }
        #endregion // Serialisation

        #region Public Methods
        /// <summary>
        /// Records the consuming job's ID and moves this job to SkippedConsumed with SkipConsume
        /// set to -2. jobConsuming must not be null.
        /// </summary>
        public void SetConsumed(IJob jobConsuming)
        {
            this.ConsumedByJobID = jobConsuming.ID;
            this.State = JobState.SkippedConsumed;
            this.SkipConsume = -2;
        }
        #endregion // Public methods
    } // ScriptBuilderJob class
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
