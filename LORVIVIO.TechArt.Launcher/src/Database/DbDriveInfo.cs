/*
 * Holds one disk drive's details as saved with a session record. The code that fills it stores
 * both Size and FreeSpace in bytes.
 */
using System;

namespace LORVIVIO.TechArt.Launcher.Database
{
    public class DbDriveInfo
    {
        #region Properties
        public string DriveLetter { get; set; }

        public Int64 FreeSpace { get; set; }

        public string Model { get; set; }

        public string PartitionName { get; set; }

        public Int64 Size { get; set; }

        public string VolumeName { get; set; }
        #endregion
    }

} // End of namespace
