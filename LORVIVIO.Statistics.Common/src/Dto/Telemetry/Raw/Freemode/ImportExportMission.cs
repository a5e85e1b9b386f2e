using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw.Freemode
{
    /// <summary>
    /// ImportExport telemetry data.
    /// </summary>
    [DataContract]
    public class ImportExportMission : AmbientMissionBase
    {
    } // ImportExportMission
}
