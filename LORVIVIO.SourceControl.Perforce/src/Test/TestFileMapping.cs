/*
 * Checks that a FileMapping built for config.xml in the RS_TOOLSROOT directory yields a
 * LocalFilename that exists on disk. SetUp creates a P4 for each test and calls Connect with
 * RS_TOOLSROOT as the current directory, then restores the directory. Disconnect is called after
 * each test.
 */
using System;
using System.IO;
using System.Net.Sockets;
using NUnit.Framework;

namespace LORVIVIO.SourceControl.Perforce.Test
{
    [TestFixture]
    public class TestFileMapping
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
            // Connect runs while RS_TOOLSROOT is current; the previous directory is put back
            // afterwards, before the connection is checked.
            Directory.SetCurrentDirectory(localDirectory);
            this.P4 = new P4();
            this.P4.Connect();
            Directory.SetCurrentDirectory(cwd);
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
        public void TestFileMapping1()
        {
            String localDirectory = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            String toolsConfigFilepath = Path.Combine(localDirectory, "config.xml");
            // The mapped file is the tools config itself, so the test passes only if it is present
            // under RS_TOOLSROOT.
            FileMapping fm = new FileMapping(this.P4, toolsConfigFilepath);
            Assert.That(File.Exists(fm.LocalFilename));
        }
        #endregion // Test Methods
    }
} // LORVIVIO.SourceControl.Perforce.Test namespace
