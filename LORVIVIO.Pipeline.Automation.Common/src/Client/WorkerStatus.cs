/*
 * Serialisable snapshot of a worker: its identity, service endpoint, state, assigned job and
 * capability. The DataMember Order values fix the element order used by the data contract
 * serializer.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Pipeline.Automation.Common.Jobs;

namespace LORVIVIO.Pipeline.Automation.Common.Client
{
	[DataContract]
	public class WorkerStatus
	{
		#region Properties
		
		[DataMember(Order=1)]
		public Guid ID { get; set; }

		[DataMember(Order=2)]
		public Uri ServiceConnection { get; set; }


		[DataMember(Order=3)]
		public WorkerState State { get; set; }

		[DataMember(Order=4)]
		public Guid AssignedJob { get; set; }

		[DataMember(Order=5)]
		public Capability Capability { get; set; }
		#endregion // Properties
	} // WorkerStatus
} // LORVIVIO.Pipeline.Automation.Common.Client
