using System;
using System.Xml.Linq;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Represents the build forcing flags that are set in a project.
    /// </summary>
    internal class ForceFlags : IForceFlags
    {

        /// <summary>
        /// Every constructor chains here, so AllNewContent starts false unless a later step
        /// overrides it.
        /// </summary>
        public ForceFlags(IProject project)
        {
            AllNewContent = false;
        }


        public ForceFlags(IProject project, bool allNewContent)
            : this(project)
        {
            AllNewContent = allNewContent;
        }

        public ForceFlags(IProject project, XElement xmlElem)
            : this(project)
        {
            XElement chkEl = xmlElem.Element("AllNewContent");
            if (null != chkEl)
            {
                bool val = false;
                // A missing element or a value that does not parse as a boolean leaves the flag
                // false rather than throwing.
                if (Boolean.TryParse(chkEl.Value, out val))
                    AllNewContent = val;
            }
        }

        /// <summary>
        /// Gets and set the value for the force build for all assets flag
        /// </summary>
        public bool AllNewContent { get; private set; }
    }

} // LORVIVIO.Configuration.Implementation namespace
