/*
 * Exposes cutscene assets as a service by closing the shared game-asset base over the Cutscene
 * entity and its dto types; nothing is overridden, so all behaviour comes from that base.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// One instance serves every call, and calls may run in parallel.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CutsceneService : GameAssetServiceBase<Cutscene, CutsceneDto, CutsceneDtos>, ICutsceneService
    {
        public CutsceneService(IServer server)
            : base(server)
        {
        }
    }
} // LORVIVIO.Statistics.Server.Services
