using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Math
{
	/// <summary>
	/// Row-major 2×2 matrix. As with Matrix34, a vector is a row on the left (v · M).
	/// </summary>
	[Serializable]
	[DataContract]
	public struct Matrix22
	{
		[DataMember]
		public float M11;

		[DataMember]
		public float M12;

		[DataMember]
		public float M21;

		[DataMember]
		public float M22;

		/// <summary>
		/// Rotation by radians, anticlockwise for positive angles: (1,0) goes to (cos, sin).
		/// </summary>
		public static Matrix22 CreateFromRotation(float radians)
		{
			float cos = (float)System.Math.Cos(radians);
			float sin = (float)System.Math.Sin(radians);
			Matrix22 result = default(Matrix22);
			result.M11 = cos;
			result.M12 = sin;
			result.M21 = 0f - sin;
			result.M22 = cos;
			return result;
		}

		public static Vector2 operator *(Matrix22 m, Vector2 v)
		{
			return new Vector2(v.X * m.M11 + v.Y * m.M21, v.X * m.M12 + v.Y * m.M22);
		}
	}
}
