/*
 * Gives a frame-capture job two extra strings on top of the base job and round-trips them through
 * XML. Serialise appends ErrCapToken and GameArgs elements to the base element, and Deserialise
 * reads them back after the base has read its part.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.SourceControl.Perforce;

namespace LORVIVIO.Pipeline.Automation.Common.Jobs
{
    /// <summary>
    /// A frame capture of the game for a changelist whose description asks for one: the error-capture build
    /// token names what to capture and the game-arguments token what to run the game with.
    /// </summary>
    [DataContract]
    public class FrameCaptureJob : Job, IJob
    {
        #region Properties
        [DataMember]
        public String ErrCapToken { get; set; }

        [DataMember]
        public String GameArgs { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public FrameCaptureJob()
            : base()
        {
            // The parameterless constructor, used before Deserialise, sets the role here so that
            // such a job still reports the frame-capture role.
            this.Role = CapabilityType.FrameCapture;
        }

        public FrameCaptureJob(IBranch branch, Changelist change, String errCapToken, IEnumerable<String> pathnamesToProcess,
            String gameArgs, IEnumerable<String> monitoringPaths)
            : base(branch, CapabilityType.FrameCapture, change, pathnamesToProcess, monitoringPaths, null, null, null, Guid.Empty)
        {
            this.ErrCapToken = errCapToken;
            this.GameArgs = gameArgs;
        }
        #endregion // Constructor(s)

        #region Serialisation
        public override XElement Serialise()
        {
            XElement xmlJob = base.Serialise();
            // A null value is written as an empty element, so after a round trip it reads back as
            // an empty string, not null.
            xmlJob.Add(new XElement("ErrCapToken", this.ErrCapToken), new XElement("GameArgs", this.GameArgs));
            return (xmlJob);
        }

        public override bool Deserialise(XElement xmlJobElem)
        {
            bool success = base.Deserialise(xmlJobElem);
            // The explicit string cast gives null when the element is absent, so XML without these
            // children still loads. The returned flag reflects only the base result.
            this.ErrCapToken = (String)xmlJobElem.Element("ErrCapToken");
            this.GameArgs = (String)xmlJobElem.Element("GameArgs");
            return (success);
        }
        #endregion // Serialisation
    } // FrameCaptureJob
} // LORVIVIO.Pipeline.Automation.Common.Jobs namespace
