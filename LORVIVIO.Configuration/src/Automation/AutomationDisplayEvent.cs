namespace LORVIVIO.Configuration.Automation
{
    using System;
    using System.Diagnostics;
    using System.Xml.Linq;

    /// <summary>
    /// Represents the display settings for an automation event.
    /// </summary>
    public class AutomationDisplayEvent : IAutomationDisplayEvent
    {
        #region Properties
        /// <summary>
        /// The name of the event.
        /// </summary>
        public String EventName
        {
            get;
            private set;
        }

        /// <summary>
        /// The maximum number of events to display.
        /// </summary>
        public int Limit
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Loads the automation display event data from its metadata.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="metadata"></param>
        /// <returns></returns>
        public static IAutomationDisplayEvent Load(IProject project, LORVIVIO.Configuration.Metadata.Automation.AutomationDisplayEvent metadata)
        {
            if (metadata == null)
            {
                // The same null rule as the dependency loader; Limit is copied unchecked.
                throw new ArgumentNullException("metadata", "Automation dependency build metadata is invalid.");
            }

            return new AutomationDisplayEvent()
            {
                EventName = metadata.EventName,
                Limit = metadata.Limit
            };
        }

        /// <summary>
        /// Loads the display event data from an XML structure.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="xmlElem"></param>
        /// <returns></returns>
        [Obsolete("Please use the metadata driven Load methods.")]
        public static IAutomationDisplayEvent Load(IProject project, XElement xmlElem)
        {
            // Debug-only check; the throw below applies in every build.
            Debug.Assert(xmlElem.Name.LocalName.Equals("EventDisplay"), "Invalid SuccessfulBuildDependency XML element.");
            if (!xmlElem.Name.LocalName.Equals("EventDisplay"))
            {
                throw (new ArgumentException("Invalid Service XML element.", "xmlElem"));
            }

            AutomationDisplayEvent eventConfig = new AutomationDisplayEvent();

            // A missing EventName stays null and a missing Limit stays 0.
            if (xmlElem.Element("EventName") != null)
                eventConfig.EventName = xmlElem.Element("EventName").Value;
            if (xmlElem.Element("Limit") != null)
            {
                int parsed;
                // An unparsable Limit leaves the property at 0 instead of throwing.
                if (Int32.TryParse(xmlElem.Element("Limit").Value, out parsed))
                    eventConfig.Limit = parsed;
            }

            return eventConfig;
        }
    }

} // LORVIVIO.Configuration.Automation namespace
