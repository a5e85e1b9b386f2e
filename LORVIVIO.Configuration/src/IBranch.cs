namespace LORVIVIO.Configuration
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Platform;

    /// <summary>
    /// A project branch: its directories (expanded through the branch environment) and its
    /// platform targets.
    /// </summary>
    public interface IBranch : ICanImportEnvironment, IHasEnvironment
    {
        #region Properties
        /// <summary>
        /// Project this branch belongs to.
        /// </summary>
        IProject Project { get; }

        /// <summary>
        /// Name of this branch.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Whether the contents of the branch are locked and shouldn't be edited.
        /// </summary>
        bool Locked { get; }

        /// <summary>
        /// Art directory.
        /// </summary>
        string Art { get; }

        /// <summary>
        /// Assets directory.
        /// </summary>
        string Assets { get; }

        /// <summary>
        /// Content-tree filename.
        /// </summary>
        string Content { get; }

        /// <summary>
        /// Export directory.
        /// </summary>
        string Export { get; }

        /// <summary>
        /// Processed directory.
        /// </summary>
        string Processed { get; }

        /// <summary>
        /// Metadata directory.
        /// </summary>
        string Metadata { get; }

        /// <summary>
        /// Metadata definitions directory.
        /// </summary>
        string Definitions { get; }

        /// <summary>
        /// Build directory.
        /// </summary>
        string Build { get; }

        /// <summary>
        /// Common directory.
        /// </summary>
        string Common { get; }

        /// <summary>
        /// Code directory.
        /// </summary>
        string Code { get; }

        /// <summary>
        /// Rage-code directory.
        /// </summary>
        string RageCode { get; }

        /// <summary>
        /// Preview directory.
        /// </summary>
        string Preview { get; }

        /// <summary>
        /// Script directory.
        /// </summary>
        string Script { get; }

        /// <summary>
        /// Text directory.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Platform targets of this branch.
        /// </summary>
        IDictionary<Platform, ITarget> Targets { get; }

        /// <summary>
        /// Platform conversion tools of this branch.
        /// </summary>
        IDictionary<Platform, IPlatformConversionTool> PlatformConversionTools { get; }

        /// <summary>
        /// Common arguments to Ragebuilder instances.
        /// </summary>
        string RageBuilderCommonArgs { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Whether the path lies in one of this branch's directories; the matched directory is
        /// returned through prefix.
        /// </summary>
        bool IsRootedPath(string path, out string prefix);

        /// <summary>
        /// Whether filename lies at or under prefix.
        /// </summary>
        bool IsRootedPath(string prefix, string filename);

        /// <summary>
        /// Parse local (per-user) branch settings.
        /// </summary>
        void ParseLocal(ILog log, XElement xmlElem);
        #endregion // Methods
    } // IBranch
} // LORVIVIO.Configuration
