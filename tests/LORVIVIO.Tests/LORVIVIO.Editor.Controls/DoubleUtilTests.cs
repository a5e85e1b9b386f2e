/*
 * Checks DoubleUtil's tolerant comparisons: rounding error counts as equal or zero, while gaps of
 * 0.1 or 0.001 count as real differences.
 */
using LORVIVIO.Editor.UI;
using Xunit;

namespace LORVIVIO.Tests.EditorControls
{
    /// <summary>
    /// Comparisons of computed doubles, as layout code uses them.
    /// </summary>
    public class DoubleUtilTests
    {
        [Fact]
        public void ValuesThatDifferOnlyByRoundingAreClose()
        {
            double edge = 100.1 * 3;

            // Confirms the product carries rounding error, so the asserts that follow test the
            // tolerance.
            Assert.NotEqual(300.3, edge);
            Assert.True(DoubleUtil.IsCloseTo(edge, 300.3));
            Assert.False(DoubleUtil.IsSignificantlyGreater(300.3, edge));
            // As doubles, 0.1 + 0.2 is 0.30000000000000004, so this difference is tiny but not
            // zero.
            Assert.True(DoubleUtil.IsZero(0.1 + 0.2 - 0.3));
        }

        [Fact]
        public void ValuesThatReallyDifferAreNotClose()
        {
            Assert.False(DoubleUtil.IsCloseTo(300.3, 300.4));
            Assert.True(DoubleUtil.IsSignificantlyGreater(300.4, 300.3));
            Assert.True(DoubleUtil.IsNotZero(0.001));
        }
    }
}
