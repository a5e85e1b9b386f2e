/*
 * NUnit tests checking that LogFactory returns a non-null universal log carrying the requested
 * name, and that such a log accepts a message once a console log target exists.
 */
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using NUnit.Framework;

namespace LORVIVIO.Base.Test
{
    [TestFixture]
    public class LoggingTest
    {
        [Test]
        public void TestLogFactory()
        {
            IUniversalLog log1 = LogFactory.CreateUniversalLog("test1");
            Assert.AreNotEqual(null, log1);
            Assert.AreEqual("test1", log1.Name);
        }

        [Test]
        public void TestConsoleLog()
        {
            IUniversalLog log2 = LogFactory.CreateUniversalLog("test2");
            Assert.AreNotEqual(null, log2);
            Assert.AreEqual("test2", log2.Name);

            LogFactory.CreateApplicationConsoleLogTarget();
            // No assertion follows, so this part passes unless writing the message throws.
            log2.Message("Testing...");
        }
    }
}
