using System;
using System.Xml.Linq;

namespace LORVIVIO.Base.Configuration.Reports
{
    /// <summary>
    /// The missions section of the automated reports (element "missions", optional).
    /// </summary>
    internal class AutomatedMissionReports : IAutomatedMissionReports
    {
        public IAutomatedReports AutomatedReports { get; private set; }

        public AutomatedMissionReports(IAutomatedReports automatedReports)
        {
            this.AutomatedReports = automatedReports;
        }

        public AutomatedMissionReports(IAutomatedReports automatedReports, XElement xmlElem)
            : this(automatedReports)
        {
        }
    }

    /// <summary>
    /// The cutscenes section of the automated reports (element "cutscenes", optional).
    /// </summary>
    internal class AutomatedCutsceneReports : IAutomatedCutsceneReports
    {
        public IAutomatedReports AutomatedReports { get; private set; }

        public AutomatedCutsceneReports(IAutomatedReports automatedReports)
        {
            this.AutomatedReports = automatedReports;
        }

        public AutomatedCutsceneReports(IAutomatedReports automatedReports, XElement xmlElem)
            : this(automatedReports)
        {
        }
    }

} // LORVIVIO.Base.Configuration.Reports namespace
