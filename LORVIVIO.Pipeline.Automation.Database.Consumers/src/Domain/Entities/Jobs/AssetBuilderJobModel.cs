using System.Runtime.Serialization;

namespace LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs
{
    /// <summary>
    /// An asset builder job as the job database stores it.
    /// </summary>
    [DataContract]
    public class AssetBuilderJobModel : JobModel
    {
    } // AssetBuilderJobModel
} // LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs
