/*
 * Stand-alone entry point that fills the comparator with three sample rows and runs it in its own
 * window.
 */
using System;
using System.Windows;

namespace LORVIVIO.MaxUtils
{
    class Program
    {
        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            MaterialComparatorView view = new MaterialComparatorView();
            MaterialComparatorModel model = view.Model;
            MaxDictionary cols1 = new MaxDictionary();
            cols1["diffuse"] = "a texture";
            cols1["fresnel"] = 5;

            MaxDictionary cols2 = new MaxDictionary();
            cols2["fresnel"] = 5;
            cols2["spec map"] = "another texture";

            MaxDictionary cols3 = new MaxDictionary();
            cols3["diffuse"] = "a texture";
            cols3["normal map"] = "a third texture";

            // Across the three rows there are four distinct keys, so AddRow adds four columns
            // after "Analogies".
            model.AddRow("one", cols1);
            model.AddRow("two", cols2);
            model.AddRow("three", cols3);

            Window win = view.CreateWindow();
            // Run blocks until this window closes.
            app.Run(win);
        }
    }
}
