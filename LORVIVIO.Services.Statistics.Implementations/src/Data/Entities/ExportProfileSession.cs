/*
 * Entity for an export's profile session. It adds export settings, memory readings, outcome, tools
 * version, platforms and exported files to the base ProfileSession, and its rows are joined to
 * that table.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.Services.Statistics.Data.Entities
{
    /// <summary>
    /// Profile session of an export, with the export's settings, outcome and files.
    /// </summary>
    public class ExportProfileSession : ProfileSession
    {
        #region Properties
        /// <summary>
        /// Members are virtual so NHibernate can proxy them for lazy loading; the files are linked
        /// through a link table, not owned by the session.
        /// </summary>
        public virtual IList<ExportFile> ExportedFiles { get; set; }

        public virtual Boolean IncredibuildEnabled { get; set; }

        public virtual Boolean IncredibuildStandalone { get; set; }

        public virtual Int32 IncredibuildForcedCPUCount { get; set; }

        public virtual IList<LORVIVIO.Platform.Platform> Platforms { get; set; }

        public virtual Int64 PrivateBytesStart { get; set; }

        public virtual Int64 PrivateBytesEnd { get; set; }

        public virtual Boolean Success { get; set; }

        public virtual String ToolsVersion { get; set; }
        #endregion // Properties
    }
} // LORVIVIO.Services.Statistics.Data.Entities namespace
