using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.Enums;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Enum service.
    /// </summary>
    [ServiceContract]
    public interface IEnumService
    {
        #region Methods
        /// <summary>
        /// Retrieves a list of platform objects.
        /// </summary>
        [OperationContract]
        List<PlatformDto> GetPlatforms();

        /// <summary>
        /// Retrieves a list of build config objects.
        /// </summary>
        [OperationContract]
        List<BuildConfigDto> GetBuildConfigs();

        /// <summary>
        /// Retrieves a list of game type objects.
        /// </summary>
        [OperationContract]
        List<GameTypeDto> GetGameTypes();

        /// <summary>
        /// Retrieves a list of file types.
        /// </summary>
        [OperationContract]
        List<FileTypeDto> GetFileTypes();

        /// <summary>
        /// Retrieves a list of mission attempt result types.
        /// </summary>
        [OperationContract]
        List<MissionAttemptResultDto> GetMissionAttemptResults();

        /// <summary>
        /// Retrieves a list of mission categories.
        /// </summary>
        [OperationContract]
        List<MissionCategoryDto> GetMissionCategories();

        /// <summary>
        /// Retrieves a list of clip dictionary categories.
        /// </summary>
        [OperationContract]
        List<ClipDictionaryCategoryDto> GetClipDictionaryCategories();
        #endregion // Methods
    } // IEnumService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
