using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's RadioStation service.
    /// </summary>
    [ServiceContract]
    public interface IRadioStationService : IGameAssetServiceBase<RadioStationDto, RadioStationDtos>
    {
    } // IRadioStationService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
