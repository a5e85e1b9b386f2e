using System;

namespace LORVIVIO.TechArt.Launcher.Database
{
    /// <summary>
    /// A tools version stored with a session: the latest deployed one or the one synced locally.
    /// </summary>
    public class DbToolsInfo
    {
        #region Properties
        public Int32 MajorVersion { get; set; }

        public Int32 MinorVersion { get; set; }
        #endregion
    }

} // End of namespace
