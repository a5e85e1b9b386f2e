/*
 * Checks the math library against values that can be worked out by hand. It covers the normal
 * distribution's density, CDF and inverse CDF, and Euler angles round-tripping through Matrix34.
 * It also covers the row-vector order in which Matrix34 turns points and composes products, and
 * how OrientedBoundingBox2 places, bounds and intersects a turned box. The expected numbers come
 * from quarter and eighth turns, so each can be checked on paper.
 */
using LORVIVIO.Math;
using Xunit;

namespace LORVIVIO.Tests.MathLibrary
{
    /// <summary>
    /// The normal distribution, the row-vector 3x4 transform and the oriented 2D box.
    /// </summary>
    public class MathTests
    {
        /// <summary>
        /// Used both as the Z Euler angle fed to FromEulersXYZ and as the box rotation expected
        /// back.
        /// </summary>
        private const float HalfPi = (float)(System.Math.PI / 2.0);

        [Fact]
        public void NormalDistributionGivesDensityCdfAndItsInverse()
        {
            NormalDistribution standard = new NormalDistribution();
            // The standard density at the mean is 1/sqrt(2π) ≈ 0.398942.
            Assert.Equal(0.398942, standard.Probability(0.0), 5);
            Assert.Equal(0.5, standard.CDF(0.0), 6);
            // Both sides of the mean, so erfc is used for negative and positive arguments.
            Assert.Equal(0.841345, standard.CDF(1.0), 6);
            // By symmetry, CDF(-1) = 1 - CDF(1) = 1 - 0.841345.
            Assert.Equal(0.158655, standard.CDF(-1.0), 6);

            NormalDistribution shifted = new NormalDistribution(10.0, 2.0);
            // 1.959964 is the standard normal's 0.975 quantile, so with mean 10 and deviation 2
            // the answer is 10 + 3.919928 = 13.919928.
            Assert.Equal(10.0 + 2.0 * 1.959964, shifted.InverseCDF(0.975), 4);
            Assert.Equal(10.0 - 2.0 * 1.959964, shifted.InverseCDF(0.025), 4);
            Assert.Equal(7.0, shifted.InverseCDF(shifted.CDF(7.0)), 5);
        }

        [Fact]
        public void EulersReadBackThroughTheTranspose()
        {
            Vector3 angles = new Vector3(0.3f, -0.4f, 1.2f);
            // The angles come back only after Transpose, so ToEulers reads the layout transposed
            // from the one FromEulersXYZ builds.
            Vector3 back = Matrix34.FromEulersXYZ(angles).Transpose().ToEulers();

            Assert.Equal(0.3, (double)back.X, 4);
            Assert.Equal(-0.4, (double)back.Y, 4);
            Assert.Equal(1.2, (double)back.Z, 4);
        }

        [Fact]
        public void RotationsTurnRowVectorsAndProductsApplyTheLeftMatrixFirst()
        {
            float h = (float)System.Math.Sqrt(0.5);
            // X and Y stay 0, so this is a turn of 2·asin(h) = 90 degrees about Z.
            Quaternion quarterTurnZ = new Quaternion { Z = h, W = h };
            Matrix34 rotation;
            Matrix34.RotationQuaternion(ref quarterTurnZ, out rotation);
            // (1,0,0) turns to (0,1,0), an anticlockwise quarter turn seen from +Z.
            Vector3 turned = rotation * new Vector3(1, 0, 0);
            Assert.Equal(0.0, (double)turned.X, 5);
            Assert.Equal(1.0, (double)turned.Y, 5);

            // The matrix turns the first vector onto the second, here X onto Z.
            Matrix34 fromTo = Matrix34.MakeRotationMatrix(new Vector3(1, 0, 0), new Vector3(0, 0, 1));
            Vector3 mapped = fromTo * new Vector3(1, 0, 0);
            Assert.Equal(1.0, (double)mapped.Z, 5);

            Matrix34 move = Matrix34.Identity;
            move.Translation = new Vector3(1, 0, 0);
            // The left matrix applies first: moving to (1,0,0) and then turning a quarter gives a
            // translation of (0,1,0).
            Matrix34 moveThenTurn = move * rotation;
            Assert.Equal(0.0, (double)moveThenTurn.Translation.X, 5);
            Assert.Equal(1.0, (double)moveThenTurn.Translation.Y, 5);
        }

        [Fact]
        public void OrientedBoxFollowsItsTransformAndBoundsItsTurnedCorners()
        {
            // A 4 x 2 x 1 box whose centre is (2,1,0.5).
            BoundingBox3 local = new BoundingBox3 { Minimum = new Vector3(0, 0, 0), Maximum = new Vector3(4, 2, 1) };
            Matrix34 transform = Matrix34.FromEulersXYZ(0, 0, HalfPi);
            transform.Translation = new Vector3(10, 0, 0);

            OrientedBoundingBox2 box = new OrientedBoundingBox2(local, transform);
            // The centre (2,1) turned a quarter anticlockwise is (-1,2), then moved by (10,0).
            Assert.Equal(9.0, (double)box.Center.X, 4);
            Assert.Equal(2.0, (double)box.Center.Y, 4);
            Assert.Equal(HalfPi, box.Rotation, 4);

            // Corners turn the same way as the centre: (+2,+1) from the centre goes to (-1,+2).
            Vector2 firstCorner = box.GetOrientedPoints()[0];
            // (9,2) plus (-1,2) gives (8,4).
            Assert.Equal(8.0, (double)firstCorner.X, 4);
            Assert.Equal(4.0, (double)firstCorner.Y, 4);

            // The 4 x 2 footprint stands 2 wide and 4 high once turned.
            Assert.Equal(8.0, (double)box.GetMin().X, 4);
            Assert.Equal(0.0, (double)box.GetMin().Y, 4);
            Assert.Equal(10.0, (double)box.GetMax().X, 4);
            Assert.Equal(4.0, (double)box.GetMax().Y, 4);
        }

        [Fact]
        public void ContainsSeparatesOnTheTurnedEdgesNotTheAxisAlignedBounds()
        {
            // A unit square turned an eighth: a diamond reaching sqrt(2) along the axes.
            OrientedBoundingBox2 diamond = new OrientedBoundingBox2(new Vector2(0, 0), new Vector2(1, 1), (float)(System.Math.PI / 4.0));

            // Inside the diamond's axis-aligned bounds but beyond its edge.
            Assert.Equal(ContainmentType.Disjoint, diamond.Contains(new BoundingBox2(1.2f, 1.2f, 2f, 2f)));
            // This strip runs from x 1 to 2 across y = 0 and crosses the diamond's tip at x ≈
            // 1.414, so it overlaps the diamond without lying inside it.
            Assert.Equal(ContainmentType.Intersects, diamond.Contains(new BoundingBox2(1.0f, -0.1f, 2f, 0.1f)));

            BoundingBox3 far = new BoundingBox3 { Minimum = new Vector3(3, 3, -5), Maximum = new Vector3(4, 4, 5) };
            // Only X and Y are compared. The box at 3 to 4 on both lies past the diamond, and its
            // Z span of -5 to 5 plays no part.
            Assert.Equal(ContainmentType.Disjoint, diamond.ContainsIgnoreZ(far));
        }
    }
}
