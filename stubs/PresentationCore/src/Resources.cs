// Stand-in for WPF's System.Windows.Resources.AssemblyAssociatedContentFileAttribute (PresentationCore): the
// attribute that the WPF build puts on an assembly for each content file it names (a page compiled under a linked
// name, as the tools service's taskbar icon dictionary), so that the attributes of such an assembly load here.
using System;

namespace System.Windows.Resources
{
    /// <summary>
    /// Names a content file that belongs to the assembly, relative to it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AssemblyAssociatedContentFileAttribute : Attribute
    {
        public AssemblyAssociatedContentFileAttribute(string relativeContentFilePath)
        {
            RelativeContentFilePath = relativeContentFilePath;
        }

        public string RelativeContentFilePath { get; private set; }
    }
}
