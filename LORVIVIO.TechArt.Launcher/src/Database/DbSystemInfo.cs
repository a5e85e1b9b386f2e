/*
 * Describes the whole machine. MongoDbController.GetClientSystemInfoAsync builds it, creating each
 * list empty and adding one entry per reported processor, graphics card and drive.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.TechArt.Launcher.Database
{
    public class DbSystemInfo
    {
        #region Properties
        public ICollection<DbGraphicsCardInfo> GraphicsCards { get; set; }

        public ICollection<DbDriveInfo> HardDrives { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string Name { get; set; }

        public string OperatingSystem { get; set; }

        /// <summary>
        /// Taken from system metrics rather than static information, so it reflects usage at
        /// capture time.
        /// </summary>
        public float PhysicalMemoryUsage { get; set; }

        public ICollection<DbProcessorInfo> Processors { get; set; }

        public Int64 TotalPhysicalMemory { get; set; }
        #endregion
    }

} // End of namespace
