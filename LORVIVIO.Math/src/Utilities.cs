using System.Collections.Generic;

namespace LORVIVIO.Math
{
	/// <summary>
	/// Small helpers shared by the math types.
	/// </summary>
	public static class Utilities
	{
		public static void Swap<T>(ref T lhs, ref T rhs)
		{
			T temp = lhs;
			lhs = rhs;
			rhs = temp;
		}

		/// <summary>
		/// Smallest dot product of the points with axis; float.MaxValue when there are no points.
		/// </summary>
		public static float MinProjectedAxisValue(IEnumerable<Vector2> points, Vector2 axis)
		{
			float result = float.MaxValue;
			foreach (Vector2 point in points)
			{
				float projection = Vector2.Dot(point, axis);
				if (projection < result)
				{
					result = projection;
				}
			}
			return result;
		}

		/// <summary>
		/// Largest dot product of the points with axis; float.MinValue when there are no points.
		/// </summary>
		public static float MaxProjectedAxisValue(IEnumerable<Vector2> points, Vector2 axis)
		{
			float result = float.MinValue;
			foreach (Vector2 point in points)
			{
				float projection = Vector2.Dot(point, axis);
				if (projection > result)
				{
					result = projection;
				}
			}
			return result;
		}
	}
}
