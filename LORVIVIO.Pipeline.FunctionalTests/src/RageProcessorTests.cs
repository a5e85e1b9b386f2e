/*
 * Holds an NUnit fixture of two parameterless test cases, each made of a single assertion call,
 * with no setup, shared state or required order between them.
 */
using NUnit;
using NUnit.Framework;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.FunctionalTests
{
    using LORVIVIO.Configuration;

    [TestFixture]
    public class RageProcessorTests
    {
        #region Test Functions
        [Test]
        public void TestCase1()
        {
            // Passes without checking anything.
            Assert.Pass();
        }

        [Test]
        public void TestCase2()
        {
            Assert.Fail();
        }
        #endregion // Test Functions
    }
}
