/*
 * Sixteen-float value type used as serialisable data. The constructors fill the fields from one
 * value, from an array or from sixteen arguments. Equality compares every field exactly, and ==
 * and != both go through Equals.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Math
{
	/// <summary>
	/// Row-major 4×4 matrix, M11 to M44. The default value is all zeros.
	/// </summary>
	[Serializable]
	[DataContract]
	public struct Matrix : IEquatable<Matrix>
	{
		[DataMember]
		public float M11;

		[DataMember]
		public float M12;

		[DataMember]
		public float M13;

		[DataMember]
		public float M14;

		[DataMember]
		public float M21;

		[DataMember]
		public float M22;

		[DataMember]
		public float M23;

		[DataMember]
		public float M24;

		[DataMember]
		public float M31;

		[DataMember]
		public float M32;

		[DataMember]
		public float M33;

		[DataMember]
		public float M34;

		[DataMember]
		public float M41;

		[DataMember]
		public float M42;

		[DataMember]
		public float M43;

		[DataMember]
		public float M44;

		/// <summary>
		/// Every element is set to value.
		/// </summary>
		public Matrix(float value)
		{
			// Chained assignment gives every element the same value. So new Matrix(0) equals the
			// default value, and new Matrix(1) is all ones, not the identity.
			M11 = M12 = M13 = M14 = value;
			M21 = M22 = M23 = M24 = value;
			M31 = M32 = M33 = M34 = value;
			M41 = M42 = M43 = M44 = value;
		}

		/// <summary>
		/// Row-major order, M11, M12, ... M44. Needs at least 16 elements; extra ones are ignored.
		/// </summary>
		public Matrix(float[] values)
			: this(values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7], values[8], values[9], values[10], values[11], values[12], values[13], values[14], values[15])
		{
		}

		public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24, float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
		{
			M11 = m11;
			M12 = m12;
			M13 = m13;
			M14 = m14;
			M21 = m21;
			M22 = m22;
			M23 = m23;
			M24 = m24;
			M31 = m31;
			M32 = m32;
			M33 = m33;
			M34 = m34;
			M41 = m41;
			M42 = m42;
			M43 = m43;
			M44 = m44;
		}

		public static bool operator ==(Matrix a, Matrix b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Matrix a, Matrix b)
		{
			return !a.Equals(b);
		}

		public override int GetHashCode()
		{
			// XORs the sixteen element hashes, so equal matrices always hash alike. Equal elements
			// cancel in pairs, however, so any new Matrix(v) hashes to 0. A transposed matrix also
			// hashes the same as the original.
			return M11.GetHashCode() ^ M12.GetHashCode() ^ M13.GetHashCode() ^ M14.GetHashCode() ^ M21.GetHashCode() ^ M22.GetHashCode() ^ M23.GetHashCode() ^ M24.GetHashCode() ^ M31.GetHashCode() ^ M32.GetHashCode() ^ M33.GetHashCode() ^ M34.GetHashCode() ^ M41.GetHashCode() ^ M42.GetHashCode() ^ M43.GetHashCode() ^ M44.GetHashCode();
		}

		/// <summary>
		/// Exact float comparison with no tolerance.
		/// </summary>
		public bool Equals(Matrix value)
		{
			// Uses plain float ==, so a matrix with a NaN element gives false even when compared
			// with a copy of itself.
			return M11 == value.M11 && M12 == value.M12 && M13 == value.M13 && M14 == value.M14 && M21 == value.M21 && M22 == value.M22 && M23 == value.M23 && M24 == value.M24 && M31 == value.M31 && M32 == value.M32 && M33 == value.M33 && M34 == value.M34 && M41 == value.M41 && M42 == value.M42 && M43 == value.M43 && M44 == value.M44;
		}

		public override bool Equals(object obj)
		{
			// Only a boxed Matrix can match; null or any other type gives false.
			return obj is Matrix && Equals((Matrix)obj);
		}
	}
}
