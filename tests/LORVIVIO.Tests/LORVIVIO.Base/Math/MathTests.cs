/*
 * Exercises the value types the bounds and map code build on, with small cases whose results can
 * be worked by hand. Matrix34f holds three axes A, B and C plus a translation D, and a product
 * applies its right-hand matrix first. Quaternions, Euler angles and matrices must agree when
 * converted between each other. Boxes start empty and grow through Expand, and they are moved by
 * transforming their corners. Float results are compared to four decimal places.
 */
using System.Collections.Generic;
using LORVIVIO.Base.Math;
using Xunit;

namespace LORVIVIO.Tests.Base.Math
{
    /// <summary>
    /// The vector, matrix, quaternion and box maths that the bounds and map export pipelines use.
    /// </summary>
    public class MathTests
    {
        /// <summary>
        /// A quarter turn in radians, in the float type that RotateUnitAxis takes.
        /// </summary>
        private const float HalfPi = (float)(System.Math.PI / 2.0);

        /// <summary>
        /// Four decimal places absorb float rounding from the trigonometric and square root steps.
        /// </summary>
        private static void AssertVector(float x, float y, float z, Vector3f v)
        {
            Assert.Equal(x, (double)v.X, 4);
            Assert.Equal(y, (double)v.Y, 4);
            Assert.Equal(z, (double)v.Z, 4);
        }

        /// <summary>
        /// 90 degrees about Z: (sin 45, cos 45) in Z and W.
        /// </summary>
        private static Quaternionf QuarterTurnZ()
        {
            float h = (float)System.Math.Sqrt(0.5);
            return new Quaternionf(0f, 0f, h, h);
        }

        [Fact]
        public void PlaneThroughThreePointsGivesTheHeightAtAnyXY()
        {
            // The plane z = 1 + x + 2y.
            Plane plane = new Plane(new Vector3f(0, 0, 1), new Vector3f(1, 0, 2), new Vector3f(0, 1, 3));

            // At x = 2 and y = 1 the plane gives z = 1 + 2 + 2 × 1 = 5.
            Assert.Equal(5.0, (double)plane.GetZCoordinate(2, 1), 4);
            // The normal comes back with unit length.
            Assert.Equal(1.0, (double)plane.GetNormal().Magnitude(), 4);
        }

        [Fact]
        public void ProjectedAxisValuesUseTheDotProduct()
        {
            List<Vector2f> points = new List<Vector2f> { new Vector2f(1, 2), new Vector2f(-3, 1), new Vector2f(2, -1) };
            Vector2f axis = new Vector2f(0, 1);

            // Projected onto (0, 1), the points give their Y values 2, 1 and −1, so the minimum is
            // −1 and the maximum 2.
            Assert.Equal(-1f, Utils.MinProjectedAxisValue(points, axis));
            Assert.Equal(2f, Utils.MaxProjectedAxisValue(points, axis));
        }

        [Fact]
        public void ProductsApplyTheRightHandMatrixFirst()
        {
            Matrix34f parent = new Matrix34f(QuarterTurnZ());
            parent.Translation = new Vector3f(10, 0, 0);
            Matrix34f local = new Matrix34f();
            local.Translation = new Vector3f(1, 2, 3);

            Matrix34f world = parent * local;
            // (1,2,3) turned a quarter about Z is (-2,1,3), then moved by (10,0,0).
            AssertVector(8, 1, 3, world.Translation);

            // The inverse of parent cancels parent in the product, leaving local: its translation,
            // and axes with no rotation.
            Matrix34f relative = parent.Inverse() * world;
            AssertVector(1, 2, 3, relative.Translation);
            AssertVector(1, 0, 0, relative.A);

            Vector3f point = new Vector3f(1, 0, 0);
            // Transform updates the vector in place. (1, 0, 0) turns to (0, 1, 0) and then moves
            // by (8, 1, 3), giving (8, 2, 3).
            world.Transform(point);
            AssertVector(8, 2, 3, point);
        }

        [Fact]
        public void QuaternionSurvivesTheRoundTripThroughAMatrix()
        {
            // A small turn (positive trace) and large turns about axes near X, Y and Z (the other
            // three branches, where the trace is negative).
            Quaternionf[] rotations =
            {
                new Quaternionf(0.5f, 0.5f, 0.5f, 0.5f),
                new Quaternionf(0.8f, 0.4f, 0.3f, 0.1f),
                new Quaternionf(0.3f, 0.8f, 0.4f, 0.1f),
                new Quaternionf(0.4f, 0.3f, 0.8f, 0.1f),
            };
            foreach (Quaternionf q in rotations)
            {
                // The inputs are not all unit length (0.8, 0.4, 0.3, 0.1 has squared length 0.9),
                // so each one is normalised before the round trip.
                q.Normalise();
                Quaternionf back = new Quaternionf(new Matrix34f(q));
                float dot = Quaternionf.Dot(q, back);
                // q and −q are the same rotation, so a dot product of +1 or −1 both count as a
                // match.
                Assert.Equal(1.0, (double)System.Math.Abs(dot), 4);
            }

            // Scale in the matrix does not change the rotation.
            Matrix34f scaled = new Matrix34f(QuarterTurnZ());
            // Scaling stretches the axes to lengths 2, 3 and 4. FromMatrix34 must still recover
            // the unscaled quarter turn.
            scaled.Scale(2, 3, 4);
            Assert.Equal(1.0, (double)Quaternionf.Dot(QuarterTurnZ(), Quaternionf.FromMatrix34(scaled)), 4);
        }

        [Fact]
        public void RotateUnitAxisTurnsAfterTheExistingRotation()
        {
            Matrix34f m = new Matrix34f();
            m.RotateUnitAxis(new Vector3f(0, 0, 1), 0.5f);
            // Starting from the identity, a 0.5 radian turn about Z reads back as a Z Euler angle
            // of 0.5.
            Assert.Equal(0.5, (double)m.ToEulers().Z, 4);

            // A quarter turn about X maps Y to Z; the later turn about Z then maps X to Y and
            // leaves Z alone.
            float h = (float)System.Math.Sqrt(0.5);
            Matrix34f n = new Matrix34f(new Quaternionf(h, 0, 0, h));
            n.Translation = new Vector3f(5, 6, 7);
            n.RotateUnitAxis(new Vector3f(0, 0, 1), HalfPi);
            AssertVector(0, 1, 0, n.A);
            AssertVector(0, 0, 1, n.B);
            // The rotation leaves the translation in D unchanged.
            AssertVector(5, 6, 7, n.D);
        }

        [Fact]
        public void SlerpTakesTheShorterWayAndInvertUndoesARotation()
        {
            Quaternionf start = new Quaternionf();
            Quaternionf end = QuarterTurnZ();
            // -end is the same rotation; PrepareSlerp on the start flips it to face -end.
            Quaternionf negatedEnd = new Quaternionf(-end.X, -end.Y, -end.Z, -end.W);
            start.PrepareSlerp(negatedEnd);
            // The result is written into start. Halfway from the identity to a quarter turn is an
            // eighth turn, which reads back as a Z angle of π/4.
            start.Slerp(0.5f, start, negatedEnd);
            Assert.Equal(System.Math.PI / 4.0, (double)new Matrix34f(start).ToEulers().Z, 4);

            Quaternionf inverse = QuarterTurnZ();
            inverse.Invert();
            // A turn multiplied by its inverse gives a matrix that converts back to the identity
            // quaternion.
            Matrix34f none = new Matrix34f(QuarterTurnZ()) * new Matrix34f(inverse);
            Assert.True(new Quaternionf(none).IsIdentity());
            Assert.False(QuarterTurnZ().IsIdentity());
        }

        [Fact]
        public void BoxStartsEmptyAndTransformsToTheBoxAroundItsCorners()
        {
            BoundingBox3f box = new BoundingBox3f();
            Assert.True(box.IsEmpty);
            // A new box is empty and has zero volume rather than a negative one.
            Assert.Equal(0f, box.Volume());

            // Expanding an empty box by a point makes it that single point.
            box.Expand(new Vector3f(-1, -1, -1));
            box.Expand(new BoundingBox3f(new Vector3f(0, 0, 0), new Vector3f(1, 1, 1)));
            // After the unit box, the box spans −1 to 1 on each axis, so its volume is 8. Adding
            // an empty box changes nothing.
            box.Expand(new BoundingBox3f());
            Assert.False(box.IsEmpty);
            Assert.Equal(8f, box.Volume());
            AssertVector(0, 0, 0, box.Centre());

            // An eighth turn about X widens Y and Z to sqrt(2); X is unchanged; the move follows.
            float s = (float)System.Math.Sin(System.Math.PI / 8.0);
            float c = (float)System.Math.Cos(System.Math.PI / 8.0);
            Matrix34f m = new Matrix34f(new Quaternionf(s, 0, 0, c));
            m.Translation = new Vector3f(10, 0, 0);
            // The box around the moved corners is rebuilt. For y and z in ±1, an eighth turn gives
            // y′ = (y − z)/√2 and z′ = (y + z)/√2, which reach ±√2. Each x of ±1 plus 10 gives 9
            // and 11.
            box.Transform(m);
            float r = (float)System.Math.Sqrt(2.0);
            AssertVector(9, -r, -r, box.Min);
            AssertVector(11, r, r, box.Max);

            BoundingBox3f empty = new BoundingBox3f();
            // An empty box stays empty when transformed, rather than becoming a point at the
            // translation.
            empty.Transform(m);
            Assert.True(empty.IsEmpty);
        }

        [Fact]
        public void TouchingBoxesIntersectAndContainsHonoursInclusive()
        {
            BoundingBox3f cell = new BoundingBox3f(new Vector3f(0, 0, 0), new Vector3f(1, 1, 1));
            BoundingBox3f touching = new BoundingBox3f(new Vector3f(1, 0, 0), new Vector3f(2, 1, 1));
            BoundingBox3f apart = new BoundingBox3f(new Vector3f(1.1f, 0, 0), new Vector3f(2, 1, 1));

            // Boxes that share the face x = 1 count as intersecting, a gap of 0.1 does not, and an
            // empty box intersects nothing.
            Assert.True(cell.Intersects(touching));
            Assert.False(cell.Intersects(apart));
            Assert.False(cell.Intersects(new BoundingBox3f()));

            Vector3f onFace = new Vector3f(1, 0.5f, 0.5f);
            // The inclusive flag decides whether a point on the boundary counts as inside.
            Assert.True(cell.Contains(onFace, true));
            Assert.False(cell.Contains(onFace, false));
            Assert.True(cell.Contains(new Vector3f(0.5f, 0.5f, 0.5f), false));
        }

        [Fact]
        public void FootprintOfA3DBoxHasItsWidthHeightAndCentre()
        {
            // The footprint drops Z. From (0, 0) to (4, 2) it gives width 4, height 2 and centre
            // (2, 1).
            BoundingBox2f footprint = new BoundingBox2f(new BoundingBox3f(new Vector3f(0, 0, 5), new Vector3f(4, 2, 9)));

            Assert.Equal(4f, footprint.Width);
            Assert.Equal(2f, footprint.Height);
            Assert.Equal(2f, footprint.Centre().X);
            Assert.Equal(1f, footprint.Centre().Y);
            // The 2D Contains counts the max corner as inside.
            Assert.True(footprint.Contains(new Vector2f(4, 2)));
            Assert.False(footprint.Contains(new Vector2f(4.1f, 1)));

            // Adding (−1, 0) to (0, 3) stretches X to span −1 to 4 (width 5) and Y to span 0 to 3
            // (height 3).
            footprint.Expand(new BoundingBox2f(new Vector2f(-1, 0), new Vector2f(0, 3)));
            Assert.Equal(5f, footprint.Width);
            Assert.Equal(3f, footprint.Height);
        }

        [Fact]
        public void EqualGridCellsFindTheSameDictionaryEntry()
        {
            Dictionary<Vector2i, string> cells = new Dictionary<Vector2i, string>();
            cells[new Vector2i(2, 3)] = "a";
            // Equal coordinates find the same key, so this write replaces "a". The swapped pair
            // (3, 2) is a different key.
            cells[new Vector2i(2, 3)] = "b";

            Assert.Single(cells);
            Assert.Equal("b", cells[new Vector2i(2, 3)]);
            Assert.False(cells.ContainsKey(new Vector2i(3, 2)));
        }
    }
}
