/*
 * Holds a 4-row, 3-column float matrix whose first three rows form a 3×3 linear part and whose
 * fourth row is a translation, arranged for row vectors multiplied on the left. The constructors
 * and the indexer read and write the twelve fields in row-major order, and the Row properties pack
 * them as Vector3s. RotationQuaternion, FromEulersXYZ and MakeRotationMatrix build the 3×3 part
 * and return a zero fourth row, while RotateUnitAxis overwrites the 3×3 part of an existing matrix
 * and keeps its fourth row. ToEulers first rebuilds a basis with Normalise and then reads angles
 * back out of it. The matrix product composes transforms and carries the translation through the
 * fourth row.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace LORVIVIO.Math
{
	[Serializable]
	[DataContract]
	public struct Matrix34 : IEquatable<Matrix34>, IFormattable
	{
		/// <summary>
		/// Has ones on the diagonal and a zero fourth row; the static constructor at the end of the
		/// struct sets it.
		/// </summary>
		public static readonly Matrix34 Identity;

		[DataMember]
		public float M11;

		[DataMember]
		public float M12;

		[DataMember]
		public float M13;

		[DataMember]
		public float M21;

		[DataMember]
		public float M22;

		[DataMember]
		public float M23;

		[DataMember]
		public float M31;

		[DataMember]
		public float M32;

		[DataMember]
		public float M33;

		[DataMember]
		public float M41;

		[DataMember]
		public float M42;

		[DataMember]
		public float M43;

		public Vector3 Row1
		{
			get
			{
				return new Vector3(M11, M12, M13);
			}
			set
			{
				M11 = value.X;
				M12 = value.Y;
				M13 = value.Z;
			}
		}

		public Vector3 Row2
		{
			get
			{
				return new Vector3(M21, M22, M23);
			}
			set
			{
				M21 = value.X;
				M22 = value.Y;
				M23 = value.Z;
			}
		}

		public Vector3 Row3
		{
			get
			{
				return new Vector3(M31, M32, M33);
			}
			set
			{
				M31 = value.X;
				M32 = value.Y;
				M33 = value.Z;
			}
		}

		public Vector3 Row4
		{
			get
			{
				return new Vector3(M41, M42, M43);
			}
			set
			{
				M41 = value.X;
				M42 = value.Y;
				M43 = value.Z;
			}
		}

		/// <summary>
		/// Alias of Row4. The matrix-times-matrix operator carries it through, but the
		/// matrix-times-vector operator ignores it.
		/// </summary>
		public Vector3 Translation
		{
			get
			{
				return Row4;
			}
			set
			{
				Row4 = value;
			}
		}

		/// <summary>
		/// Gives flat row-major access, so index 3 maps to M21 and index 9 maps to M41. Any index
		/// outside 0 to 11 throws IndexOutOfRangeException.
		/// </summary>
		public float this[int index]
		{
			get
			{
				switch (index)
				{
				case 0:
					return M11;
				case 1:
					return M12;
				case 2:
					return M13;
				case 3:
					return M21;
				case 4:
					return M22;
				case 5:
					return M23;
				case 6:
					return M31;
				case 7:
					return M32;
				case 8:
					return M33;
				case 9:
					return M41;
				case 10:
					return M42;
				case 11:
					return M43;
				default:
					throw new IndexOutOfRangeException("Index cannot be larger than 12");
				}
			}
			set
			{
				switch (index)
				{
				case 0:
					M11 = value;
					break;
				case 1:
					M12 = value;
					break;
				case 2:
					M13 = value;
					break;
				case 3:
					M21 = value;
					break;
				case 4:
					M22 = value;
					break;
				case 5:
					M23 = value;
					break;
				case 6:
					M31 = value;
					break;
				case 7:
					M32 = value;
					break;
				case 8:
					M33 = value;
					break;
				case 9:
					M41 = value;
					break;
				case 10:
					M42 = value;
					break;
				case 11:
					M43 = value;
					break;
				default:
					throw new IndexOutOfRangeException("Index cannot be larger than 12");
				}
			}
		}

		public Matrix34(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
		{
			M11 = a.X;
			M12 = a.Y;
			M13 = a.Z;
			M21 = b.X;
			M22 = b.Y;
			M23 = b.Z;
			M31 = c.X;
			M32 = c.Y;
			M33 = c.Z;
			M41 = d.X;
			M42 = d.Y;
			M43 = d.Z;
		}

		/// <summary>
		/// Reads element [r][c] into M(r+1)(c+1). It needs at least four inner arrays of three
		/// items each, otherwise the indexing throws.
		/// </summary>
		public Matrix34(float[][] data)
		{
			M11 = data[0][0];
			M12 = data[0][1];
			M13 = data[0][2];
			M21 = data[1][0];
			M22 = data[1][1];
			M23 = data[1][2];
			M31 = data[2][0];
			M32 = data[2][1];
			M33 = data[2][2];
			M41 = data[3][0];
			M42 = data[3][1];
			M43 = data[3][2];
		}

		/// <summary>
		/// Uses the same row-major order as the indexer, so data[k] equals this[k] after
		/// construction. It needs at least twelve elements.
		/// </summary>
		public Matrix34(float[] data)
		{
			M11 = data[0];
			M12 = data[1];
			M13 = data[2];
			M21 = data[3];
			M22 = data[4];
			M23 = data[5];
			M31 = data[6];
			M32 = data[7];
			M33 = data[8];
			M41 = data[9];
			M42 = data[10];
			M43 = data[11];
		}

		public Matrix34(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33, float m41, float m42, float m43)
		{
			M11 = m11;
			M12 = m12;
			M13 = m13;
			M21 = m21;
			M22 = m22;
			M23 = m23;
			M31 = m31;
			M32 = m32;
			M33 = m33;
			M41 = m41;
			M42 = m42;
			M43 = m43;
		}

		public Matrix34(Matrix34 m)
		{
			M11 = m.M11;
			M12 = m.M12;
			M13 = m.M13;
			M21 = m.M21;
			M22 = m.M22;
			M23 = m.M23;
			M31 = m.M31;
			M32 = m.M32;
			M33 = m.M33;
			M41 = m.M41;
			M42 = m.M42;
			M43 = m.M43;
		}

		public static Matrix34 operator +(Matrix34 m, Matrix34 n)
		{
			return new Matrix34(m.M11 + n.M11, m.M12 + n.M12, m.M13 + n.M13, m.M21 + n.M21, m.M22 + n.M22, m.M23 + n.M23, m.M31 + n.M31, m.M32 + n.M32, m.M33 + n.M33, m.M41 + n.M41, m.M42 + n.M42, m.M43 + n.M43);
		}

		public static Matrix34 operator -(Matrix34 m, Matrix34 n)
		{
			return new Matrix34(m.M11 - n.M11, m.M12 - n.M12, m.M13 - n.M13, m.M21 - n.M21, m.M22 - n.M22, m.M23 - n.M23, m.M31 - n.M31, m.M32 - n.M32, m.M33 - n.M33, m.M41 - n.M41, m.M42 - n.M42, m.M43 - n.M43);
		}

		/// <summary>
		/// Treats v as a row vector, so each output component is v dotted with one column of the
		/// 3×3 part. Row4 is not added, which means this rotates or scales a direction without
		/// translating it; OrientedBoundingBox2 adds Translation itself.
		/// </summary>
		public static Vector3 operator *(Matrix34 m, Vector3 v)
		{
			float x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31;
			float y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32;
			float z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33;
			return new Vector3(x, y, z);
		}

		/// <summary>
		/// Composes row-vector transforms, so applying the result is the same as applying m first
		/// and then n. Rows 1 to 3 are the 3×3 product. Row 4 is m's translation pushed through n's
		/// 3×3 part, plus n's translation. Example: with identity 3×3 parts and translations
		/// (1,0,0) for m and (0,2,0) for n, the result's translation is (1,2,0).
		/// </summary>
		public static Matrix34 operator *(Matrix34 m, Matrix34 n)
		{
			float r11 = m.Row1.X * n.Row1.X + m.Row1.Y * n.Row2.X + (m.Row1.Z * n.Row3).X;
			float r12 = m.Row1.X * n.Row1.Y + m.Row1.Y * n.Row2.Y + (m.Row1.Z * n.Row3).Y;
			float r13 = m.Row1.X * n.Row1.Z + m.Row1.Y * n.Row2.Z + (m.Row1.Z * n.Row3).Z;
			float r21 = m.Row2.X * n.Row1.X + m.Row2.Y * n.Row2.X + (m.Row2.Z * n.Row3).X;
			float r22 = m.Row2.X * n.Row1.Y + m.Row2.Y * n.Row2.Y + (m.Row2.Z * n.Row3).Y;
			float r23 = m.Row2.X * n.Row1.Z + m.Row2.Y * n.Row2.Z + (m.Row2.Z * n.Row3).Z;
			float r31 = m.Row3.X * n.Row1.X + m.Row3.Y * n.Row2.X + (m.Row3.Z * n.Row3).X;
			float r32 = m.Row3.X * n.Row1.Y + m.Row3.Y * n.Row2.Y + (m.Row3.Z * n.Row3).Y;
			float r33 = m.Row3.X * n.Row1.Z + m.Row3.Y * n.Row2.Z + (m.Row3.Z * n.Row3).Z;
			float r41 = m.Row4.X * n.Row1.X + m.Row4.Y * n.Row2.X + m.Row4.Z * n.Row3.X + n.Row4.X;
			float r42 = m.Row4.X * n.Row1.Y + m.Row4.Y * n.Row2.Y + m.Row4.Z * n.Row3.Y + n.Row4.Y;
			float r43 = m.Row4.X * n.Row1.Z + m.Row4.Y * n.Row2.Z + m.Row4.Z * n.Row3.Z + n.Row4.Z;
			Vector3 a = new Vector3(r11, r12, r13);
			Vector3 b = new Vector3(r21, r22, r23);
			Vector3 c = new Vector3(r31, r32, r33);
			Vector3 d = new Vector3(r41, r42, r43);
			return new Matrix34(a, b, c, d);
		}

		/// <summary>
		/// Converts a quaternion with the usual formula, where x, y and z hold squared components.
		/// The 1 − 2(...) diagonal terms give a pure rotation only when the quaternion has length
		/// one. Starting from Identity leaves Row4 zero.
		/// </summary>
		public static void RotationQuaternion(ref Quaternion rotation, out Matrix34 result)
		{
			float x = rotation.X * rotation.X;
			float y = rotation.Y * rotation.Y;
			float z = rotation.Z * rotation.Z;
			float xy = rotation.X * rotation.Y;
			float zw = rotation.Z * rotation.W;
			float zx = rotation.Z * rotation.X;
			float yw = rotation.Y * rotation.W;
			float yz = rotation.Y * rotation.Z;
			float xw = rotation.X * rotation.W;
			result = Identity;
			result.M11 = 1f - 2f * (y + z);
			result.M12 = 2f * (xy + zw);
			result.M13 = 2f * (zx - yw);
			result.M21 = 2f * (xy - zw);
			result.M22 = 1f - 2f * (z + x);
			result.M23 = 2f * (yz + xw);
			result.M31 = 2f * (zx + yw);
			result.M32 = 2f * (yz - xw);
			result.M33 = 1f - 2f * (y + x);
		}

		public static Matrix34 FromEulersXYZ(Vector3 radians)
		{
			return FromEulersXYZ(radians.X, radians.Y, radians.Z);
		}

		/// <summary>
		/// An angle of exactly zero skips the trigonometric calls and uses sine 0 and cosine 1. The
		/// 3×3 part is filled column by column, and Row4 stays zero from Identity. Example: x = y =
		/// 0 and z = π/2 give Row1 ≈ (0, −1, 0), Row2 ≈ (1, 0, 0) and Row3 = (0, 0, 1).
		/// </summary>
		public static Matrix34 FromEulersXYZ(float x, float y, float z)
		{
			float sinX;
			float sinY;
			float sinZ;
			float cosX;
			if (x == 0f)
			{
				sinX = 0f;
				cosX = 1f;
			}
			else
			{
				cosX = (float)System.Math.Cos(x);
				sinX = (float)System.Math.Sin(x);
			}
			float cosY;
			if (y == 0f)
			{
				sinY = 0f;
				cosY = 1f;
			}
			else
			{
				cosY = (float)System.Math.Cos(y);
				sinY = (float)System.Math.Sin(y);
			}
			float cosZ;
			if (z == 0f)
			{
				sinZ = 0f;
				cosZ = 1f;
			}
			else
			{
				cosZ = (float)System.Math.Cos(z);
				sinZ = (float)System.Math.Sin(z);
			}
			Matrix34 result = Identity;
			result.M11 = cosY * cosZ;
			result.M21 = cosY * sinZ;
			result.M31 = 0f - sinY;
			result.M12 = sinX * sinY * cosZ - cosX * sinZ;
			result.M22 = sinX * sinY * sinZ + cosX * cosZ;
			result.M32 = sinX * cosY;
			result.M13 = cosX * sinY * cosZ + sinX * sinZ;
			result.M23 = cosX * sinY * sinZ - sinX * cosZ;
			result.M33 = cosX * cosY;
			return result;
		}

		/// <summary>
		/// Scales the columns of the 3×3 part rather than its rows: x multiplies M11, M21 and M31,
		/// so it scales the X output of the vector product. Translation is untouched, and this
		/// instance is changed in place.
		/// </summary>
		public void Scale(float x, float y, float z)
		{
			M11 *= x;
			M21 *= x;
			M31 *= x;
			M12 *= y;
			M22 *= y;
			M32 *= y;
			M13 *= z;
			M23 *= z;
			M33 *= z;
		}

		/// <summary>
		/// Returns a copy with the 3×3 part transposed and Row4 copied unchanged. Each off-diagonal
		/// pair is read into locals, passed to Utilities.Swap and written back.
		/// </summary>
		public Matrix34 Transpose()
		{
			Matrix34 result = new Matrix34(this);
			float first = result.M12;
			float second = result.M21;
			Utilities.Swap(ref first, ref second);
			result.M12 = first;
			result.M21 = second;
			first = result.M13;
			second = result.M31;
			Utilities.Swap(ref first, ref second);
			result.M13 = first;
			result.M31 = second;
			first = result.M23;
			second = result.M32;
			Utilities.Swap(ref first, ref second);
			result.M23 = first;
			result.M32 = second;
			return result;
		}

		/// <summary>
		/// Reads X from atan2(M23, M33), Y from asin(−M13) and Z from atan2(M12, M11), all taken
		/// from the normalised copy. These positions match the transpose of FromEulersXYZ's layout,
		/// where M31 holds −sin y. Asin keeps Y within [−π/2, π/2].
		/// </summary>
		public Vector3 ToEulers()
		{
			Vector3 result = default(Vector3);
			Matrix34 matrix = Normalise();
			result.X = (float)System.Math.Atan2(matrix.M23, matrix.M33);
			result.Y = (float)System.Math.Asin(0f - matrix.M13);
			result.Z = (float)System.Math.Atan2(matrix.M12, matrix.M11);
			return result;
		}

		/// <summary>
		/// Uses only Row2 and Row3: both are normalised, and Row1 is replaced by their cross
		/// product, so any scale or skew in the old Row1 is dropped. Row4 is zeroed. Row2 and Row3
		/// are not adjusted against each other.
		/// </summary>
		public Matrix34 Normalise()
		{
			Vector3 zAxis = Row3;
			zAxis.Normalize();
			Vector3 yAxis = Row2;
			yAxis.Normalize();
			return new Matrix34(Vector3.Cross(yAxis, zAxis), yAxis, zAxis, default(Vector3));
		}

		/// <summary>
		/// Overwrites only the 3×3 part with a rotation of theta radians about axis, using the same
		/// element layout as MakeRotationMatrix, and keeps Row4. The formula assumes axis has unit
		/// length.
		/// </summary>
		public void RotateUnitAxis(Vector3 axis, float theta)
		{
			float cos = (float)System.Math.Cos(theta);
			float sin = (float)System.Math.Sin(theta);
			float oneMinusCos = 1f - cos;
			M11 = oneMinusCos * axis.X * axis.X + cos;
			M22 = oneMinusCos * axis.Y * axis.Y + cos;
			M33 = oneMinusCos * axis.Z * axis.Z + cos;
			M12 = oneMinusCos * axis.X * axis.Y + sin * axis.Z;
			M21 = oneMinusCos * axis.X * axis.Y - sin * axis.Z;
			M13 = oneMinusCos * axis.X * axis.Z - sin * axis.Y;
			M31 = oneMinusCos * axis.X * axis.Z + sin * axis.Y;
			M23 = oneMinusCos * axis.Y * axis.Z + sin * axis.X;
			M32 = oneMinusCos * axis.Y * axis.Z - sin * axis.X;
		}

		/// <summary>
		/// cos is the dot product and sin is the cross product's length. These equal the cosine and
		/// sine of the angle between from and to only when both are unit vectors. Dividing the
		/// cross product by sin gives the unit rotation axis, and Row4 stays zero from the default
		/// struct.
		/// </summary>
		public static Matrix34 MakeRotationMatrix(Vector3 from, Vector3 to)
		{
			Vector3 axis = Vector3.Cross(from, to);
			float cos = Vector3.Dot(from, to);
			float sin = (float)axis.Length;
			axis /= sin;
			float oneMinusCos = 1f - cos;
			return new Matrix34
			{
				Row1 = new Vector3(oneMinusCos * axis.X * axis.X + cos, oneMinusCos * axis.X * axis.Y + sin * axis.Z, oneMinusCos * axis.X * axis.Z - sin * axis.Y),
				Row2 = new Vector3(oneMinusCos * axis.X * axis.Y - sin * axis.Z, oneMinusCos * axis.Y * axis.Y + cos, oneMinusCos * axis.Y * axis.Z + sin * axis.X),
				Row3 = new Vector3(oneMinusCos * axis.X * axis.Z + sin * axis.Y, oneMinusCos * axis.Y * axis.Z - sin * axis.X, oneMinusCos * axis.Z * axis.Z + cos)
			};
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "Row1: [{0},{1},{2}] Row2: [{3},{4},{5}], Row3: [{6},{7},{8}] Row4: [{9},{10},{11}]", M11, M12, M13, M21, M22, M23, M31, M32, M33, M41, M42, M43);
		}

		public string ToString(string format)
		{
			if (format == null)
			{
				return ToString();
			}
			return string.Format(CultureInfo.CurrentCulture, "Row1: [{0},{1},{2}] Row2: [{3},{4},{5}], Row3: [{6},{7},{8}] Row4: [{9},{10},{11}]", M11, M12, M13, M21, M22, M23, M31, M32, M33, M41, M42, M43);
		}

		public string ToString(IFormatProvider formatProvider)
		{
			return string.Format(formatProvider, "Row1: [{0},{1},{2}] Row2: [{3},{4},{5}], Row3: [{6},{7},{8}] Row4: [{9},{10},{11}]", M11, M12, M13, M21, M22, M23, M31, M32, M33, M41, M42, M43);
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (format == null)
			{
				return ToString(formatProvider);
			}
			return string.Format(formatProvider, "Row1: [{0},{1},{2}] Row2: [{3},{4},{5}], Row3: [{6},{7},{8}] Row4: [{9},{10},{11}]", M11, M12, M13, M21, M22, M23, M31, M32, M33, M41, M42, M43);
		}

		/// <summary>
		/// XORs the twelve field hashes, so equal matrices always hash alike. Any rearrangement of
		/// the same twelve values yields the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return M11.GetHashCode() ^ M12.GetHashCode() ^ M13.GetHashCode() ^ M21.GetHashCode() ^ M22.GetHashCode() ^ M23.GetHashCode() ^ M31.GetHashCode() ^ M32.GetHashCode() ^ M33.GetHashCode() ^ M41.GetHashCode() ^ M42.GetHashCode() ^ M43.GetHashCode();
		}

		/// <summary>
		/// Compares all twelve fields exactly, with no tolerance. A NaN field makes a matrix
		/// unequal even to itself.
		/// </summary>
		public bool Equals(Matrix34 value)
		{
			if (M11 == value.M11 && M12 == value.M12 && M13 == value.M13 && M21 == value.M21 && M22 == value.M22 && M23 == value.M23 && M31 == value.M31 && M32 == value.M32 && M33 == value.M33 && M41 == value.M41 && M42 == value.M42)
			{
				return M43 == value.M43;
			}
			return false;
		}

		/// <summary>
		/// Rejects null and any boxed type other than Matrix34 before unboxing.
		/// </summary>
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
			return Equals((Matrix34)obj);
		}

		static Matrix34()
		{
			Identity = new Matrix34
			{
				M11 = 1f,
				M22 = 1f,
				M33 = 1f
			};
		}
	}
}
