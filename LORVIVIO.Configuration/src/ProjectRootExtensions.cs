namespace LORVIVIO.Configuration
{
    using System;

    /// <summary>
    /// Short name of the project's root directory.
    /// </summary>
    public static class ProjectRootExtensions
    {
        extension(IProject project)
        {
            /// <summary>
            /// Project root directory.
            /// </summary>
            public String Root
            {
                get { return (project.RootDirectory); }
            }
        }
    }
}
