/*
 * A timed, named profiling run linked by ApplicationSessionGuid to an application session,
 * carrying a list of sample trees.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
	/// <summary>
	/// KnownType lets an ExportProfileSession be passed where a ProfileSession is declared, as in
	/// AddSession, and still deserialize as the derived type.
	/// </summary>
	[KnownType(typeof(ExportProfileSession))]
	[DataContract]
	public class ProfileSession
	{
		[DataMember]
		public Guid ApplicationSessionGuid
		{
			get;
			set;
		}

		[DataMember]
		public DateTime EndTime
		{
			get;
			set;
		}

		[DataMember]
		public String Name
		{
			get;
			set;
		}

		[DataMember]
		public Guid? ParentSessionGuid
		{
			get;
			set;
		}

		[DataMember]
		public IList<ProfileSample> Samples
		{
			get;
			set;
		}

		[DataMember]
		public Guid SessionGuid
		{
			get;
			set;
		}

		[DataMember]
		public DateTime StartTime
		{
			get;
			set;
		}
	}
}
