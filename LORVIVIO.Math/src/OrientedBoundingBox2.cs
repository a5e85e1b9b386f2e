/*
 * Represents a rotated rectangle in the plane as a centre, half-size extents and a rotation angle.
 * It is built either from an axis-aligned BoundingBox2 or from a BoundingBox3 and a Matrix34, in
 * which case only the XY part of the mapped centre and the Z rotation are kept. GetOrientedPoints
 * produces the four corners in order around the rectangle. GetMin, GetMax and Contains all work
 * from those corners, and Contains runs a separating-axis test against an axis-aligned box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace LORVIVIO.Math
{
	[DataContract]
	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct OrientedBoundingBox2 : IEquatable<OrientedBoundingBox2>, IFormattable
	{
		[DataMember]
		public Vector2 Center;

		[DataMember]
		public Vector2 Extents;

		[DataMember]
		public float Rotation;

		/// <summary>
		/// Extents is measured from the box's centre out to Maximum, and the rotation starts at
		/// zero.
		/// </summary>
		public OrientedBoundingBox2(BoundingBox2 localBounds)
		{
			Center = localBounds.Centre();
			Rotation = 0f;
			Extents = localBounds.Maximum - Center;
		}

		public OrientedBoundingBox2(Vector2 center, Vector2 extents, float rotation)
		{
			Center = center;
			Rotation = rotation;
			Extents = extents;
		}

		/// <summary>
		/// The transform is transposed before use, so the centre mapping and ToEulers both see the
		/// transposed 3×3 part, while Translation (Row4) passes through Transpose unchanged.
		/// Extents come from the untransformed box, so any scale in transform does not reach them.
		/// </summary>
		public OrientedBoundingBox2(BoundingBox3 box, Matrix34 transform)
		{
			Vector3 boxCentre = box.Centre();
			transform = transform.Transpose();
			Vector3 worldCentre = transform * boxCentre + transform.Translation;
			Center = new Vector2(worldCentre.X, worldCentre.Y);
			Rotation = transform.ToEulers().Z;
			Extents = new Vector2(box.Maximum.X - boxCentre.X, box.Maximum.Y - boxCentre.Y);
		}

		/// <summary>
		/// Lists the corners as (+X,+Y), (−X,+Y), (−X,−Y) and (+X,−Y) of the extents, each rotated
		/// and then offset by Center. Neighbouring entries, including the last and the first, share
		/// an edge, and Contains relies on that order.
		/// </summary>
		public Vector2[] GetOrientedPoints()
		{
			List<Vector2> list = new List<Vector2>();
			Matrix22 rotation = Matrix22.CreateFromRotation(Rotation);
			Vector2 corner = new Vector2(Extents.X, Extents.Y);
			list.Add(Center + rotation * corner);
			corner.X = 0f - Extents.X;
			list.Add(Center + rotation * corner);
			corner.Y = 0f - Extents.Y;
			list.Add(Center + rotation * corner);
			corner.X = Extents.X;
			list.Add(Center + rotation * corner);
			return list.ToArray();
		}

		/// <summary>
		/// Returns the axis-aligned lower corner of the rotated rectangle, found by scanning the
		/// four corners downward from float.MaxValue; GetMax mirrors it from float.MinValue.
		/// </summary>
		public Vector2 GetMin()
		{
			Vector2 result = new Vector2(float.MaxValue, float.MaxValue);
			Vector2[] orientedPoints = GetOrientedPoints();
			foreach (Vector2 point in orientedPoints)
			{
				if (point.X < result.X)
				{
					result.X = point.X;
				}
				if (point.Y < result.Y)
				{
					result.Y = point.Y;
				}
			}
			return result;
		}

		public Vector2 GetMax()
		{
			Vector2 result = new Vector2(float.MinValue, float.MinValue);
			Vector2[] orientedPoints = GetOrientedPoints();
			foreach (Vector2 point in orientedPoints)
			{
				if (point.X > result.X)
				{
					result.X = point.X;
				}
				if (point.Y > result.Y)
				{
					result.Y = point.Y;
				}
			}
			return result;
		}

		/// <summary>
		/// Drops Z from both corners of box and runs the test in the XY plane.
		/// </summary>
		public ContainmentType ContainsIgnoreZ(BoundingBox3 box)
		{
			return Contains(new BoundingBox2(box.Minimum.X, box.Minimum.Y, box.Maximum.X, box.Maximum.Y));
		}

		/// <summary>
		/// Runs a separating-axis test that uses this rectangle's edge directions as the axes and
		/// returns Disjoint as soon as any axis shows a gap. Otherwise it returns Intersects, even
		/// when box lies wholly inside.
		/// </summary>
		public ContainmentType Contains(BoundingBox2 box)
		{
			Vector2[] orientedPoints = GetOrientedPoints();
			Vector2[] boxPoints = new Vector2[4]
			{
				box.Maximum,
				new Vector2(box.Maximum.X, box.Minimum.Y),
				box.Minimum,
				new Vector2(box.Minimum.X, box.Maximum.Y)
			};
			for (int i = 0; i < 4; i++)
			{
				// Opposite edges are parallel, so the four iterations cover two directions, each
				// tested once with each sign.
				Vector2 axis = orientedPoints[i] - orientedPoints[(i + 1) % 4];
				axis = Vector2.Normalize(axis);
				// If box's centre lies further along the axis, there is a gap when this
				// rectangle's largest projection is below box's smallest projection. Otherwise the
				// roles of the two shapes are swapped.
				if (Vector2.Dot(axis, box.Centre()) > Vector2.Dot(axis, Center))
				{
					float orientedProjection = Utilities.MaxProjectedAxisValue(orientedPoints, axis);
					float boxProjection = Utilities.MinProjectedAxisValue(boxPoints, axis);
					if (orientedProjection < boxProjection)
					{
						return ContainmentType.Disjoint;
					}
				}
				else
				{
					float boxProjection = Utilities.MaxProjectedAxisValue(boxPoints, axis);
					float orientedProjection = Utilities.MinProjectedAxisValue(orientedPoints, axis);
					if (boxProjection < orientedProjection)
					{
						return ContainmentType.Disjoint;
					}
				}
			}
			return ContainmentType.Intersects;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "Center:{0} Extents:{1} Rotation:{2}", Center.ToString(), Extents.ToString(), Rotation.ToString());
		}

		public string ToString(string format)
		{
			if (format == null)
			{
				return ToString();
			}
			return string.Format(CultureInfo.CurrentCulture, "Center:{0} Extents:{1} Rotation:{2}", Center.ToString(format, CultureInfo.CurrentCulture), Extents.ToString(format, CultureInfo.CurrentCulture), Rotation.ToString(format, CultureInfo.CurrentCulture));
		}

		public string ToString(IFormatProvider formatProvider)
		{
			return string.Format(formatProvider, "Center:{0} Extents:{1} Rotation:{2}", Center.ToString(), Extents.ToString(), Rotation.ToString());
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (format == null)
			{
				return ToString(formatProvider);
			}
			return string.Format(formatProvider, "Center:{0} Extents:{1} Rotation:{2}", Center.ToString(format, formatProvider), Extents.ToString(format, formatProvider), Rotation.ToString(format, formatProvider));
		}

		public override int GetHashCode()
		{
			return Center.GetHashCode() + Extents.GetHashCode() + Rotation.GetHashCode();
		}

		/// <summary>
		/// Compares centre, extents and rotation exactly, so two rotations that differ by a full
		/// turn compare unequal.
		/// </summary>
		public bool Equals(OrientedBoundingBox2 value)
		{
			if (Center == value.Center && Extents == value.Extents)
			{
				return Rotation == value.Rotation;
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((OrientedBoundingBox2)obj);
		}
	}
}
