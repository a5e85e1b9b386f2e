using System.Collections.Generic;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.ExportStats
{
    /// <summary>
    /// A map export a user handed to the network export jobs, with the sections it covers.
    /// </summary>
    public class MapNetworkExportStat : DomainEntityBase
    {
        #region Constructor(s)
        public MapNetworkExportStat()
        {
            this.MapSections = new List<MapSection>();
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual string JobId { get; set; }
        public virtual string Username { get; set; }
        public virtual string MachineName { get; set; }
        public virtual string ExportType { get; set; }
        public virtual int JobCreationNumber { get; set; }
        public virtual IList<MapSection> MapSections { get; set; }
        #endregion // Properties
    } // MapNetworkExportStat
} // LORVIVIO.Statistics.Domain.Entities.ExportStats namespace
