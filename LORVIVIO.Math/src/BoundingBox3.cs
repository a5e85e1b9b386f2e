/*
 * Axis-aligned box stored as two corner vectors, with a Centre that averages them per axis. For
 * example, (0,0,0) and (2,4,6) give (1,2,3).
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Math
{
	/// <summary>
	/// Axis-aligned box from Minimum to Maximum.
	/// </summary>
	[Serializable]
	[DataContract]
	public struct BoundingBox3
	{
		[DataMember]
		public Vector3 Minimum;

		[DataMember]
		public Vector3 Maximum;

		public Vector3 Centre()
		{
			return new Vector3((Minimum.X + Maximum.X) * 0.5f, (Minimum.Y + Maximum.Y) * 0.5f, (Minimum.Z + Maximum.Z) * 0.5f);
		}
	}
}
