using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Math
{
	/// <summary>
	/// Three-component vector. A value type: copies share nothing, and Normalize changes only the
	/// variable it is called on.
	/// </summary>
	[Serializable]
	[DataContract]
	public struct Vector3 : IEquatable<Vector3>
	{
		[DataMember]
		public float X;

		[DataMember]
		public float Y;

		[DataMember]
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float Length
		{
			get
			{
				return (float)System.Math.Sqrt(X * X + Y * Y + Z * Z);
			}
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator *(float s, Vector3 v)
		{
			return new Vector3(s * v.X, s * v.Y, s * v.Z);
		}

		public static Vector3 operator /(Vector3 v, float s)
		{
			return new Vector3(v.X / s, v.Y / s, v.Z / s);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !a.Equals(b);
		}

		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		/// <summary>
		/// Right-handed cross product: Cross(X axis, Y axis) is the Z axis.
		/// </summary>
		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		/// <summary>
		/// Scales this vector to unit length in place. The zero vector is left unchanged.
		/// </summary>
		public void Normalize()
		{
			float length = Length;
			if (length != 0f)
			{
				X /= length;
				Y /= length;
				Z /= length;
			}
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
		}

		/// <summary>
		/// Exact float comparison with no tolerance.
		/// </summary>
		public bool Equals(Vector3 value)
		{
			return X == value.X && Y == value.Y && Z == value.Z;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 && Equals((Vector3)obj);
		}
	}
}
