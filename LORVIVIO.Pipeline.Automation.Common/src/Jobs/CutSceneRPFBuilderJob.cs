/*
 * Describes a cutscene RPF build job whose only data of its own is an EngineFlags value, carried
 * in an EngineFlags XML element. The parameterless, branch and changelist constructors start from
 * one fixed flag value. The XML constructor and Deserialise instead parse it from the first
 * EngineFlags child of the job element, and Serialise writes it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    [DataContract]
    public class CutSceneRPFBuilderJob : Job, IJob
    {
        #region Constants
        private static readonly String XML_ELEMENT_NAME_ENGINE_FLAGS = "EngineFlags";
        #endregion // Constants

        #region Member Data
        [DataMember]
        public EngineFlags EngineFlags { get; set; }
        #endregion // Member Data

        #region Constructor(s)
        public CutSceneRPFBuilderJob()
        {
            this.Role = CapabilityType.CutSceneRPFBuilder;
            // The same literal appears in three constructors, so a change to the default must be
            // made in each of them.
            this.EngineFlags = unchecked((EngineFlags)0x800103FC);
        }

        public CutSceneRPFBuilderJob(IBranch branch)
            : base(branch, CapabilityType.CutSceneRPFBuilder)
        {
            this.EngineFlags = unchecked((EngineFlags)0x800103FC);
        }

        public CutSceneRPFBuilderJob(IBranch branch, XElement xmlJobElement)
            : base(branch, CapabilityType.CutSceneRPFBuilder)
        {
            // First() throws when no EngineFlags child exists, and Enum.Parse throws on text it
            // cannot map. Neither is caught here.
            this.EngineFlags = ((EngineFlags)Enum.Parse(typeof(EngineFlags),
                    xmlJobElement.Elements(XML_ELEMENT_NAME_ENGINE_FLAGS).First().Value));
        }

        /// <summary>
        /// Constructor used by p4fsmonitor.
        /// </summary>
        /// <param name="branch"></param>
        /// <param name="change"></param>
        /// <param name="pathnamesToProcess"></param>
        /// <param name="monitoringPaths"></param>
        public CutSceneRPFBuilderJob(IBranch branch, Changelist change, IEnumerable<String> pathnamesToProcess, IEnumerable<String> monitoringPaths = null)
            : base(branch, CapabilityType.CutSceneRPFBuilder, change, pathnamesToProcess, monitoringPaths, null, null,
            null, new Guid())
        {
            this.EngineFlags = unchecked((EngineFlags)0x800103FC);
        }
        #endregion // Contructor(s)

        #region Public Methods
        public override XElement Serialise()
        {
            XElement xmlElem = base.Serialise();
            // The element content is the enum's ToString text, which Enum.Parse in Deserialise
            // reads back.
            xmlElem.Add(new XElement(XML_ELEMENT_NAME_ENGINE_FLAGS,
                this.EngineFlags));
            return (xmlElem);
        }

        public override bool Deserialise(XElement xmlJobElem)
        {
            bool success = true;
            try
            {
                success &= base.Deserialise(xmlJobElem);
                // A missing or unparsable element is logged and returns false instead of throwing.
                this.EngineFlags = ((EngineFlags)Enum.Parse(typeof(EngineFlags),
                    xmlJobElem.Elements(XML_ELEMENT_NAME_ENGINE_FLAGS).First().Value));
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Error deserialising Asset Builder Job.");
                success = false;
            }
            return (success);
        }
        #endregion // Public Methods
    } // CutSceneRPFBuilderJob

} // namespace LORVIVIO.Pipeline.Automation.Common.Jobs
