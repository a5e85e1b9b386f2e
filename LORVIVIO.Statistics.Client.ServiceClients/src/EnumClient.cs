using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{
    /// <summary>
    /// Client that is used to talk to the enum service.
    /// </summary>
    public class EnumClient : ClientBaseEx<IEnumService>, IEnumService
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumClient"/> class.
        /// </summary>
        public EnumClient()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumClient"/> class.
        /// </summary>
        /// <param name="displayMessageBox">
        /// A value indicating whether the user should be notified of connection
        /// failures.
        /// </param>
        public EnumClient(bool displayMessageBox)
            : base(displayMessageBox)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Retrieves a list of platform objects.
        /// </summary>
        public List<PlatformDto> GetPlatforms()
        {
            // Lookup enums are returned as concrete Lists.
            return this.ExecuteCommand(() => this.Channel.GetPlatforms());
        }

        /// <summary>
        /// Retrieves a list of build config objects.
        /// </summary>
        public List<BuildConfigDto> GetBuildConfigs()
        {
            // Build configurations go through the same wrapped channel call as the other enum
            // lookups.
            return this.ExecuteCommand(() => this.Channel.GetBuildConfigs());
        }

        /// <summary>
        /// Retrieves a list of game type objects.
        /// </summary>
        public List<GameTypeDto> GetGameTypes()
        {
            // Game types are fetched the same way.
            return this.ExecuteCommand(() => this.Channel.GetGameTypes());
        }

        /// <summary>
        /// Retrieves a list of file types.
        /// </summary>
        public List<FileTypeDto> GetFileTypes()
        {
            // File types are fetched the same way.
            return this.ExecuteCommand(() => this.Channel.GetFileTypes());
        }

        /// <summary>
        /// Retrieves a list of mission attempt result types.
        /// </summary>
        public List<MissionAttemptResultDto> GetMissionAttemptResults()
        {
            // Mission attempt results are fetched the same way.
            return this.ExecuteCommand(() => this.Channel.GetMissionAttemptResults());
        }

        /// <summary>
        /// Retrieves a list of mission categories.
        /// </summary>
        public List<MissionCategoryDto> GetMissionCategories()
        {
            // Mission categories are fetched the same way.
            return this.ExecuteCommand(() => this.Channel.GetMissionCategories());
        }

        /// <summary>
        /// Retrieves a list of clip dictionary categories.
        /// </summary>
        public List<ClipDictionaryCategoryDto> GetClipDictionaryCategories()
        {
            // Clip dictionary categories are fetched the same way.
            return this.ExecuteCommand(() => this.Channel.GetClipDictionaryCategories());
        }
        #endregion
    }
}
