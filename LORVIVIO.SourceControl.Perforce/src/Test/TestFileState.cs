/*
 * Checks that a FileState built for config.xml in the RS_TOOLSROOT directory reports the file as
 * mapped, with a ClientFilename that exists on disk. The setup and teardown match the other
 * fixtures: a new P4 and a Connect call per test, with RS_TOOLSROOT as the current directory
 * during Connect, and Disconnect afterwards.
 */
using System;
using System.IO;
using System.Net.Sockets;
using NUnit.Framework;

namespace LORVIVIO.SourceControl.Perforce.Test
{
    [TestFixture]
    public class TestFileState
    {
        #region Properties
        private P4 P4 { get; set; }
        #endregion // Properties

        #region NUnit Methods
        [SetUp]
        public void Setup()
        {
            String localDirectory = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Assert.That(Directory.Exists(localDirectory));

            String cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(localDirectory);
            this.P4 = new P4();
            this.P4.Connect();
            Directory.SetCurrentDirectory(cwd);
            // Both arguments are passed as true, and the fixture aborts unless the check succeeds.
            Assert.That(this.P4.IsValidConnection(true, true));
        }

        [TearDown]
        public void Teardown()
        {
            this.P4.Disconnect();
        }
        #endregion // NUnit Methods

        #region Test Methods
        [Test]
        public void TestFileState1()
        {
            String localDirectory = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            String toolsConfigFilepath = Path.Combine(localDirectory, "config.xml");
            FileState fs = new FileState(this.P4, toolsConfigFilepath);
            // IsMapped is asserted before ClientFilename is used, so a failure points first at the
            // mapping and only then at the file's presence.
            Assert.That(fs.IsMapped);
            Assert.That(File.Exists(fs.ClientFilename));
        }
        #endregion // Test Methods
    }
} // LORVIVIO.SourceControl.Perforce.Test namespace
