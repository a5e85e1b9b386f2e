/*
 * Drives FileBackupManager with in-memory documents whose paths lie in a unique temp folder.
 * Registered documents are checked on a 100 ms interval, and each modified one gets a "~Backup."
 * copy in the backup folder that holds the text its Save writes. Raising Saved or unregistering
 * removes that copy. Backups appear some time after registration, so the tests poll the file
 * system with WaitFor instead of asserting at once. Dispose deletes the whole temp folder,
 * including any backups left behind.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using LORVIVIO.Editor;
using Xunit;

namespace LORVIVIO.Tests.EditorCore
{
    public class FileBackupManagerTests : IDisposable
    {
        private readonly string _dir;

        public FileBackupManagerTests()
        {
            // A new GUID per test instance keeps runs from sharing backup files. The folder is not
            // created here, which is why Dispose checks that it exists before deleting it.
            _dir = Path.Combine(Path.GetTempPath(), "editorbackup" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        /// <summary>
        /// Save writes Text as UTF-8 to the given stream and reports success. RaiseSaved lets a
        /// test fire the Saved event by hand, the way a real save would.
        /// </summary>
        private class Document : ISaveableDocument
        {
            public event EventHandler Saved;

            public string FullPath { get; set; }

            public bool IsModified { get; set; }

            public string Text { get; set; }

            public bool Save(Stream stream)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(this.Text);
                stream.Write(bytes, 0, bytes.Length);
                return true;
            }

            public void RaiseSaved()
            {
                this.Saved?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Evaluates the condition up to 300 times, 100 ms apart, for at most about 30 seconds. It
        /// then returns one last evaluation, which is false if time ran out.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            return condition();
        }

        [Fact]
        public void ModifiedDocumentsAreBackedUpAndTheBackupGoesWhenSaved()
        {
            string backupDir = Path.Combine(_dir, "backups");
            Document modified = new Document { FullPath = Path.Combine(_dir, "level.xml"), IsModified = true, Text = "<level/>" };
            Document unchanged = new Document { FullPath = Path.Combine(_dir, "other.xml"), IsModified = false, Text = "<other/>" };
            // The backup name is the file name with a "~Backup." prefix, inside the backup folder,
            // so level.xml maps to ~Backup.level.xml.
            string backup = Path.Combine(backupDir, "~Backup.level.xml");
            using (FileBackupManager manager = new FileBackupManager(TimeSpan.FromMilliseconds(100), backupDir))
            {
                manager.RegisterFile(modified);
                manager.RegisterFile(unchanged);

                Assert.True(WaitFor(() => File.Exists(backup)));
                // The file can exist before its content is fully written, so the test also waits
                // for the content to equal the document's text.
                Assert.True(WaitFor(() => File.ReadAllText(backup) == "<level/>"));
                // other.xml was never modified, so no backup for it may exist once level.xml's
                // backup is complete.
                Assert.False(File.Exists(Path.Combine(backupDir, "~Backup.other.xml")));

                // Once unmodified the document is skipped; a pass already writing it is let finish.
                modified.IsModified = false;
                Thread.Sleep(300);
                // The backup is deleted while the Saved event is handled. The assertion runs right
                // after the event, with no wait.
                modified.RaiseSaved();
                Assert.False(File.Exists(backup));

                // Changing the backup folder on a live manager is refused with
                // NotSupportedException.
                Assert.Throws<NotSupportedException>(() => manager.BackupDirectory = _dir);
                manager.UnregisterAll();
            }
        }

        [Fact]
        public void UnregisteringRemovesTheBackupAndTheEmptyFolder()
        {
            string backupDir = Path.Combine(_dir, "backups");
            Document doc = new Document { FullPath = Path.Combine(_dir, "map.xml"), IsModified = true, Text = "<map/>" };
            using (FileBackupManager manager = new FileBackupManager(TimeSpan.FromMilliseconds(100), backupDir))
            {
                manager.RegisterFile(doc);
                Assert.True(WaitFor(() => File.Exists(Path.Combine(backupDir, "~Backup.map.xml"))));

                doc.IsModified = false;
                // The wait lets any pass still writing the backup finish. After that,
                // unregistering can remove both the backup and the backup folder it leaves empty.
                Thread.Sleep(1000);
                manager.UnregisterFile(doc);
                // Removing the only backup leaves the folder empty, and unregistering deletes the
                // folder as well.
                Assert.False(Directory.Exists(backupDir));
            }
        }
    }
}
