using LORVIVIO.Configuration;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides access to the tools configuration.
    /// </summary>
    public interface IConfigProvider
    {
        #region Properties

        /// <summary>
        /// Applications listed in the tools configuration; this interface has no setter, so editors
        /// only read it.
        /// </summary>
        IApplicationCollection ApplicationCollection { get; }

        /// <summary>
        /// Current branch of the tools setup.
        /// </summary>
        IBranch Branch { get; }

        IConfig Config { get; }

        ILevelCollection LevelCollection { get; }

        IProject Project { get; }

        #endregion // Properties
    } // IConfigProvider
} // LORVIVIO.Editor
