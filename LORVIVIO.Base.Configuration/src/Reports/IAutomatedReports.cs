using System;

namespace LORVIVIO.Base.Configuration.Reports
{
    /// <summary>
    /// Locations of the automated reports; every path is absolute.
    /// </summary>
    public interface IAutomatedReports
    {
        /// <summary>
        /// The root directory for all the automated reports.
        /// </summary>
        String BaseDirectory { get; }

        IAutomatedMissionReports MissionReports { get; }

        IAutomatedCutsceneReports CutsceneReports { get; }

        String PerChangelistStatsFile { get; }

        String PerChangelistModificationsFile { get; }

        String PerBuildStatsFile { get; }

        /// <summary>
        /// Environment holding the base directory ("automated_dir") for substitutions.
        /// </summary>
        IEnvironment Environment { get; }
    }

    /// <summary>
    /// Per-mission automated reports.
    /// </summary>
    public interface IAutomatedMissionReports
    {
        IAutomatedReports AutomatedReports { get; }
    }

    /// <summary>
    /// Per-cutscene automated reports.
    /// </summary>
    public interface IAutomatedCutsceneReports
    {
        IAutomatedReports AutomatedReports { get; }
    }

} // LORVIVIO.Base.Configuration.Reports namespace
