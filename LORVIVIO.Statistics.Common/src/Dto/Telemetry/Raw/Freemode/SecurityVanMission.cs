using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw.Freemode
{
    /// <summary>
    /// SecurityVan telemetry data.
    /// </summary>
    [DataContract]
    public class SecurityVanMission : AmbientMissionBase
    {
    } // SecurityVanMission
}
