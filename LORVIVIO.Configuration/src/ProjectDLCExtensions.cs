namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Content-pack (DLC) shortcuts on projects and configuration.
    /// </summary>
    public static class ProjectDLCExtensions
    {
        extension(IProject project)
        {
            /// <summary>
            /// Whether the project is a content pack (DLC) project rather than a core project.
            /// </summary>
            public bool IsDLC
            {
                get { return (project is IProjectDLC); }
            }
        }

        extension(IConfig config)
        {
            /// <summary>
            /// The core project of the configuration.
            /// </summary>
            public IProjectCore CoreProject
            {
                get { return (config.Project); }
            }
        }
    }
}
