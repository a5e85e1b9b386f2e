/*
 * Checks range interpolation in TAMath.Utility and the distance between TAMath.Vector3 values
 * built from Vector3Tunable positions.
 */
using LORVIVIO.TechArt.Metadata.Objects;
using Xunit;
using TAMath = LORVIVIO.TechArt.Math;

namespace LORVIVIO.Tests.TechArtMath
{
    /// <summary>
    /// Range interpolation and the distance between tunable positions.
    /// </summary>
    public class MathTests
    {
        [Fact]
        public void ValueFromReversedRangeStillStartsAtTheFirstLimit()
        {
            // The fraction is measured from the first limit, for example 10 + (0 - 10) * 0.25 =
            // 7.5 and 0 + (10 - 0) * 0.25 = 2.5.
            Assert.Equal(7.5f, TAMath.Utility.GetValueFromRange(10f, 0f, 0.25f));
            Assert.Equal(2.5f, TAMath.Utility.GetValueFromRange(0f, 10f, 0.25f));
        }

        [Fact]
        public void DistanceBetweenTunablePositions()
        {
            TAMath.Vector3 a = new TAMath.Vector3(new Vector3Tunable { X = 1, Y = 1, Z = 1 });
            TAMath.Vector3 b = new TAMath.Vector3(new Vector3Tunable { X = 4, Y = 5, Z = 1 });

            // The differences are 3, 4 and 0, so the distance is the square root of 9 + 16, which
            // is 5.
            Assert.Equal(5f, TAMath.Vector3.Distance(a, b));
        }
    }
}
