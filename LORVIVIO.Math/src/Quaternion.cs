using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Math
{
	/// <summary>
	/// Rotation quaternion with vector part (X, Y, Z) and scalar part W; (0,0,0,1) is no rotation.
	/// </summary>
	[Serializable]
	[DataContract]
	public struct Quaternion
	{
		[DataMember]
		public float X;

		[DataMember]
		public float Y;

		[DataMember]
		public float Z;

		[DataMember]
		public float W;
	}
}
