/*
 * Builds a Changelist for a fixed number and checks that its Number property reports that same
 * value as an unsigned integer. A P4 instance is set up from the RS_TOOLSROOT directory first.
 */
using System;
using System.IO;
using System.Net.Sockets;
using NUnit.Framework;

namespace LORVIVIO.SourceControl.Perforce.Test
{
    [TestFixture]
    public class TestChangelist
    {
        #region Properties
        private P4 P4 { get; set; }
        #endregion // Properties

        #region NUnit Methods
        [SetUp]
        public void Setup()
        {
            // Setup stops here if RS_TOOLSROOT is unset or names a missing directory, because
            // Directory.Exists returns false for null.
            String localDirectory = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Assert.That(Directory.Exists(localDirectory));

            String cwd = Directory.GetCurrentDirectory();
            // The working directory is process-wide, so it is restored right after Connect and
            // does not leak into other tests.
            Directory.SetCurrentDirectory(localDirectory);
            this.P4 = new P4();
            this.P4.Connect();
            Directory.SetCurrentDirectory(cwd);
            Assert.That(this.P4.IsValidConnection(true, true));
        }

        [TearDown]
        public void Teardown()
        {
            // NUnit runs SetUp and TearDown around each test, so every test gets a fresh P4 and
            // Disconnect is called once for it.
            this.P4.Disconnect();
        }
        #endregion // NUnit Methods

        #region Test Methods
        [Test]
        public void TestChangelist1()
        {
            Changelist changelist = new Changelist(this.P4, 2629184);
            Assert.AreEqual(2629184u, changelist.Number);
        }
        #endregion // Test Methods
    }
} // LORVIVIO.SourceControl.Perforce.Test namespace
