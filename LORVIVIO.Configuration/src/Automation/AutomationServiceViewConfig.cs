/*
 * Turns the metadata for one view of an automation service into a view config tied to its owning
 * service. The constructor copies plain fields, parses view-mode strings into ViewMode ignoring
 * case, and loads build dependencies and display events through the project. GetDashboardUrl then
 * joins the service's dashboard root with the view's web alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Configuration.Automation
{

    /// <summary>
    /// One view of an automation service, built from its metadata.
    /// </summary>
    internal class AutomationServiceViewConfig : IAutomationServiceViewConfig
    {
        #region Properties
        public IAutomationServiceConfig Service { get; private set; }
        public IEnumerable<ViewMode> DisabledViewModes { get; private set; }
        public IEnumerable<string> DefaultHiddenColumns { get; private set; }
        public string Name { get; private set; }
        public string WebAlias { get; private set; }
        public bool AllowAnonymous { get; private set; }
        public ViewMode ViewMode { get; private set; }
        public string FilterKey { get; private set; }
        public string FilterValue { get; private set; }
        public string Branch { get; private set; }
        public IEnumerable<string> PrioritisedGroupKeys { get; private set; }
        public IEnumerable<IAutomationDependencyBuild> SuccessfulBuildDependencies { get; private set; }
        public IEnumerable<IAutomationDisplayEvent> EventsToDisplay { get; private set; }
        public bool CacheViewData { get; private set; }

        /// <summary>
        /// Dashboard root of the owning service.
        /// </summary>
        public string DashboardUrl
        {
            // This is read from the owning service on each call, so it follows that service's
            // current value.
            get { return (this.Service.DashboardUrl); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; view modes are parsed ignoring case (a missing mode is the default).
        /// </summary>
        public AutomationServiceViewConfig(IProject project, IAutomationServiceConfig service, Metadata.Automation.AutomationServiceViewConfig metadata)
        {
            this.Service = service;
            this.Name = metadata.Name;
            this.WebAlias = metadata.WebAlias;
            this.AllowAnonymous = metadata.AllowAnonymous;
            // A null or empty mode falls back to JobList. Any other string that names no ViewMode
            // makes Enum.Parse throw, which stops construction.
            this.ViewMode = String.IsNullOrEmpty(metadata.ViewMode) ? ViewMode.JobList : (ViewMode)Enum.Parse(typeof(ViewMode), metadata.ViewMode, true);
            this.FilterKey = metadata.FilterKey;
            this.FilterValue = metadata.FilterValue;
            this.Branch = metadata.Branch;
            // ToList runs the parsing now, so an unknown disabled mode fails here rather than
            // later, when the list is first enumerated.
            this.DisabledViewModes = metadata.DisabledViewModes.Select(m => (ViewMode)Enum.Parse(typeof(ViewMode), m, true)).ToList();
            this.DefaultHiddenColumns = metadata.DefaultHiddenColumns;
            this.PrioritisedGroupKeys = metadata.PrioritisedGroupKeys;
            // Each dependency is loaded against the project once, during construction, and the
            // results are kept as a list.
            this.SuccessfulBuildDependencies = metadata.SuccessfulBuildDependencies.Select(d => AutomationDependencyBuild.Load(project, d)).ToList();
            this.EventsToDisplay = metadata.EventsToDisplay.Select(e => AutomationDisplayEvent.Load(project, e)).ToList();
            this.CacheViewData = metadata.CacheViewData;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Dashboard address of this view.
        /// </summary>
        public string GetDashboardUrl()
        {
            // With root R and alias A, the result is "R#/automation/A". A null WebAlias formats as
            // empty, leaving the address ending in "/automation/".
            return (String.Format("{0}#/automation/{1}", this.DashboardUrl, this.WebAlias));
        }
        #endregion // Methods
    } // AutomationServiceViewConfig
} // LORVIVIO.Configuration.Automation namespace
