using System;

namespace LORVIVIO.Platform.Attributes
{
    /// <summary>
    /// Determines a platform's Visual Studio .sln output platform name.
    /// </summary>
    public class VisualStudioPlatformAttribute : Attribute
    {
        public VisualStudioPlatformAttribute(String setting)
        {
            // Stored as given, with no check.
            VisualStudioPlatform = setting;
        }

        /// <summary>
        /// Visual Studio platform name.
        /// </summary>
        public String VisualStudioPlatform { get; private set; }
    }
}
