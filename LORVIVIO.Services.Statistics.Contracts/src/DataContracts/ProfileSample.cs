/*
 * A metric with start and end times that holds child samples, forming a tree under
 * ProfileSession.Samples; serialization walks that tree recursively.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
	[DataContract]
	public class ProfileSample
	{
		[DataMember]
		public IList<ProfileSample> ChildSamples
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
		public String Metric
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
