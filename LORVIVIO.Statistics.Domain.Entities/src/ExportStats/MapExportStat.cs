/*
 * Holds the record of one map export run, read and written by NHibernate through MapExportStatMap.
 * The scalar properties become columns, while MapSections and Platforms are stored as link rows in
 * join tables of their own.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.ExportStats
{
    /// <summary>
    /// One map export run by a user: when and where it ran, on what machine, and the sections and
    /// platforms it exported.
    /// </summary>
    public class MapExportStat : DomainEntityBase
    {
        #region Constructor(s)
        public MapExportStat()
        {
            // Both lists start empty rather than null, so a new record can be filled with Add
            // before it is first saved; on load NHibernate assigns its own collections through the
            // setters.
            this.MapSections = new List<MapSection>();
            this.Platforms = new List<EnumReference<LORVIVIO.Platform.Platform>>();
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual DateTime Start { get; set; }
        /// <summary>
        /// Nullable, unlike Start, so a record can be stored with no end time.
        /// </summary>
        public virtual DateTime? End { get; set; }
        public virtual bool Success { get; set; }
        public virtual string Username { get; set; }
        public virtual string MachineName { get; set; }
        public virtual string ExportType { get; set; }
        public virtual string ToolsVersion { get; set; }
        public virtual bool XGEEnabled { get; set; }
        public virtual bool XGEStandalone { get; set; }
        public virtual int XGEForceCPUCount { get; set; }
        public virtual uint ExportNumber { get; set; }
        public virtual string ProcessorName { get; set; }
        public virtual uint ProcessorCores { get; set; }
        public virtual ulong InstalledMemory { get; set; }
        public virtual ulong PrivateBytesStart { get; set; }
        public virtual ulong PrivateBytesEnd { get; set; }
        /// <summary>
        /// Items are rows of the Platform enum table; linking one writes only a join row, so the
        /// row must already exist.
        /// </summary>
        public virtual IList<EnumReference<LORVIVIO.Platform.Platform>> Platforms { get; set; }
        public virtual IList<MapSection> MapSections { get; set; }
        #endregion // Properties
    } // MapExportStat
} // LORVIVIO.Statistics.Domain.Entities.ExportStats namespace
