using System;
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Base.Forms
{
    /// <summary>
    /// The WinForms universal log control reads a universal log file. The test project has no
    /// WinForms reference, so the control is made and read through reflection.
    /// </summary>
    public class UniversalLogControlTests
    {
        [Fact]
        public void InitReportsTheErrorsAndWarningsOfTheLog()
        {
            string log = Path.Combine(Path.GetTempPath(), "045-unilog-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(log, "<ulog><context name=\"export\">" +
                "<message timestamp=\"10:00\">Started.</message>" +
                "<warning timestamp=\"10:01\">Slow disk.</warning>" +
                "<error timestamp=\"10:02\">Missing a.txt.</error>" +
                "</context></ulog>");
            // Init keeps its path history in the current folder.
            string history = Path.GetFullPath("UniversalLogClient_History.txt");
            bool hadHistory = File.Exists(history);
            IDisposable control = (IDisposable)Activator.CreateInstance(typeof(LORVIVIO.Base.Forms.Controls.UniversalLogControl));
            try
            {
                control.GetType().GetMethod("Init").Invoke(control, new object[] { log });

                Assert.True((bool)control.GetType().GetProperty("HasErrors").GetValue(control));
                Assert.True((bool)control.GetType().GetProperty("HasWarnings").GetValue(control));
            }
            finally
            {
                control.Dispose();
                File.Delete(log);
                if (!hadHistory)
                    File.Delete(history);
            }
        }
    }
}
