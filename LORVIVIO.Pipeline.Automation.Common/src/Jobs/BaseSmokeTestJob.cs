/*
 * Describes a smoke test job and moves its settings between XML and properties. The constructor
 * takes the job definition's Job element, and Serialise writes a saved job that Deserialise reads
 * back. Both paths end in ReadSettings, so the command line, log, targets, artifacts and timeouts
 * are parsed the same way. WriteSettings writes them under the element names ReadSettings expects,
 * and Text and Number read single elements, expanding environment variables and supplying
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// Messages that mark a smoke test's game output as passed or failed.
    /// </summary>
    public interface ISmokeTestCompletedMessages
    {
        IEnumerable<String> SuccessMessages { get; set; }
        IEnumerable<String> FailureMessages { get; set; }
    } // ISmokeTestCompletedMessages

    /// <summary>
    /// A smoke test: run a game executable on target consoles, watch its log and report the outcome. Its settings
    /// come from the job definition file's Job element.
    /// </summary>
    [DataContract]
    public class BaseSmokeTestJob : Job, IJob
    {
        #region Properties
        [DataMember] public String FriendlyName { get; set; }
        [DataMember] public LORVIVIO.Platform.Platform Platform { get; set; }
        [DataMember] public BuildConfig BuildConfig { get; set; }
        [DataMember] public String ExePath { get; set; }
        [DataMember] public String CommandLine { get; set; }
        [DataMember] public String LogFile { get; set; }
        [DataMember] public String OutputDir { get; set; }
        [DataMember] public String AnalysisType { get; set; }
        [DataMember] public IEnumerable<String> Targets { get; set; }
        [DataMember] public uint Changelist { get; set; }
        [DataMember] public uint CodeBuilderChangelist { get; set; }
        [DataMember] public uint ExeChangelist { get; set; }
        [DataMember] public uint RageChangelist { get; set; }
        [DataMember] public uint OriginalChangelist { get; set; }
        [DataMember] public uint ShelvedChangelist { get; set; }
        [DataMember] public bool SyncFiles { get; set; }
        [DataMember] public bool RebootOnFailure { get; set; }
        /// <summary>Game run time in minutes.</summary>
        [DataMember] public int Runtime { get; set; }
        [DataMember] public int HangTimeout { get; set; }
        [DataMember] public int LogNotFoundTimeout { get; set; }
        [DataMember] public int FatalTimeout { get; set; }
        [DataMember] public int CrashWaitForStartCoreDumpTimeout { get; set; }
        [DataMember] public int CrashWaitForEndCoreDumpTimeout { get; set; }
        /// <summary>Files the game writes beside its build that are kept with each run's output (patterns with [TargetIP], [Changelist], [RunIndex]).</summary>
        [DataMember] public IEnumerable<String> Artifacts { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public BaseSmokeTestJob()
            : base()
        {
            // Targets starts empty while Artifacts stays null; WriteSettings handles a null
            // Artifacts.
            this.Targets = new List<String>();
        }

        public BaseSmokeTestJob(XElement jobEle, ITrigger trigger, CapabilityType type, LORVIVIO.Platform.Platform platform,
            BuildConfig buildConfig, IBranch branch, uint exeCL = 0, uint rageCL = 0, uint originalCL = 0, uint shelvedCL = 0)
            : base(branch, type)
        {
            this.Trigger = trigger;
            this.Platform = platform;
            this.BuildConfig = buildConfig;
            this.ExeChangelist = exeCL;
            this.RageChangelist = rageCL;
            this.OriginalChangelist = originalCL;
            this.ShelvedChangelist = shelvedCL;
            // FriendlyName becomes the runtime type's full name, so a subclass gets its own name
            // rather than BaseSmokeTestJob.
            this.FriendlyName = this.GetType().ToString();
            // Settings are read last, from the element that defines the job. A missing element
            // leaves its default: an empty string, an empty list, 0 or false.
            this.ReadSettings(jobEle);
        }
        #endregion // Constructor(s)

        #region Serialisation
        public override XElement Serialise()
        {
            XElement xmlJob = base.Serialise();
            // The changelist fields and ExePath are written only here, not in WriteSettings. The
            // definition path instead takes changelists from the constructor arguments and leaves
            // ExePath, Changelist and CodeBuilderChangelist unset.
            xmlJob.Add(new XElement("Platform", this.Platform), new XElement("BuildConfig", this.BuildConfig),
                new XElement("Changelist", this.Changelist), new XElement("CodeBuilderChangelist", this.CodeBuilderChangelist),
                new XElement("ExeChangelist", this.ExeChangelist), new XElement("RageChangelist", this.RageChangelist),
                new XElement("OriginalChangelist", this.OriginalChangelist), new XElement("ShelvedChangelist", this.ShelvedChangelist),
                new XElement("ExePath", this.ExePath), new XElement("SyncFiles", this.SyncFiles));
            // The settings elements are added after the fields above, in the same Job element.
            this.WriteSettings(xmlJob);
            return (xmlJob);
        }

        public override bool Deserialise(XElement xmlJobElem)
        {
            try
            {
                // A false base result is kept and returned after the rest is parsed.
                bool success = base.Deserialise(xmlJobElem);
                // These elements are required. A missing one makes Element return null, so reading
                // Value throws; an unparsable value makes Parse throw. Either is caught below and
                // the method returns false.
                this.Platform = (LORVIVIO.Platform.Platform)Enum.Parse(typeof(LORVIVIO.Platform.Platform), xmlJobElem.Element("Platform").Value);
                this.BuildConfig = (BuildConfig)Enum.Parse(typeof(BuildConfig), xmlJobElem.Element("BuildConfig").Value);
                this.Changelist = uint.Parse(xmlJobElem.Element("Changelist").Value);
                this.CodeBuilderChangelist = uint.Parse(xmlJobElem.Element("CodeBuilderChangelist").Value);
                this.ExeChangelist = uint.Parse(xmlJobElem.Element("ExeChangelist").Value);
                this.RageChangelist = uint.Parse(xmlJobElem.Element("RageChangelist").Value);
                this.OriginalChangelist = uint.Parse(xmlJobElem.Element("OriginalChangelist").Value);
                this.ShelvedChangelist = uint.Parse(xmlJobElem.Element("ShelvedChangelist").Value);
                // The explicit string conversion gives null when ExePath is missing instead of
                // throwing.
                this.ExePath = (String)xmlJobElem.Element("ExePath");
                this.SyncFiles = bool.Parse(xmlJobElem.Element("SyncFiles").Value);
                // ReadSettings expands environment variables again in text that Serialise wrote
                // already expanded.
                this.ReadSettings(xmlJobElem);
                return (success);
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising smoke test job.");
                return (false);
            }
        }
        #endregion // Serialisation

        #region Private Methods
        /// <summary>
        /// Settings shared by the job definition and the saved job, environment variables expanded.
        /// </summary>
        private void ReadSettings(XElement xmlJob)
        {
            // Missing text settings become empty strings rather than null.
            this.CommandLine = Text(xmlJob, "CommandLine") ?? String.Empty;
            this.LogFile = Text(xmlJob, "LogFile") ?? String.Empty;
            this.OutputDir = Text(xmlJob, "OutputDir") ?? String.Empty;
            this.AnalysisType = Text(xmlJob, "AnalysisType") ?? String.Empty;
            XElement xmlTargets = xmlJob.Element("Targets");
            // Targets are read from any child elements, not only Target elements, with environment
            // variables expanded. Artifacts are taken as written, so their [TargetIP],
            // [Changelist] and [RunIndex] patterns and any variables stay as they are.
            this.Targets = (null != xmlTargets) ? xmlTargets.Elements().Select(t => Environment.ExpandEnvironmentVariables(t.Value)).ToList() : new List<String>();
            this.Artifacts = (null != xmlJob.Element("Artifacts")) ? xmlJob.Element("Artifacts").Elements().Select(t => t.Value).ToList() : new List<String>();
            // True for a nonzero number such as 1, or for "true" in any case. The second test is
            // what reads back the "true" that WriteSettings writes for a bool.
            this.RebootOnFailure = Number(xmlJob, "RebootOnFailure", 0) != 0 || String.Equals(Text(xmlJob, "RebootOnFailure"), "true", StringComparison.OrdinalIgnoreCase);
            // Runtime and the timeouts default to 0 when missing or not a whole number; for
            // example, "5.5" gives 0.
            this.Runtime = Number(xmlJob, "Runtime", 0);
            this.HangTimeout = Number(xmlJob, "HangTimeout", 0);
            this.LogNotFoundTimeout = Number(xmlJob, "LogNotFoundTimeout", 0);
            this.FatalTimeout = Number(xmlJob, "FatalTimeout", 0);
            this.CrashWaitForStartCoreDumpTimeout = Number(xmlJob, "CrashWaitForStartCoreDumpTimeout", 0);
            this.CrashWaitForEndCoreDumpTimeout = Number(xmlJob, "CrashWaitForEndCoreDumpTimeout", 0);
        }

        private void WriteSettings(XElement xmlJob)
        {
            // These element names must match those ReadSettings looks up. Each target is written
            // as a Target element and each artifact as an Artifact element.
            xmlJob.Add(new XElement("CommandLine", this.CommandLine), new XElement("LogFile", this.LogFile),
                new XElement("OutputDir", this.OutputDir), new XElement("AnalysisType", this.AnalysisType),
                new XElement("Targets", this.Targets.Select(t => new XElement("Target", t))),
                new XElement("Artifacts", (this.Artifacts ?? new List<String>()).Select(a => new XElement("Artifact", a))),
                new XElement("RebootOnFailure", this.RebootOnFailure), new XElement("Runtime", this.Runtime),
                new XElement("HangTimeout", this.HangTimeout), new XElement("LogNotFoundTimeout", this.LogNotFoundTimeout),
                new XElement("FatalTimeout", this.FatalTimeout),
                new XElement("CrashWaitForStartCoreDumpTimeout", this.CrashWaitForStartCoreDumpTimeout),
                new XElement("CrashWaitForEndCoreDumpTimeout", this.CrashWaitForEndCoreDumpTimeout));
        }

        private static String Text(XElement xmlJob, String name)
        {
            XElement xmlElem = xmlJob.Element(name);
            // Returns null for a missing element, which the callers turn into a default; an
            // element that is present but empty gives an empty string.
            return ((null != xmlElem) ? Environment.ExpandEnvironmentVariables(xmlElem.Value) : null);
        }

        private static int Number(XElement xmlJob, String name, int defaultValue)
        {
            int value;
            // TryParse fails on null, so a missing element also yields the default. For example,
            // "30" gives 30 and "abc" gives the default.
            return (Int32.TryParse(Text(xmlJob, name), out value) ? value : defaultValue);
        }
        #endregion // Private Methods
    } // BaseSmokeTestJob
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
