/*
 * Serialisable four-float value type. Equality compares the components exactly, and == and != both
 * forward to Equals.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Math
{
	/// <summary>
	/// Four-component vector. A value type: copies share nothing.
	/// </summary>
	[Serializable]
	[DataContract]
	public struct Vector4 : IEquatable<Vector4>
	{
		[DataMember]
		public float X;

		[DataMember]
		public float Y;

		[DataMember]
		public float Z;

		[DataMember]
		public float W;

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public static bool operator ==(Vector4 a, Vector4 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Vector4 a, Vector4 b)
		{
			return !a.Equals(b);
		}

		public override int GetHashCode()
		{
			// Multiplies the Y, Z and W hashes by different primes before the XOR, so swapped
			// components usually hash apart. For example, (1,2,0,0) and (2,1,0,0) differ, where a
			// plain XOR would match. Any overflow in the products wraps silently.
			return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919) ^ (W.GetHashCode() * 104729);
		}

		/// <summary>
		/// Exact float comparison with no tolerance.
		/// </summary>
		public bool Equals(Vector4 value)
		{
			return X == value.X && Y == value.Y && Z == value.Z && W == value.W;
		}

		public override bool Equals(object obj)
		{
			// Only a boxed Vector4 can match; null or any other type gives false.
			return obj is Vector4 && Equals((Vector4)obj);
		}
	}
}
