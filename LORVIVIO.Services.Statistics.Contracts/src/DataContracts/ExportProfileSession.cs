/*
 * Extends ProfileSession with export details: exported files, message tallies, platforms, private
 * bytes at start and end, and a success flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
	[DataContract]
	public class ExportProfileSession : ProfileSession
	{
		/// <summary>
		/// Starts the three collections empty, so a newly built instance can be filled and
		/// serialized without null checks; DataContractSerializer skips this constructor, so a
		/// deserialized instance holds whatever the message carried, which may be null.
		/// </summary>
		public ExportProfileSession() : base()
		{
			ExportedFiles = new List<String>();
			MessageStats = new List<ExportMessageStat>();
			Platforms = new List<LORVIVIO.Platform.Platform>();
		}

		[DataMember]
		public IEnumerable<String> ExportedFiles
		{
			get;
			set;
		}

		[DataMember]
		public String ExportType
		{
			get;
			set;
		}

		[DataMember]
		public Boolean IncredibuildEnabled
		{
			get;
			set;
		}

		[DataMember]
		public Boolean IncredibuildStandalone
		{
			get;
			set;
		}

		[DataMember]
		public Int32 IncredibuildForcedCPUCount
		{
			get;
			set;
		}

		[DataMember]
		public IEnumerable<ExportMessageStat> MessageStats
		{
			get;
			set;
		}

		[DataMember]
		public IEnumerable<LORVIVIO.Platform.Platform> Platforms
		{
			get;
			set;
		}

		[DataMember]
		public Int64 PrivateBytesEnd
		{
			get;
			set;
		}

		[DataMember]
		public Int64 PrivateBytesStart
		{
			get;
			set;
		}

		[DataMember]
		public Boolean Success
		{
			get;
			set;
		}

		[DataMember]
		public String ToolsVersion
		{
			get;
			set;
		}
	}
}
