namespace LORVIVIO.Configuration.Automation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines which mode that a Status view can start up in.
    /// </summary>
    public enum StatusViewMode
    {
        /// <summary>
        /// View shows the jobs status.
        /// </summary>
        JobsStatus = 0,

        /// <summary>
        /// View presents the specific job performance diagnostics.
        /// </summary>
        Diagnostics = 1,

        /// <summary>
        /// View presents the specific job performance diagnostics with the log audits
        /// replaced with generic sync entries.
        /// </summary>
        DiagnosticsSync = 2,

        /// <summary>
        /// View presents the specific job performance diagnostics with the log audits
        /// replaced with generic static data entries.
        /// </summary>
        DiagnosticsStatic = 3,

        /// <summary>
        /// Defines the default mode of the StatusView.
        /// </summary>
        Default = JobsStatus
    }

    #region ViewMode Enum
    /// <summary>
    /// Enumeration defining the kind of view this is; because it affects how 
    /// the data is organised and presented.
    /// </summary>
    public enum ViewMode
    {
        /// <summary>
        /// The members are numbered implicitly from 0 in declaration order. Inserting or reordering
        /// them changes the stored and serialized values.
        /// </summary>
        JobList = 0,
        JobMatrixSummary,
        JobMatrixStatic,
        JobMatrixLight,
        JobMatrix,
        TriggerSummary,
        ProgressingHostTurnaround
    }
    #endregion // ViewMode Enum

    /// <summary>
    /// 
    /// </summary>
    public interface IAutomationServiceViewConfig
    {
        /// <summary>
        /// The back-reference to the owning service lets a view reach the studio and server host.
        /// </summary>
        IAutomationServiceConfig Service { get; }
        /// <summary>
        /// Views listed here are not offered for this view, even when ViewMode names them.
        /// </summary>
        IEnumerable<ViewMode> DisabledViewModes { get; }
        IEnumerable<string> DefaultHiddenColumns { get; }

        string Name { get; }
        /// <summary>
        /// Key for IAutomationServicesConfig.GetServiceView, so it must be unique across all
        /// services.
        /// </summary>
        string WebAlias { get; }
        bool AllowAnonymous { get; }
        ViewMode ViewMode { get; }
        /// <summary>
        /// Key and value together select which jobs the view shows.
        /// </summary>
        string FilterKey { get; }
        string FilterValue { get; }
        string Branch { get; }
        IEnumerable<string> PrioritisedGroupKeys { get; }
        IEnumerable<IAutomationDependencyBuild> SuccessfulBuildDependencies { get; }
        IEnumerable<IAutomationDisplayEvent> EventsToDisplay { get; }
        bool CacheViewData { get; }

        string DashboardUrl { get; }

        string GetDashboardUrl();
    } // IAutomationServiceViewConfig
} // LORVIVIO.Configuration
