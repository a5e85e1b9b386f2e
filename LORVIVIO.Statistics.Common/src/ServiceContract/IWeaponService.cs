using System;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Weapon service.
    /// </summary>
    [ServiceContract]
    public interface IWeaponService : IGameAssetServiceBase<WeaponDto, WeaponDtos>
    {
    } // IWeaponService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
