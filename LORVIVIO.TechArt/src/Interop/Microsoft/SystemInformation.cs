using System;
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Interop.Microsoft
{
    /// <summary>
    /// The machine's hardware and operating system, as read by SystemUtilities.GetInformation.
    /// </summary>
    public class SystemInformation
    {
        public String Name { get; set; }
        public String Model { get; set; }
        public String Manufacturer { get; set; }
        public DataSize TotalPhysicalMemory { get; set; } = new DataSize();
        public String OperatingSystem { get; set; }
        public String OperatingVersion { get; set; }
        public List<ProcessorInformation> Processors { get; } = new List<ProcessorInformation>();
        public List<GraphicsCardInformation> GraphicsCards { get; } = new List<GraphicsCardInformation>();
        public List<DiskDriveInformation> DiskDrives { get; } = new List<DiskDriveInformation>();
    }

    public class ProcessorInformation
    {
        public String Manufacturer { get; set; }
        public String Model { get; set; }
        /// <summary>Maximum clock speed in MHz.</summary>
        public Int64 ClockSpeed { get; set; }
        public Int64 NumCores { get; set; }
    }

    public class GraphicsCardInformation
    {
        public String Model { get; set; }
        public String Driver { get; set; }
        public DataSize Memory { get; set; } = new DataSize();
    }

    public class DiskDriveInformation
    {
        public String DiskModel { get; set; }
        /// <summary>Drive letter with its colon, e.g. "C:".</summary>
        public String DriveLetter { get; set; }
        public String PartitionName { get; set; }
        public String VolumeName { get; set; }
        public DataSize Size { get; set; } = new DataSize();
    }

    /// <summary>
    /// The machine's current load, as read by SystemUtilities.GetMetrics.
    /// </summary>
    public class SystemMetrics
    {
        /// <summary>Share of physical memory in use, 0 to 100.</summary>
        public Single PhysicalMemoryUsage { get; set; }
        public List<DiskDriveMetricsRecord> DiskDrives { get; } = new List<DiskDriveMetricsRecord>();
    }

    public class DiskDriveMetricsRecord
    {
        /// <summary>Drive letter with its colon, e.g. "C:".</summary>
        public String DriveLetter { get; set; }
        public DataSize SizeFree { get; set; }
    }
}
