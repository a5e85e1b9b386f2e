/*
 * Exposes the stored weapons as a service. The class adds no operations of its own: it fixes the
 * base's entity and DTO types to the weapon ones and hands the server on to the base.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using AutoMapper;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Statistics;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using NHibernate.Criterion;
using NHibernate.Linq;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// One instance answers every call, and calls may run at once. Any state this class or its base
    /// keeps is therefore shared between concurrent requests and must stand up to that.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WeaponService : GameAssetServiceBase<LORVIVIO.Statistics.Domain.Entities.GameAssets.Weapon, WeaponDto, WeaponDtos>, IWeaponService, IGameAssetServiceBase<WeaponDto, WeaponDtos>
    {
        /// <summary>
        /// All listing and lookup behaviour comes from the game-asset base, typed on the Weapon
        /// entity and its DTOs.
        /// </summary>
        public WeaponService(LORVIVIO.Statistics.Common.Config.IServer server)
            : base(server)
        {            
        }
    }
}
