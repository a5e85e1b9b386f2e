using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// Provides access to the characters.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CharacterService : GameAssetServiceBase<Character, CharacterDto, CharacterDtos>, ICharacterService
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterService"/> class.
        /// </summary>
        /// <param name="server"></param>
        public CharacterService(IServer server)
            : base(server)
        {
        }
    } // CharacterService
} // LORVIVIO.Statistics.Server.Services
