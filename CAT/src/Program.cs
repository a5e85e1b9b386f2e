using System;
using System.Windows;

namespace CAT
{
    /// <summary>
    /// Starts the tool: an application running the main window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            Application app = new Application();
            return app.Run(new MainWindow());
        }
    }
}
