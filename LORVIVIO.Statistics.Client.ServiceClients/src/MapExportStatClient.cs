/*
 * Client for the map export statistics service. An export stat is the parent record; map check,
 * section export, section export sub and image build stats hang beneath it and are addressed by
 * its id. Each Create call returns the DTO that ExecuteCommand yields. Each Update call needs the
 * ids of every record on the path down to the one being changed. Every method wraps one Channel
 * call in a lambda run through ExecuteCommand, and three parameterless reads return export users,
 * comparative stats and weekly stats.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.ExportStats;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    public class MapExportStatClient : ClientBaseEx<IMapExportStatService>, IMapExportStatService
    {
        #region Constructor(s)
        public MapExportStatClient()
            : base()
        {
        }

        public MapExportStatClient(Boolean displayMessageBox)
            : base(displayMessageBox)
        {
        }

        /// <summary>
        /// The binding and address are handed to the base with the flag, letting the endpoint be
        /// chosen in code.
        /// </summary>
        public MapExportStatClient(Binding binding, EndpointAddress remoteAddress, Boolean displayMessageBox)
            : base(binding, remoteAddress, displayMessageBox)
        {
        }
        #endregion // Constructor(s)

        #region Public: Functions
        /// <summary>
        /// Unlike the other Create methods, this one returns nothing, so it uses the ExecuteCommand
        /// form without a result and gives the caller no record back.
        /// </summary>
        public void CreateMapNetworkExportStat(MapNetworkExportStatDto dto)
        {
            ExecuteCommand(() =>
                {
                    Channel.CreateMapNetworkExportStat(dto);
                }
            );
        }

        public MapExportStatDto CreateMapExportStat(MapExportStatDto dto)
        {
            return ExecuteCommand(() =>
                {
                    return Channel.CreateMapExportStat(dto);
                }
            );
        }

        public MapExportStatDto UpdateMapExportStat(String statId, MapExportStatDto dto)
        {
            return ExecuteCommand(() =>
                {
                    return Channel.UpdateMapExportStat(statId, dto);
                }
            );
        }
        
        /// <summary>
        /// exportStatId names the parent export stat under which the new map check stat is created.
        /// </summary>
        public MapCheckStatDto CreateMapCheckStat(String exportStatId, MapCheckStatDto dto)
        {
            return ExecuteCommand(() =>
                {
                    return Channel.CreateMapCheckStat(exportStatId, dto);
                }
            );
        }

        public MapCheckStatDto UpdateMapCheckStat(String exportStatId, String mapCheckStatId, MapCheckStatDto dto)
        {
            return ExecuteCommand(() =>
                {
                    return Channel.UpdateMapCheckStat(exportStatId, mapCheckStatId, dto);
                }
            );
        }

        public SectionExportStatDto CreateSectionExportStat(String exportStatId, SectionExportStatDto dto)
        {
            return ExecuteCommand(() =>
                {
                    return Channel.CreateSectionExportStat(exportStatId, dto);
                }
            );
        }

        public SectionExportStatDto UpdateSectionExportStat(String exportStatId, String sectionExportStatId, 
            SectionExportStatDto dto)
        {
            return ExecuteCommand(() =>
                {
                    return Channel.UpdateSectionExportStat(exportStatId, sectionExportStatId, dto);
                }
            );
        }

        /// <summary>
        /// Sub stats sit two levels below the export stat, so both the export stat id and the
        /// section export stat id are needed to address their parent.
        /// </summary>
        public SectionExportSubStatDto CreateSectionExportSubStat(String exportStatId, String sectionExportStatId,
            SectionExportSubStatDto dto)
        {
            return ExecuteCommand(() =>
                {
                    return Channel.CreateSectionExportSubStat(exportStatId, sectionExportStatId, dto);
                }
            );
        }

        /// <summary>
        /// Updating a sub stat takes all three ids, outermost first: export stat, then section
        /// export stat, then the sub stat itself.
        /// </summary>
        public SectionExportSubStatDto UpdateSectionExportSubStat(String exportStatId, String sectionExportStatId,
            String subStatId, SectionExportSubStatDto dto)
        {
            return ExecuteCommand(() =>
                {
                    return Channel.UpdateSectionExportSubStat(exportStatId, sectionExportStatId, subStatId, dto);
                }
            );
        }

        public ImageBuildStatDto CreateImageBuildStat(String exportStatId, ImageBuildStatDto dto)
        {
            return ExecuteCommand(() =>
                {
                    return Channel.CreateImageBuildStat(exportStatId, dto);
                }
            );
        }

        public ImageBuildStatDto UpdateImageBuildStat(String exportStatId, String imageBuildStatId, 
            ImageBuildStatDto dto )
        {
            return ExecuteCommand(() =>
                {
                    return Channel.UpdateImageBuildStat(exportStatId, imageBuildStatId, dto);
                }
            );
        }

        public ExportUserDtos GetAllUsers()
        {
            return ExecuteCommand(() =>
                {
                    return Channel.GetAllUsers();
                }
            );
        }

        /// <summary>
        /// This read and the ones around it take no arguments, so their lambdas capture nothing and
        /// the whole request is the bare Channel call.
        /// </summary>
        public ComparativeExportStatDtos GetComparitiveExportStats()
        {
            return ExecuteCommand(() =>
                {
                    return Channel.GetComparitiveExportStats();
                }
            );
        }

        public WeeklyExportStatDtos GetWeeklyExportStats()
        {
            return ExecuteCommand(() =>
                {
                    return Channel.GetWeeklyExportStats();
                }
            );
        }
        #endregion // Public: Functions
    } // MapExportStatClient
}
