namespace LORVIVIO.Configuration.Installer
{
    /// <summary>
    /// A writable project, used primarily by the installer for setting the default branch to use
    /// for the local machine.
    /// </summary>
    public interface IWritableProject : IProject, ICanImportEnvironment, IHasEnvironment
    {
        /// <summary>
        /// Set by the installer to choose the default branch for this machine. The change is stored
        /// only when SaveLocal returns true.
        /// </summary>
        string DefaultBranchName { get; set; }
        bool SaveLocal();
    } // IWritableProject
} // LORVIVIO.Configuration
