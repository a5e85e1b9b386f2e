using System;
using System.Runtime.Serialization;
using LORVIVIO.Platform;

namespace LORVIVIO.Statistics.Common.Model.ResourceStats
{
    /// <summary>
    /// The newest resource stat of one resource and file type, with its physical and virtual
    /// memory use and capacity.
    /// </summary>
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class ResourceStatData
    {
        #region Properties
        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public String ResourceName { get; set; }

        [DataMember]
        public String SourceFilename { get; set; }

        [DataMember]
        public String DestinationFilename { get; set; }

        [DataMember]
        public FileType FileType { get; set; }

        [DataMember]
        public UInt32 PhysicalUsed { get; set; }

        [DataMember]
        public UInt32 PhysicalCapacity { get; set; }

        [DataMember]
        public UInt32 VirtualUsed { get; set; }

        [DataMember]
        public UInt32 VirtualCapacity { get; set; }
        #endregion // Properties
    } // ResourceStatData
} // LORVIVIO.Statistics.Common.Model.ResourceStats namespace
