/*
 * Checks that the double and float formatting helpers use the German culture's comma exactly once.
 * They must pad the fraction to six digits in the double calls with false, and to nine digits in
 * the float call with true.
 */
using System.Globalization;
using System.Threading;
using LORVIVIO.Editor;
using Xunit;

namespace LORVIVIO.Tests.EditorCore
{
    public class ConverterHelperTests
    {
        [Fact]
        public void FractionsUseTheCultureSeparatorOnce()
        {
            // The culture belongs to the thread and later tests on that thread inherit it. The old
            // culture is kept here and put back in finally, even when an assertion throws.
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1,500000", ConverterHelper.DoubleToStringHelper(1.5, false));
                Assert.Equal("0,250000000", ConverterHelper.FloatToStringHelper(0.25f, true));
                // A whole number still gets a separator and six zeros, so 2 becomes "2,000000".
                Assert.Equal("2,000000", ConverterHelper.DoubleToStringHelper(2, false));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }
    }
}
