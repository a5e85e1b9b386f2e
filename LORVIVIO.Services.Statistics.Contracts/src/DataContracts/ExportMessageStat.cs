/*
 * Tallies one logged message by level, text and code; Occurrences is a ushort, so a count above
 * 65535 cannot be stored.
 */
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
	[DataContract]
	public class ExportMessageStat
	{
		[DataMember]
		public LORVIVIO.Base.Logging.LogLevel Level
		{
			get;
			set;
		}

		[DataMember]
		public string Message
		{
			get;
			set;
		}

		[DataMember]
		public string MessageCode
		{
			get;
			set;
		}

		[DataMember]
		public ushort Occurrences
		{
			get;
			set;
		}
		
	}
}
