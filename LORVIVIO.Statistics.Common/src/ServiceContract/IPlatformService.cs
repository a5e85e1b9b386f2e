using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Dto.Enums;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Platform service.
    /// </summary>
    [ServiceContract]
    public interface IPlatformService : IEnumServiceBase<PlatformDto, PlatformDtos>
    {
    } // IPlatformService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
