using System;
using LORVIVIO.Services.Persistence.Data;

namespace LORVIVIO.Services.Statistics.Data.Entities
{
    /// <summary>
    /// An application as the sessions name it: one row for each distinct name, version, project,
    /// tools root and launch location.
    /// </summary>
    public class Application : DomainEntityBase
    {
        #region Properties
        public virtual String ApplicationName { get; set; }

        public virtual String Version { get; set; }

        public virtual String Project { get; set; }

        public virtual String ToolsRoot { get; set; }

        public virtual String LaunchLocation { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Services.Statistics.Data.Entities namespace
