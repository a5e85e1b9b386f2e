/*
 * WCF contract through which map export statistics are recorded and read back. A map export stat
 * is the root record: map check, section and image build stats are created and updated under its
 * identifier, and section sub-stats under both the export and section identifiers. The remaining
 * operations read export users and the comparative and weekly summaries.
 */
using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.ExportStats;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's MapExportStat service.
    /// </summary>
    [ServiceContract]
    public interface IMapExportStatService
    {
        #region Methods
        /// <summary>
        /// Returns nothing, unlike the other create operations here.
        /// </summary>
        [OperationContract]
        void CreateMapNetworkExportStat(MapNetworkExportStatDto dto);

        [OperationContract]
        MapExportStatDto CreateMapExportStat(MapExportStatDto dto);

        /// <summary>
        /// Each update operation names the existing record by identifier and returns a DTO of the
        /// same type.
        /// </summary>
        [OperationContract]
        MapExportStatDto UpdateMapExportStat(String statId, MapExportStatDto dto);

        [OperationContract]
        MapCheckStatDto CreateMapCheckStat(String exportStatId, MapCheckStatDto dto);

        [OperationContract]
        MapCheckStatDto UpdateMapCheckStat(String exportStatId, String mapCheckStatId, MapCheckStatDto dto);

        [OperationContract]
        SectionExportStatDto CreateSectionExportStat(String exportStatId, SectionExportStatDto dto);

        [OperationContract]
        SectionExportStatDto UpdateSectionExportStat(String exportStatId, String sectionExportStatId, SectionExportStatDto dto);

        /// <summary>
        /// Needs both the parent export stat identifier and the section stat identifier.
        /// </summary>
        [OperationContract]
        SectionExportSubStatDto CreateSectionExportSubStat(String exportStatId, String sectionExportStatId, SectionExportSubStatDto dto);

        [OperationContract]
        SectionExportSubStatDto UpdateSectionExportSubStat(String exportStatId, String sectionExportStatId, String subStatId, SectionExportSubStatDto dto);

        [OperationContract]
        ImageBuildStatDto CreateImageBuildStat(String exportStatId, ImageBuildStatDto dto);

        [OperationContract]
        ImageBuildStatDto UpdateImageBuildStat(String exportStatId, String imageBuildStatId, ImageBuildStatDto dto);

        [OperationContract]
        ExportUserDtos GetAllUsers();

        /// <summary>
        /// The summary reads take no arguments.
        /// </summary>
        [OperationContract]
        ComparativeExportStatDtos GetComparitiveExportStats();

        [OperationContract]
        WeeklyExportStatDtos GetWeeklyExportStats();
        #endregion // Methods
    } // IMapExportStatService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
