using System;
using System.Windows.Forms;
using uiGenericLogger = LORVIVIO.Base.Forms.Logging.uiGenericLogger;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.Forms.Example
{
    /// <summary>
    /// Shows the log viewer control in a window: the control is attached to a log as one of its
    /// targets, and a message of each level is logged. With a number of seconds as argument the
    /// window closes by itself after that time.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            using (Form window = new Form() { Text = "Log viewer", Width = 640, Height = 240 })
            using (uiGenericLogger viewer = new uiGenericLogger() { Dock = DockStyle.Fill, ReadOnly = true })
            {
                window.Controls.Add(viewer);

                Log log = new Log("example");
                log.AttachTarget(viewer);
                window.Shown += (sender, e) =>
                {
                    log.Message("Loaded {0} maps.", 3);
                    log.Warning("Map {0} has no props.", "testbed");
                    log.Error("Texture {0} is missing.", "sky.dds");
                    Console.WriteLine(viewer.Text);
                };

                int seconds;
                if (args.Length > 0 && Int32.TryParse(args[0], out seconds))
                {
                    Timer timer = new Timer() { Interval = seconds * 1000 };
                    timer.Tick += (sender, e) => window.Close();
                    timer.Start();
                }
                Application.Run(window);
            }
        }
    }
}
