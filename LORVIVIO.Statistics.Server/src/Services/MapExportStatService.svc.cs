using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using NHibernate.Criterion;
using NHibernate.Transform;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.ExportStats;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.ExportStats;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;
using LORVIVIO.Statistics.Server.Extensions;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// Map export statistics WCF service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MapExportStatService : ServiceBase, IMapExportStatService
    {
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="MapExportStatService"/> class.
        /// </summary>
        /// <param name="server">The server configuration.</param>
        public MapExportStatService(IServer server)
            : base(server)
        {
        }

        #endregion // Constructor

        #region IMapExportStatService Members

        /// <summary>
        /// Adds a new <see cref="MapNetworkExportStat"/> object to the database.
        /// </summary>
        /// <param name="dto">
        /// The <see cref="MapNetworkExportStatDto"/> object that describes the network export stat.
        /// </param>
        public void CreateMapNetworkExportStat(MapNetworkExportStatDto dto)
        {
            // The service runs as one shared instance with concurrent calls, so no per-call state
            // is kept on it. Each call works only through the locator it is given. Nothing is
            // returned, so the caller never learns the new id.
            this.ExecuteCommand(locator => this.CreateMapNetworkExportStatCommand(locator, dto), false);
        }

        /// <summary>
        /// Adds a new <see cref="MapExportStat"/> object to the database.
        /// </summary>
        /// <param name="dto">
        /// The <see cref="MapExportStatDto"/> object that describes the <see cref="MapExportStat"/>
        /// object to add to the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> as it was passed in but with the internal id updated to
        /// reflect the internal id used in the database.
        /// </returns>
        public MapExportStatDto CreateMapExportStat(MapExportStatDto dto)
        {
            // The id assigned on save is written back into the same dto that is returned.
            return this.ExecuteCommand(locator => this.CreateMapExportStatCommand(locator, dto), false);
        }

        /// <summary>
        /// Updates the <see cref="MapExportStat"/> object in the database for the specified stat
        /// with the values in the specified dto.
        /// </summary>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat whose object in the database should be
        /// updated.
        /// </param>
        /// <param name="dto">
        /// The <see cref="MapExportStatDto"/> object that describes the <see cref="MapExportStat"/>
        /// object to update in the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> object as it was passed into this function.
        /// </returns>
        public MapExportStatDto UpdateMapExportStat(String exportStatId, MapExportStatDto dto)
        {
            // Int64.Parse throws FormatException for a non-numeric id and OverflowException for
            // one beyond the Int64 range, both before the command runs.
            return this.ExecuteCommand(locator => this.UpdateMapExportStatCommand(locator, Int64.Parse(exportStatId), dto), false);
        }

        /// <summary>
        /// Adds a new <see cref="MapExportMapCheckStat"/> object to the database that is a child
        /// of the specified map export stat.
        /// </summary>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that should be the owner of the map
        /// check stat.
        /// </param>
        /// <param name="dto">
        /// The <see cref="MapCheckStatDto"/> object that describes the
        /// <see cref="MapExportMapCheckStat"/> object to add to the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> as it was passed in but with the internal id updated to
        /// reflect the internal id used in the database.
        /// </returns>
        public MapCheckStatDto CreateMapCheckStat(String exportStatId, MapCheckStatDto dto)
        {
            // Same parsing rule: a bad id fails before any database access.
            return this.ExecuteCommand(locator => this.CreateMapCheckStatCommand(locator, Int64.Parse(exportStatId), dto), false);
        }

        /// <summary>
        /// Updates the <see cref="MapExportMapCheckStat"/> object in the database for the specified
        /// stat with the values in the specified dto.
        /// </summary>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that the map check stat is a child of.
        /// </param>
        /// <param name="mapCheckStatId">
        /// The unique identifier for the map check stat whose object in the database should be
        /// updated.
        /// </param>
        /// <param name="dto">
        /// The <see cref="MapCheckStatDto"/> object that describes the
        /// <see cref="MapExportMapCheckStat"/> object to update in the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> object as it was passed into this function.
        /// </returns>
        public MapCheckStatDto UpdateMapCheckStat(String exportStatId, String mapCheckStatId, MapCheckStatDto dto)
        {
            // Both ids are parsed before the command runs, so a bad value in either fails the
            // request.
            return this.ExecuteCommand(locator => this.UpdateMapCheckStatCommand(locator, Int64.Parse(exportStatId), Int64.Parse(mapCheckStatId), dto), false);
        }

        /// <summary>
        /// Adds a new <see cref="MapExportSectionExportStat"/> object to the database that is a
        /// child of the specified map export stat.
        /// </summary>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that should be the owner of the section
        /// export stat.
        /// </param>
        /// <param name="dto">
        /// The <see cref="SectionExportStatDto"/> object that describes the section export stat
        /// object to add to the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> as it was passed in but with the internal id updated to
        /// reflect the internal id used in the database.
        /// </returns>
        public SectionExportStatDto CreateSectionExportStat(String exportStatId, SectionExportStatDto dto)
        {
            return this.ExecuteCommand(locator => this.CreateSectionExportStatCommand(locator, Int64.Parse(exportStatId), dto), false);
        }

        /// <summary>
        /// Updates the section export stat object in the database for the specified stat with
        /// the values in the specified dto.
        /// </summary>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that the section export stat is a child of.
        /// </param>
        /// <param name="sectionExportStatId">
        /// The unique identifier for the section export stat whose object in the database should be
        /// updated.
        /// </param>
        /// <param name="dto">
        /// The <see cref="SectionExportStatDto"/> object that describes the section export stat
        /// object to update in the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> object as it was passed into this function.
        /// </returns>
        public SectionExportStatDto UpdateSectionExportStat(String exportStatId, String sectionExportStatId, SectionExportStatDto dto)
        {
            return this.ExecuteCommand(locator => this.UpdateSectionExportStatCommand(locator, Int64.Parse(exportStatId), Int64.Parse(sectionExportStatId), dto), false);
        }

        /// <summary>
        /// Adds a new <see cref="MapExportSectionExportSubStat"/> object to the database that is
        /// a child of the specified section export stat object.
        /// </summary>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that would be the owner of the section
        /// export stat which in turn would be the owner of the section export sub stat.
        /// </param>
        /// <param name="sectionExportStatId">
        /// The unique identifier for the map section export stat that should be the owner of
        /// the new section export sub stat object.
        /// </param>
        /// <param name="dto">
        /// The <see cref="SectionExportSubStatDto"/> object that described the section export sub
        /// stat object to add to the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> as it was passed in but with the internal id set to the
        /// id used in the database.
        /// </returns>
        public SectionExportSubStatDto CreateSectionExportSubStat(String exportStatId, String sectionExportStatId, SectionExportSubStatDto dto)
        {
            // Both ids must parse, and the command checks that both parents exist.
            return this.ExecuteCommand(locator => this.CreateSectionExportSubStatCommand(locator, Int64.Parse(exportStatId), Int64.Parse(sectionExportStatId), dto), false);
        }

        /// <summary>
        /// Updates the section export sub stat object in the database for the specified stat with
        /// the values in the specified dto.
        /// </summary>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat the section export stat is a child of.
        /// </param>
        /// <param name="sectionExportStatId">
        /// The unique identifier for the section export stat the sub stat is a child of.
        /// </param>
        /// <param name="subStatId">
        /// The unique identifier for the section export sub stat whose object in the database
        /// should be updated.
        /// </param>
        /// <param name="dto">
        /// The <see cref="SectionExportSubStatDto"/> object that describes the section export sub
        /// stat object to update in the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> object as it was passed into this function.
        /// </returns>
        public SectionExportSubStatDto UpdateSectionExportSubStat(String exportStatId, String sectionExportStatId, String subStatId, SectionExportSubStatDto dto)
        {
            // All three ids are parsed before the command runs.
            return this.ExecuteCommand(locator => this.UpdateSectionExportSubStatCommand(locator, Int64.Parse(exportStatId), Int64.Parse(sectionExportStatId), Int64.Parse(subStatId), dto), false);
        }

        /// <summary>
        /// Adds a new <see cref="MapExportImageBuildStat"/> object to the database that is a
        /// child of the specified map export stat.
        /// </summary>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that should be the owner of the image
        /// build stat.
        /// </param>
        /// <param name="dto">
        /// The <see cref="ImageBuildStatDto"/> object that describes the image build stat
        /// object to add to the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> as it was passed in but with the internal id updated to
        /// reflect the internal id used in the database.
        /// </returns>
        public ImageBuildStatDto CreateImageBuildStat(String exportStatId, ImageBuildStatDto dto)
        {
            return this.ExecuteCommand(
                locator => this.CreateImageBuildStatCommand(locator, Int64.Parse(exportStatId), dto),
                false);
        }

        /// <summary>
        /// Updates the image build stat object in the database for the specified stat with
        /// the values in the specified dto.
        /// </summary>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that the image build stat is a
        /// child of.
        /// </param>
        /// <param name="imageBuildStatId">
        /// The unique identifier for the image build stat whose object in the database should
        /// be updated.
        /// </param>
        /// <param name="dto">
        /// The <see cref="ImageBuildStatDto"/> object that describes the image build stat
        /// object to update in the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> object as it was passed into this function.
        /// </returns>
        public ImageBuildStatDto UpdateImageBuildStat(String exportStatId, String imageBuildStatId, ImageBuildStatDto dto)
        {
            return this.ExecuteCommand(
                locator => this.UpdateImageBuildStatCommand(locator, Int64.Parse(exportStatId), Int64.Parse(imageBuildStatId), dto),
                false);
        }

        /// <summary>
        /// Returns all users that have made a export that has completed.
        /// </summary>
        /// <returns>All users that have completed exports.</returns>
        public ExportUserDtos GetAllUsers()
        {
            return this.ExecuteCommand(locator => this.GetAllUsersCommand(locator), false);
        }

        /// <summary>
        /// Returns the comparative export stat dtos needed by the export stat management controller.
        /// </summary>
        /// <returns>The comparative export stats.</returns>
        public ComparativeExportStatDtos GetComparitiveExportStats()
        {
            return this.ExecuteCommand(locator => this.GetComparitiveExportStatsCommand(locator), false);
        }

        /// <summary>
        /// Returns the weekly export stat dtos needed by the export stat management controller.
        /// </summary>
        /// <returns>The weekly export stats.</returns>
        public WeeklyExportStatDtos GetWeeklyExportStats()
        {
            return this.ExecuteCommand(locator => this.GetWeeklyExportStatsCommand(locator), false);
        }

        #endregion // IMapExportStatService Members

        #region Commands

        /// <summary>
        /// Adds a new <see cref="MapNetworkExportStat"/> object to the database.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to populate the <see cref="MapNetworkExportStat"/> object.
        /// </param>
        /// <param name="dto">
        /// The <see cref="MapNetworkExportStatDto"/> object that describes the
        /// <see cref="MapNetworkExportStat"/> object to add to the database.
        /// </param>
        private void CreateMapNetworkExportStatCommand(IRepositoryLocator locator, MapNetworkExportStatDto dto)
        {
            // Create the repository export stat and add it to the database but don't set success.
            MapNetworkExportStat exportStat = new MapNetworkExportStat();
            exportStat.JobId = dto.JobId;
            exportStat.Username = dto.Username;
            exportStat.ExportType = dto.ExportType;
            exportStat.MachineName = dto.MachineName;
            exportStat.ExportType = dto.ExportType;
            exportStat.JobCreationNumber = dto.JobCreationNumber;

            // Section names with no matching MapSection are skipped without error, so the stat may
            // end up linked to fewer sections than were sent, or to none.
            foreach (String sectionName in dto.SectionNames)
            {
                DetachedCriteria criteria = DetachedCriteria.For<MapSection>()
                    .Add(Restrictions.Eq("Name", sectionName));
                MapSection section = locator.FindFirst<MapSection>(criteria);
                if (section != null)
                {
                    exportStat.MapSections.Add(section);
                }
            }

            locator.Save(exportStat);
        }

        /// <summary>
        /// Adds a new <see cref="MapExportStat"/> object to the database.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to populate the <see cref="MapExportStat"/> object.
        /// </param>
        /// <param name="dto">
        /// The <see cref="MapExportStatDto"/> object that describes the <see cref="MapExportStat"/>
        /// object to add to the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> as it was passed in but with the internal id updated to
        /// reflect the internal id used in the database.
        /// </returns>
        private MapExportStatDto CreateMapExportStatCommand(IRepositoryLocator locator, MapExportStatDto dto)
        {
            // Create the repository export stat and add it to the database but don't set success.
            MapExportStat exportStat = new MapExportStat();
            exportStat.Start = dto.Start;
            exportStat.Username = dto.Username;
            exportStat.MachineName = dto.MachineName;
            exportStat.ExportType = dto.ExportType;
            exportStat.ToolsVersion = dto.ToolsVersion;
            exportStat.XGEEnabled = dto.XGEEnabled;
            exportStat.XGEStandalone = dto.XGEStandalone;
            exportStat.XGEForceCPUCount = dto.XGEForceCPUCount;
            exportStat.ExportNumber = dto.ExportNumber;
            exportStat.ProcessorName = dto.ProcessorName;
            exportStat.ProcessorCores = dto.ProcessorCores;
            exportStat.InstalledMemory = dto.InstalledMemory;
            // The dto value is cast to UInt64 before storing.
            exportStat.PrivateBytesStart = (UInt64)dto.PrivateBytesStart;

            foreach (LORVIVIO.Platform.Platform platform in dto.Platforms)
            {
                exportStat.Platforms.Add(locator.GetEnumReferenceByValue(platform, true));
            }

            // As for network exports, names that don't match are dropped without error.
            foreach (String sectionName in dto.SectionNames)
            {
                DetachedCriteria criteria = DetachedCriteria.For<MapSection>()
                    .Add(Restrictions.Eq("Name", sectionName));
                MapSection section = locator.FindFirst<MapSection>(criteria);
                if (section != null)
                {
                    exportStat.MapSections.Add(section);
                }
            }

            locator.Save(exportStat);
            // The id exists only after Save, which is why it is copied back here.
            dto.Id = exportStat.Id;
            return dto;
        }

        /// <summary>
        /// Updates the <see cref="MapExportStat"/> object in the database for the specified stat
        /// with the values in the specified dto.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to update the <see cref="MapExportStat"/> object.
        /// </param>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat whose object in the database should be
        /// updated.
        /// </param>
        /// <param name="dto">
        /// The <see cref="MapExportStatDto"/> object that describes the <see cref="MapExportStat"/>
        /// object to update in the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> object as it was passed into this function.
        /// </returns>
        private MapExportStatDto UpdateMapExportStatCommand(IRepositoryLocator locator, long exportStatId, MapExportStatDto dto)
        {
            // Unlike the child updates, a mismatch here throws ArgumentException instead of a
            // WebFaultException with BadRequest. A missing dto id counts as a mismatch.
            if (dto.Id == null || dto.Id != exportStatId)
            {
                throw new ArgumentException("Map export stat id specified in the Uri doesn't match the dto.");
            }

            // The id check comes before the database load, so a mismatched request never hits the
            // database.
            MapExportStat mapExportStat = locator.GetById<MapExportStat>(exportStatId);
            if (mapExportStat == null)
            {
                throw new ArgumentException("Map export stat id specified doesn't exist in the database.");
            }

            // Reset all simple properties first
            mapExportStat.End = dto.End;
            // The end value is cast to ulong the same way the start value is cast on create.
            mapExportStat.PrivateBytesEnd = (ulong)dto.PrivateBytesEnd;
            // Only End, PrivateBytesEnd and Success change on update. Every value set on create
            // stays as it was.
            mapExportStat.Success = dto.Success;
            locator.Update(mapExportStat);
            return dto;
        }

        /// <summary>
        /// Adds a new <see cref="MapExportMapCheckStat"/> object to the database that is a child
        /// of the specified map export stat.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to populate the <see cref="MapExportMapCheckStat"/>
        /// object.
        /// </param>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that should be the owner of the map
        /// check stat.
        /// </param>
        /// <param name="dto">
        /// The <see cref="MapCheckStatDto"/> object that describes the
        /// <see cref="MapExportMapCheckStat"/> object to add to the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> as it was passed in but with the internal id updated to
        /// reflect the internal id used in the database.
        /// </returns>
        private MapCheckStatDto CreateMapCheckStatCommand(IRepositoryLocator locator, long exportStatId, MapCheckStatDto dto)
        {
            // Attempt to load the specified map export stat
            MapExportStat mapExportStat = locator.GetById<MapExportStat>(exportStatId);
            if (mapExportStat == null)
            {
                throw new WebFaultException<String>("Map export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            // Create the map check stat from the dto
            MapExportMapCheckStat mapCheckStat = Mapper.Map<MapCheckStatDto, MapExportMapCheckStat>(dto);
            // Which export stat owns this record comes from the Uri, not from the dto.
            mapCheckStat.MapExportStat = mapExportStat;

            // Save the map check stat
            locator.Save(mapCheckStat);
            // The id is copied back only after Save assigns it.
            dto.Id = mapCheckStat.Id;
            return dto;
        }

        /// <summary>
        /// Updates the <see cref="MapExportMapCheckStat"/> object in the database for the specified
        /// stat with the values in the specified dto.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to populate the <see cref="MapExportMapCheckStat"/>
        /// object.
        /// </param>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that the map check stat is a child of.
        /// </param>
        /// <param name="mapCheckStatId">
        /// The unique identifier for the map check stat whose object in the database should be
        /// updated.
        /// </param>
        /// <param name="dto">
        /// The <see cref="MapCheckStatDto"/> object that describes the
        /// <see cref="MapExportMapCheckStat"/> object to update in the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> object as it was passed into this function.
        /// </returns>
        private MapCheckStatDto UpdateMapCheckStatCommand(IRepositoryLocator locator, long exportStatId, long mapCheckStatId, MapCheckStatDto dto)
        {
            // Attempt to load the specified map export stat
            MapExportStat mapExportStat = locator.GetById<MapExportStat>(exportStatId);
            if (mapExportStat == null)
            {
                throw new WebFaultException<String>("Map export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            // Validate that the id we have has been specified correctly
            if (dto.Id == null || dto.Id != mapCheckStatId)
            {
                throw new WebFaultException<String>("Map check stat id specified in the Uri doesn't match the dto.", HttpStatusCode.BadRequest);
            }

            // Attempt to load the specified map check stat object
            MapExportMapCheckStat mapCheckStat = locator.GetById<MapExportMapCheckStat>(mapCheckStatId);
            if (mapCheckStat == null)
            {
                throw new WebFaultException<String>("Map check stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            // Reset all simple properties first
            mapCheckStat.MapExportStat = mapExportStat;
            mapCheckStat.Start = dto.Start;
            mapCheckStat.End = dto.End;
            mapCheckStat.Success = dto.Success;

            // Save the updated map check stat
            locator.Update(mapCheckStat);
            return dto;
        }

        /// <summary>
        /// Adds a new <see cref="MapExportSectionExportStat"/> object to the database that is a
        /// child of the specified map export stat.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to populate the
        /// <see cref="MapExportSectionExportStat"/> object.
        /// </param>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that should be the owner of the section
        /// export stat.
        /// </param>
        /// <param name="dto">
        /// The <see cref="SectionExportStatDto"/> object that describes the section export stat
        /// object to add to the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> as it was passed in but with the internal id updated to
        /// reflect the internal id used in the database.
        /// </returns>
        private SectionExportStatDto CreateSectionExportStatCommand(IRepositoryLocator locator, long exportStatId, SectionExportStatDto dto)
        {
            // Attempt to load the specified map export stat
            MapExportStat mapExportStat = locator.GetById<MapExportStat>(exportStatId);
            if (mapExportStat == null)
            {
                throw new WebFaultException<String>("Map export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            // Attempt to load the specified map section, if one is specified then add it
            // to the map export stat's list of sections
            MapSection mapSection = GetAssetByIdentifier<MapSection>(locator, dto.MapSectionIdentifier, false);

            // Create the map section export stat from the dto
            MapExportSectionExportStat mapExportSectionExportStat = Mapper.Map<SectionExportStatDto, MapExportSectionExportStat>(dto);
            mapExportSectionExportStat.MapExportStat = mapExportStat;
            mapExportSectionExportStat.MapSection = mapSection;

            if (mapSection != null)
            {
                // The Contains check keeps a section from being listed twice on the parent export.
                // The parent is saved here, before the child stat, only when a section was
                // actually added.
                if (!mapExportStat.MapSections.Contains(mapSection))
                {
                    mapExportStat.MapSections.Add(mapSection);
                    locator.Save(mapExportStat);
                }
            }

            // Save the map section export stat
            locator.Save(mapExportSectionExportStat);
            // The id is copied back after the child is saved.
            dto.Id = mapExportSectionExportStat.Id;
            return dto;
        }

        /// <summary>
        /// Updates the section export stat object in the database for the specified stat with
        /// the values in the specified dto.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to populate the
        /// <see cref="MapExportSectionExportStat"/> object.
        /// </param>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that the section export stat is a child of.
        /// </param>
        /// <param name="sectionExportStatId">
        /// The unique identifier for the section export stat whose object in the database should be
        /// updated.
        /// </param>
        /// <param name="dto">
        /// The <see cref="SectionExportStatDto"/> object that describes the section export stat
        /// object to update in the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> object as it was passed into this function.
        /// </returns>
        private SectionExportStatDto UpdateSectionExportStatCommand(IRepositoryLocator locator, long exportStatId, long sectionExportStatId, SectionExportStatDto dto)
        {
            // Attempt to load the specified map export stat
            MapExportStat mapExportStat = locator.GetById<MapExportStat>(exportStatId);
            if (mapExportStat == null)
            {
                throw new WebFaultException<String>("Map export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            // Validate that the id we have has been specified correctly
            if (dto.Id == null || dto.Id != sectionExportStatId)
            {
                throw new WebFaultException<String>("Section export stat id specified in the Uri doesn't match the dto.", HttpStatusCode.BadRequest);
            }
            
            // Attempt to load the specified map section export stat
            MapExportSectionExportStat exportStat = locator.GetById<MapExportSectionExportStat>(sectionExportStatId);
            if (exportStat == null)
            {
                throw new WebFaultException<String>("Section export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }
            // The same lookup as on create. A missing or unknown identifier clears the section on
            // this stat, but never removes a section from the parent export.
            MapSection mapSection = GetAssetByIdentifier<MapSection>(locator, dto.MapSectionIdentifier, false);

            // The section stat is attached to the Uri's export stat, whichever parent it had
            // before.
            exportStat.MapExportStat = mapExportStat;
            // The parent's section list is not touched here, even when the section changes.
            exportStat.MapSection = mapSection;
            exportStat.Start = dto.Start;
            exportStat.End = dto.End;
            exportStat.Success = dto.Success;

            locator.Update(exportStat);
            return dto;
        }

        /// <summary>
        /// Adds a new <see cref="MapExportSectionExportSubStat"/> object to the database that is
        /// a child of the specified section export stat object.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to populate the
        /// <see cref="MapExportSectionExportSubStat"/> object.
        /// </param>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that would be the owner of the section
        /// export stat which in turn would be the owner of the section export sub stat.
        /// </param>
        /// <param name="sectionExportStatId">
        /// The unique identifier for the map section export stat that should be the owner of
        /// the new section export sub stat object.
        /// </param>
        /// <param name="dto">
        /// The <see cref="SectionExportSubStatDto"/> object that described the section export sub
        /// stat object to add to the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> as it was passed in but with the internal id set to the
        /// id used in the database.
        /// </returns>
        private SectionExportSubStatDto CreateSectionExportSubStatCommand(IRepositoryLocator locator, long exportStatId, long sectionExportStatId,
            SectionExportSubStatDto dto)
        {
            // Both parents must exist before the dto is mapped, and each missing one gives
            // BadRequest. Nothing is written on failure.
            MapExportStat mapExportStat = locator.GetById<MapExportStat>(exportStatId);
            if (mapExportStat == null)
            {
                throw new WebFaultException<String>("Map export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }
            MapExportSectionExportStat mapSectionExportStat = locator.GetById<MapExportSectionExportStat>(sectionExportStatId);
            if (mapSectionExportStat == null)
            {
                throw new WebFaultException<String>("Section export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            // Create the map section export sub stat from the dto
            MapExportSectionExportSubStat mapExportSectionExportSubStat = Mapper.Map<SectionExportSubStatDto, MapExportSectionExportSubStat>(dto);
            mapExportSectionExportSubStat.SectionExportStat = mapSectionExportStat;
            // ExportSubTask is nullable, so .Value throws InvalidOperationException when the dto
            // leaves it unset, and nothing is saved.
            mapExportSectionExportSubStat.ExportSubTask = this.GetEnumReferenceByValue<SectionExportSubTask>(locator, dto.ExportSubTask.Value);

            // Save the map section export sub stat
            locator.Save(mapExportSectionExportSubStat);
            // The id is copied back after Save.
            dto.Id = mapExportSectionExportSubStat.Id;
            return dto;
        }

        /// <summary>
        /// Updates the section export sub stat object in the database for the specified stat with
        /// the values in the specified dto.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to populate the
        /// <see cref="MapExportSectionExportSubStat"/> object.
        /// </param>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat the section export stat is a child of.
        /// </param>
        /// <param name="sectionExportStatId">
        /// The unique identifier for the section export stat the sub stat is a child of.
        /// </param>
        /// <param name="subStatId">
        /// The unique identifier for the section export sub stat whose object in the database
        /// should be updated.
        /// </param>
        /// <param name="dto">
        /// The <see cref="SectionExportSubStatDto"/> object that describes the section export sub
        /// stat object to update in the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> object as it was passed into this function.
        /// </returns>
        private SectionExportSubStatDto UpdateSectionExportSubStatCommand(IRepositoryLocator locator, long exportStatId,
            long sectionExportStatId, long subStatId, SectionExportSubStatDto dto)
        {
            MapExportStat mapExportStat = locator.GetById<MapExportStat>(exportStatId);
            if (mapExportStat == null)
            {
                throw new WebFaultException<String>("Map export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }
            MapExportSectionExportStat mapSectionExportStat = locator.GetById<MapExportSectionExportStat>(sectionExportStatId);
            if (mapSectionExportStat == null)
            {
                throw new WebFaultException<String>("Section export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            // Validate that the id we have has been specified correctly
            if (dto.Id == null || dto.Id != subStatId)
            {
                throw new WebFaultException<String>("Section export sub stat id specified in the Uri doesn't match the dto.", HttpStatusCode.BadRequest);
            }

            // Attempt to load the specified map section export sub stat
            MapExportSectionExportSubStat exportSubStat = locator.GetById<MapExportSectionExportSubStat>(subStatId);
            if (exportSubStat == null)
            {
                throw new WebFaultException<String>("Section export sub stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            // The sub stat is attached to the section stat from the Uri, whichever parent it had
            // before. The export stat id is only checked for existence.
            exportSubStat.SectionExportStat = mapSectionExportStat;
            // As on create, an unset ExportSubTask throws before any field is changed.
            exportSubStat.ExportSubTask = this.GetEnumReferenceByValue<SectionExportSubTask>(locator, dto.ExportSubTask.Value);
            exportSubStat.Start = dto.Start;
            exportSubStat.End = dto.End;
            exportSubStat.Success = dto.Success;
            
            locator.Update(exportSubStat);
            return dto;
        }

        /// <summary>
        /// Adds a new <see cref="MapExportImageBuildStat"/> object to the database that is a
        /// child of the specified map export stat.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to populate the <see cref="MapExportImageBuildStat"/> object.
        /// </param>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that should be the owner of the image
        /// build stat.
        /// </param>
        /// <param name="dto">
        /// The <see cref="ImageBuildStatDto"/> object that describes the image build stat
        /// object to add to the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> as it was passed in but with the internal id updated to
        /// reflect the internal id used in the database.
        /// </returns>
        private ImageBuildStatDto CreateImageBuildStatCommand(IRepositoryLocator locator, long exportStatId, ImageBuildStatDto dto)
        {
            // Attempt to load the specified map export stat
            MapExportStat mapExportStat = locator.GetById<MapExportStat>(exportStatId);
            if (mapExportStat == null)
            {
                throw new WebFaultException<String>("Map export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            ICollection<MapSection> mapSection = new List<MapSection>();
            // Identifiers that resolve to no section are skipped, so the build stat keeps only the
            // sections found.
            foreach (String id in dto.MapSectionIdentifiers)
            {
                MapSection section = GetAssetByIdentifier<MapSection>(locator, id, false);
                if (section != null)
                {
                    mapSection.Add(section);
                }
            }


            // Create the map export image build stat from the dto
            MapExportImageBuildStat imageBuildStat = Mapper.Map<ImageBuildStatDto, MapExportImageBuildStat>(dto);
            imageBuildStat.MapExportStat = mapExportStat;
            // Sections are resolved before mapping, so a failed parent lookup leaves nothing half
            // built.
            imageBuildStat.MapSections.AddRange(mapSection);

            // Save the image build stat
            locator.Save(imageBuildStat);
            // The id is copied back after Save.
            dto.Id = imageBuildStat.Id;
            return dto;
        }

        /// <summary>
        /// Updates the image build stat object in the database for the specified stat with
        /// the values in the specified dto.
        /// </summary>
        /// <param name="locator">
        /// The repository locator to use to populate the <see cref="MapExportImageBuildStat"/> object.
        /// </param>
        /// <param name="exportStatId">
        /// The unique identifier for the map export stat that the image build stat is a
        /// child of.
        /// </param>
        /// <param name="imageBuildStatId">
        /// The unique identifier for the image build stat whose object in the database should
        /// be updated.
        /// </param>
        /// <param name="dto">
        /// The <see cref="ImageBuildStatDto"/> object that describes the image build stat
        /// object to update in the database.
        /// </param>
        /// <returns>
        /// The <paramref name="dto"/> object as it was passed into this function.
        /// </returns>
        private ImageBuildStatDto UpdateImageBuildStatCommand(IRepositoryLocator locator, long exportStatId, long imageBuildStatId, ImageBuildStatDto dto)
        {
            // Attempt to load the specified map export stat
            MapExportStat mapExportStat = locator.GetById<MapExportStat>(exportStatId);
            if (mapExportStat == null)
            {
                throw new WebFaultException<String>("Map export stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            // Validate that the id we have has been specified correctly
            if (dto.Id == null || dto.Id != imageBuildStatId)
            {
                throw new WebFaultException<String>("Image build stat id specified in the Uri doesn't match the dto.", HttpStatusCode.BadRequest);
            }

            // Attempt to load the specified image build stat object
            MapExportImageBuildStat imageBuildStat = locator.GetById<MapExportImageBuildStat>(imageBuildStatId);
            if (imageBuildStat == null)
            {
                throw new WebFaultException<String>("Image build stat id specified doesn't exist in the database.", HttpStatusCode.BadRequest);
            }

            // Validate all of the sections that have been set on the object
            ICollection<MapSection> mapSections = new List<MapSection>();
            // Unknown identifiers are dropped here too. The new set therefore holds only sections
            // that exist.
            foreach (String id in dto.MapSectionIdentifiers)
            {
                MapSection section = GetAssetByIdentifier<MapSection>(locator, id, false);
                if (section != null)
                {
                    mapSections.Add(section);
                }
            }

            // Work out the added and removed ones
            IList<MapSection> added = mapSections.Except(imageBuildStat.MapSections).ToList();
            IList<MapSection> removed = imageBuildStat.MapSections.Except(mapSections).ToList();

            // Removals are applied before additions, and both lists were built before the
            // collection changed, so changing it cannot disturb the comparison.
            imageBuildStat.MapSections.RemoveRange(removed);
            imageBuildStat.MapSections.AddRange(added);

            // The build stat is attached to the Uri's export stat, whichever parent it had before.
            imageBuildStat.MapExportStat = mapExportStat;
            imageBuildStat.Start = dto.Start;
            imageBuildStat.End = dto.End;
            imageBuildStat.Success = dto.Success;

            // Save the updated image build stat
            locator.Update(imageBuildStat);
            return dto;
        }

        /// <summary>
        /// Returns all users that have made a export that has completed.
        /// </summary>
        /// <param name="locator">Repository locator.</param>
        /// <returns>All users that have completed exports.</returns>
        private ExportUserDtos GetAllUsersCommand(IRepositoryLocator locator)
        {
            // Grouping on Username makes each user appear once. Only exports with End set count,
            // so ones still running are left out. AliasToBean fills just Username on otherwise
            // empty MapExportStat objects, and those objects are used only to read the name.
            DetachedCriteria criteria = DetachedCriteria.For<MapExportStat>()
                .Add(Restrictions.IsNotNull("End"))
                .SetProjection(
                    Projections.ProjectionList()
                        .Add(Projections.Property("Username"), "Username")
                        .Add(Projections.GroupProperty("Username")))
                .SetResultTransformer(Transformers.AliasToBean(typeof(MapExportStat)));

            // The ascending order on Username carries through to the returned list.
            IEnumerable<MapExportStat> usersFound = locator.FindAll<MapExportStat>(criteria, Order.Asc("Username"));
            ExportUserDtos dtos = new ExportUserDtos();
            dtos.Items.AddRange(usersFound.Select(item => item.Username));
            return dtos;
        }

        /// <summary>
        /// Returns the comparative export stat dtos needed by the export stat management controller.
        /// </summary>
        /// <param name="locator">Repository locator.</param>
        /// <returns>The comparative export stats.</returns>
        private ComparativeExportStatDtos GetComparitiveExportStatsCommand(IRepositoryLocator locator)
        {
            // Only successful exports of type 'Everything' are counted. The inner joins drop any
            // export that lacks a section export stat, an image build stat or a known section. An
            // export with several section stats and several build stats gives one row per pair.
            // The inner query keeps each user's newest export of each section, and the outer GROUP BY
            // then reduces this to one row per user and section. All three times are whole seconds
            // taken from TIMESTAMPDIFF, and a time is NULL when its End is NULL.
            String sql = @"SELECT * FROM
                (
		                SELECT e.Username, e.`Start` AS ExportDate, s.`Name` AS SectionName,
				                TIMESTAMPDIFF(SECOND, se.`Start`, se.`End`) AS ExportTime,
				                TIMESTAMPDIFF(SECOND, b.`Start`, b.`End`) AS BuildTime,
				                TIMESTAMPDIFF(SECOND, e.`Start`, e.`End`) AS TotalTime
		                FROM MapExportStat e
		                INNER JOIN MapExportSectionExportStat se ON e.Id=se.MapExportStatId
		                INNER JOIN MapExportImageBuildstat b ON e.Id=b.MapExportStatId
		                INNER JOIN MapSection as s ON se.MapSectionId=s.Id
		                WHERE e.Success=true AND e.ExportType='Everything'
		                AND e.`Start`=(SELECT MAX(n.`Start`) FROM MapExportStat n
				                INNER JOIN MapExportSectionExportStat nse ON n.Id=nse.MapExportStatId
				                INNER JOIN MapExportImageBuildstat nb ON n.Id=nb.MapExportStatId
				                WHERE n.Success=true AND n.ExportType='Everything' AND n.Username=e.Username AND nse.MapSectionId=se.MapSectionId)
		                ORDER BY e.Username, e.`Start` DESC
                ) AS temp
                GROUP BY Username, SectionName";

            NHibernate.ISQLQuery query = locator.CreateUnmanagedSQLQuery(sql);
            // AliasToBean matches result columns to properties by alias, so every alias in the SQL
            // must match a ComparativeUserSectionStat property name.
            query.SetResultTransformer(Transformers.AliasToBean(typeof(ComparativeUserSectionStat)));
            IList<ComparativeUserSectionStat> result = query.List<ComparativeUserSectionStat>();

            ComparativeExportStatDtos dtos = new ComparativeExportStatDtos();
            foreach (ComparativeUserSectionStat item in result)
            {
                ComparativeExportStatDto dto = new ComparativeExportStatDto
                {
                    Username = item.Username,
                    SectionName = item.SectionName,
                    ExportTime = item.ExportTime.HasValue ? (TimeSpan?)new TimeSpan(0, 0, (int)item.ExportTime.Value) : null,
                    BuildTime = item.BuildTime.HasValue ? (TimeSpan?)new TimeSpan(0, 0, (int)item.BuildTime.Value) : null,
                    TotalTime = item.TotalTime.HasValue ? (TimeSpan?)new TimeSpan(0, 0, (int)item.TotalTime.Value) : null,
                    ExportDate = item.ExportDate,
                };
                dtos.Items.Add(dto);
            }

            return dtos;
        }

        /// <summary>
        /// Returns the weekly export stat dtos needed by the export stat management controller.
        /// </summary>
        /// <param name="locator">Repository locator.</param>
        /// <returns>The weekly export stats.</returns>
        private WeeklyExportStatDtos GetWeeklyExportStatsCommand(IRepositoryLocator locator)
        {
            // StartOfWeek moves each start back to its Monday. WEEKDAY counts Monday as 0, so a
            // Thursday start (WEEKDAY 3) goes back three days. YEARWEEK mode 1 also starts weeks on
            // Monday and numbers them with their year, so both group exports into the same weeks.
            // The average is of the whole export time from e.Start to e.End, not of the section's
            // own time. Exports still running (End NULL) are left out.
            String sql = @"SELECT
                    sect.Name AS SectionName,
                    AVG(TIMESTAMPDIFF(SECOND, e.`Start`, e.`End`)) AS AverageExportTime,
                    DATE(DATE_SUB(e.`Start`, INTERVAL WEEKDAY(e.`Start`) DAY)) AS StartOfWeek
                FROM mapexportstat e
                INNER JOIN mapexportsectionexportstat s on e.Id=s.MapExportStatId
                INNER JOIN mapsection sect on s.MapSectionId = sect.Id
                WHERE e.`End` IS NOT NULL
                GROUP BY YEARWEEK(e.`Start`, 1), s.MapSectionId
                ORDER BY StartOfWeek DESC, SectionName ASC";

            NHibernate.ISQLQuery query = locator.CreateUnmanagedSQLQuery(sql);
            // The aliases SectionName, AverageExportTime and StartOfWeek must match the
            // WeeklySectionStat properties, including their types.
            query.SetResultTransformer(Transformers.AliasToBean(typeof(WeeklySectionStat)));
            IList<WeeklySectionStat> result = query.List<WeeklySectionStat>();

            WeeklyExportStatDtos dtos = new WeeklyExportStatDtos();
            // Rows arrive newest week first, so each week's dto is added to Items the first time
            // its week appears. The dictionary only finds that dto again, and Items keeps the
            // query's order: weeks descending, sections by name within each week.
            IDictionary<DateTime, WeeklyExportStatDto> dict = new Dictionary<DateTime, WeeklyExportStatDto>();
            foreach (WeeklySectionStat item in result)
            {
                // A new week gets a dto the first time it appears, so every later row for that
                // week adds to the same dto.
                if (!dict.ContainsKey(item.StartOfWeek))
                {
                    WeeklyExportStatDto dto = new WeeklyExportStatDto(item.StartOfWeek);
                    dtos.Items.Add(dto);
                    dict[item.StartOfWeek] = dto;
                }

                WeeklyExportStatDto weeklyDto = dict[item.StartOfWeek];
                // MySQL's AVG of whole seconds comes back as decimal, so it is narrowed to double
                // here. For example, exports of 100 s and 101 s average 100.5.
                weeklyDto.SectionStats.Add(new WeeklySectionExportStatDto(item.SectionName, (double)item.AverageExportTime));
            }

            return dtos;
        }
        #endregion // Commands

        #region Private classes
        /// <summary>
        /// Stores database records for a comparative section report defined in
        /// <see cref="MapExportStatService.GetComparitiveExportStats"/>.
        /// </summary>
        private class ComparativeUserSectionStat
        {
            /// <summary>
            /// Gets or sets the username of the person that ran the export.
            /// </summary>
            public String Username { get; set; }

            /// <summary>
            /// Gets or sets the section name.
            /// </summary>
            public String SectionName { get; set; }

            /// <summary>
            /// Gets or sets the export date.
            /// </summary>
            public DateTime ExportDate { get; set; }

            /// <summary>
            /// Gets or sets the section export time in seconds.
            /// </summary>
            public Nullable<Int64> ExportTime { get; set; }

            /// <summary>
            /// Gets or sets the section build time in seconds.
            /// </summary>
            public Nullable<Int64> BuildTime { get; set; }

            /// <summary>
            /// Gets or sets the total time in seconds.
            /// </summary>
            public Nullable<Int64> TotalTime { get; set; }
        } // ComparativeUserSectionStat

        /// <summary>
        /// Stores database records for a weekly statistics report defined in
        /// <see cref="MapExportStatService.GetWeeklyExportStats"/>.
        /// </summary>
        private class WeeklySectionStat
        {
            /// <summary>
            /// Gets or sets the section name.
            /// </summary>
            public String SectionName { get; set; }

            /// <summary>
            /// Gets or sets the average export time for this section.
            /// </summary>
            public decimal AverageExportTime { get; set; }

            /// <summary>
            /// Gets or sets the start of the week these export stats are for.
            /// </summary>
            public DateTime StartOfWeek { get; set; }
        } // WeeklySectionStat
        #endregion // Private classes
    } // MapExportStatService
}
