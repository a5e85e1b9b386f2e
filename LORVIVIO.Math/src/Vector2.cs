using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace LORVIVIO.Math
{
	/// <summary>
	/// Two-component vector. A value type: copies share nothing.
	/// </summary>
	[Serializable]
	[DataContract]
	public struct Vector2 : IEquatable<Vector2>
	{
		[DataMember]
		public float X;

		[DataMember]
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X + b.X, a.Y + b.Y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.X - b.X, a.Y - b.Y);
		}

		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return !a.Equals(b);
		}

		public static float Dot(Vector2 a, Vector2 b)
		{
			return a.X * b.X + a.Y * b.Y;
		}

		/// <summary>
		/// Returns v scaled to unit length. The zero vector is returned unchanged.
		/// </summary>
		public static Vector2 Normalize(Vector2 v)
		{
			float length = (float)System.Math.Sqrt(v.X * v.X + v.Y * v.Y);
			if (length == 0f)
			{
				return v;
			}
			return new Vector2(v.X / length, v.Y / length);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1}", X, Y);
		}

		/// <summary>
		/// The format applies to each component, for example "0.00".
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (format == null)
			{
				return string.Format(formatProvider, "X:{0} Y:{1}", X, Y);
			}
			return string.Format(formatProvider, "X:{0} Y:{1}", X.ToString(format, formatProvider), Y.ToString(format, formatProvider));
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() * 397);
		}

		/// <summary>
		/// Exact float comparison with no tolerance.
		/// </summary>
		public bool Equals(Vector2 value)
		{
			return X == value.X && Y == value.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && Equals((Vector2)obj);
		}
	}
}
