using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Cutscene service.
    /// </summary>
    [ServiceContract]
    public interface ICutsceneService : IGameAssetServiceBase<CutsceneDto, CutsceneDtos>
    {
    } // ICutsceneService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
