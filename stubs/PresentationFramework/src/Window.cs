// Stands in for WPF's System.Windows.Window (PresentationFramework): the window's settings are kept,
// nothing is drawn (WPF does not run under Mono).
using System;

namespace System.Windows
{
    /// <summary>
    /// Where a window first appears.
    /// </summary>
    public enum WindowStartupLocation
    {
        Manual,
        CenterScreen,
        CenterOwner
    }

    /// <summary>
    /// A top-level window: keeps its title, size, start-up location and content.
    /// </summary>
    public class Window
    {
        public String Title { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; }
        public object Content { get; set; }

        /// <summary>
        /// True once Close has been called.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Closes the window.
        /// </summary>
        public void Close()
        {
            this.IsClosed = true;
        }
    }
}
