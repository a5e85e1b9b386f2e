using System;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Vehicle service.
    /// </summary>
    [ServiceContract]
    public interface IVehicleService : IGameAssetServiceBase<VehicleDto, VehicleDtos>
    {
    } // IVehicleService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
