using System;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Name of the tools sub-folder that belongs to an enum field (an application version).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ToolPathAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="path">Tools sub-folder (e.g. "max2014").</param>
        public ToolPathAttribute(String path)
        {
            this.Path = path;
        }

        /// <summary>
        /// Tools sub-folder, as given to the constructor.
        /// </summary>
        public String Path { get; private set; }
    }

} // LORVIVIO.Base.Attributes namespace
