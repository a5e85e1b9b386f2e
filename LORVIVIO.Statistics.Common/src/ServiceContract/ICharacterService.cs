using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Character service.
    /// </summary>
    [ServiceContract]
    public interface ICharacterService : IGameAssetServiceBase<CharacterDto, CharacterDtos>
    {
    } // ICharacterService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
