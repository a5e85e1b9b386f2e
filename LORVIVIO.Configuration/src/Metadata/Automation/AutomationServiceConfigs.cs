/*
 * Loads an automation services metadata file into an object tree. It has one service list, each
 * service has views, and each view has its dependency builds and displayed events. Each class's
 * constructor reads its own element and builds its children through the MetaXml helpers. Missing
 * list elements become empty lists, and missing optional booleans fall back to fixed defaults.
 * Malformed numbers, GUIDs or booleans throw out of the constructor and abort the whole load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Configuration.Metadata.Automation
{

    /// <summary>
    /// Data of an AutomationServices.meta file: root AutomationServiceConfigs holding a
    /// DashboardUrl and a Services list of Item elements.
    /// </summary>
    public class AutomationServiceConfigs
    {
        #region Properties
        public String DashboardUrl { get; private set; }
        public IList<AutomationServiceConfig> Services { get; private set; }
        #endregion // Properties

        #region Static Controller Methods
        /// <summary>
        /// Load from file.
        /// </summary>
        public static AutomationServiceConfigs Load(String filename)
        {
            // The whole file is parsed at once, and a missing or malformed file throws from
            // XDocument.Load before any object is built.
            XElement root = XDocument.Load(filename).Root;
            // The explicit String cast yields null for an absent DashboardUrl. The ToList call
            // builds every service immediately, so a bad service element fails the Load call.
            return new AutomationServiceConfigs()
            {
                DashboardUrl = (String)root.Element("DashboardUrl"),
                Services = MetaXml.Items(root, "Services").Select(e => new AutomationServiceConfig(e)).ToList()
            };
        }
        #endregion // Static Controller Methods
    }

    /// <summary>
    /// One automation service (a Services Item).
    /// </summary>
    public class AutomationServiceConfig
    {
        #region Properties
        public String ServiceType { get; private set; }
        public String Studio { get; private set; }
        public String FriendlyName { get; private set; }
        public bool Visible { get; private set; }
        public String ServerHost { get; private set; }
        public bool DBPollingDisabled { get; private set; }
        public IList<AutomationServiceViewConfig> Views { get; private set; }
        public String ConsoleBranchName { get; private set; }
        public String ConsoleArguments { get; private set; }
        public IDictionary<String, Guid> TaskIds { get; private set; }
        public IDictionary<String, bool> DownloadOptions { get; private set; }
        public String Icon { get; private set; }
        public String AutomationClientConfig { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Plain text elements cast to String, so each absent element leaves its property null.
        /// </summary>
        internal AutomationServiceConfig(XElement xmlElem)
        {
            this.ServiceType = (String)xmlElem.Element("ServiceType");
            this.Studio = (String)xmlElem.Element("Studio");
            this.FriendlyName = (String)xmlElem.Element("FriendlyName");
            // Visible defaults to true and the other flags default to false, so a service with no
            // Visible element is shown.
            this.Visible = MetaXml.Bool(xmlElem, "Visible", true);
            this.ServerHost = (String)xmlElem.Element("ServerHost");
            this.DBPollingDisabled = MetaXml.Bool(xmlElem, "DBPollingDisabled", false);
            this.Views = MetaXml.Items(xmlElem, "Views").Select(e => new AutomationServiceViewConfig(e)).ToList();
            // Console is optional, and when it is absent both console properties stay null.
            XElement consoleElem = xmlElem.Element("Console");
            if (null != consoleElem)
            {
                this.ConsoleBranchName = (String)consoleElem.Element("BranchName");
                this.ConsoleArguments = (String)consoleElem.Element("Arguments");
            }
            // Each Item's key attribute becomes the dictionary key and its text becomes a Guid. A
            // duplicate key throws ArgumentException, a missing key throws ArgumentNullException,
            // and non-GUID text throws FormatException.
            this.TaskIds = MetaXml.Items(xmlElem, "TaskIds").ToDictionary(e => (String)e.Attribute("key"), e => Guid.Parse(e.Value));
            // This works the same way as TaskIds, but Boolean.Parse accepts only true or false in
            // any letter case and throws on anything else.
            this.DownloadOptions = MetaXml.Items(xmlElem, "DownloadOptions").ToDictionary(e => (String)e.Attribute("key"), e => Boolean.Parse(e.Value));
            this.Icon = (String)xmlElem.Element("Icon");
            this.AutomationClientConfig = (String)xmlElem.Element("AutomationClientConfig");
        }
        #endregion // Constructor(s)
    }

    /// <summary>
    /// One view of an automation service (a Views Item).
    /// </summary>
    public class AutomationServiceViewConfig
    {
        #region Properties
        public String Name { get; private set; }
        public String WebAlias { get; private set; }
        public bool AllowAnonymous { get; private set; }
        public String ViewMode { get; private set; }
        public String FilterKey { get; private set; }
        public String FilterValue { get; private set; }
        public String Branch { get; private set; }
        public IList<String> DisabledViewModes { get; private set; }
        public IList<String> DefaultHiddenColumns { get; private set; }
        public IList<String> PrioritisedGroupKeys { get; private set; }
        public IList<AutomationDependencyBuild> SuccessfulBuildDependencies { get; private set; }
        public IList<AutomationDisplayEvent> EventsToDisplay { get; private set; }
        public bool CacheViewData { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        internal AutomationServiceViewConfig(XElement xmlElem)
        {
            this.Name = (String)xmlElem.Element("Name");
            this.WebAlias = (String)xmlElem.Element("WebAlias");
            this.AllowAnonymous = MetaXml.Bool(xmlElem, "AllowAnonymous", false);
            this.ViewMode = (String)xmlElem.Element("ViewMode");
            this.FilterKey = (String)xmlElem.Element("FilterKey");
            this.FilterValue = (String)xmlElem.Element("FilterValue");
            this.Branch = (String)xmlElem.Element("Branch");
            // These three lists take only the Item text, which is not trimmed, and an absent list
            // element gives an empty list.
            this.DisabledViewModes = MetaXml.Items(xmlElem, "DisabledViewModes").Select(e => e.Value).ToList();
            this.DefaultHiddenColumns = MetaXml.Items(xmlElem, "DefaultHiddenColumns").Select(e => e.Value).ToList();
            this.PrioritisedGroupKeys = MetaXml.Items(xmlElem, "PrioritisedGroupKeys").Select(e => e.Value).ToList();
            // Dependency builds and display events are built immediately by ToList, so a malformed
            // number in any of them fails construction of this view.
            this.SuccessfulBuildDependencies = MetaXml.Items(xmlElem, "SuccessfulBuildDependencies").Select(e => new AutomationDependencyBuild(e)).ToList();
            this.EventsToDisplay = MetaXml.Items(xmlElem, "EventsToDisplay").Select(e => new AutomationDisplayEvent(e)).ToList();
            this.CacheViewData = MetaXml.Bool(xmlElem, "CacheViewData", false);
        }
        #endregion // Constructor(s)
    }

    /// <summary>
    /// A build a view depends on (a SuccessfulBuildDependencies Item).
    /// </summary>
    public class AutomationDependencyBuild
    {
        public String WebAlias { get; private set; }
        public int CriticalLimitMinutes { get; private set; }
        public int WarnLimitMinutes { get; private set; }

        internal AutomationDependencyBuild(XElement xmlElem)
        {
            this.WebAlias = (String)xmlElem.Element("WebAlias");
            // The nullable int cast returns null only when the element is absent, which gives -1.
            // Text that is present but not an integer throws FormatException.
            this.CriticalLimitMinutes = (int?)xmlElem.Element("CriticalLimitMinutes") ?? -1;
            this.WarnLimitMinutes = (int?)xmlElem.Element("WarnLimitMinutes") ?? -1;
        }
    }

    /// <summary>
    /// An event a view displays (an EventsToDisplay Item).
    /// </summary>
    public class AutomationDisplayEvent
    {
        public String EventName { get; private set; }
        public int Limit { get; private set; }

        internal AutomationDisplayEvent(XElement xmlElem)
        {
            this.EventName = (String)xmlElem.Element("EventName");
            // An absent Limit becomes 0, and non-integer text throws.
            this.Limit = (int?)xmlElem.Element("Limit") ?? 0;
        }
    }

    /// <summary>
    /// Reading helpers for the metadata files.
    /// </summary>
    internal static class MetaXml
    {
        /// <summary>
        /// The Item children of a list element; none when the list is absent.
        /// </summary>
        public static IEnumerable<XElement> Items(XElement xmlElem, String listName)
        {
            // Only direct Item children are returned, so other child names are skipped. The
            // sequence is lazy, and every caller here materialises it at once.
            XElement list = xmlElem.Element(listName);
            return (null == list ? Enumerable.Empty<XElement>() : list.Elements("Item"));
        }

        /// <summary>
        /// A boolean element, written as value="true" or as text; the default when absent.
        /// </summary>
        public static bool Bool(XElement xmlElem, String name, bool defaultValue)
        {
            XElement elem = xmlElem.Element(name);
            if (null == elem)
                return (defaultValue);
            // The value attribute takes priority over text. For example, an element with a value
            // attribute of false and text true gives false. An element that is present but empty
            // throws FormatException instead of returning the default.
            return (Boolean.Parse(((String)elem.Attribute("value") ?? elem.Value).Trim()));
        }
    }

} // LORVIVIO.Configuration.Metadata.Automation namespace
