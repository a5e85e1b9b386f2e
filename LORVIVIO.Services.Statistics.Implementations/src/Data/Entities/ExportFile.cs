using System;
using LORVIVIO.Services.Persistence.Data;

namespace LORVIVIO.Services.Statistics.Data.Entities
{
    /// <summary>
    /// A file that exports wrote, by its full lower-case path; shared by every export of it.
    /// </summary>
    public class ExportFile : DomainEntityBase
    {
        #region Properties
        public virtual String Filepath { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Services.Statistics.Data.Entities namespace
