/*
 * Axis-aligned rectangle stored as two corner vectors. It can be serialised both as [Serializable]
 * and through its data contract.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Math
{
	/// <summary>
	/// Axis-aligned rectangle from Minimum to Maximum.
	/// </summary>
	[Serializable]
	[DataContract]
	public struct BoundingBox2
	{
		[DataMember]
		public Vector2 Minimum;

		[DataMember]
		public Vector2 Maximum;

		public BoundingBox2(float minX, float minY, float maxX, float maxY)
		{
			Minimum = new Vector2(minX, minY);
			Maximum = new Vector2(maxX, maxY);
		}

		public Vector2 Centre()
		{
			// Averages the corners per axis. For example, Minimum (0,2) and Maximum (4,6) give
			// (2,4). Corner order is not checked.
			return new Vector2((Minimum.X + Maximum.X) * 0.5f, (Minimum.Y + Maximum.Y) * 0.5f);
		}
	}
}
