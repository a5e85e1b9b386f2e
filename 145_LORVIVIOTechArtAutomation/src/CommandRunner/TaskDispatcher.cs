using System.Xml.Schema;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.TechArt.Automation.Tasks;

namespace LORVIVIO.TechArt.Automation.CommandRunner
{
    /// <summary>
    /// Provides methods for submitting batches of commands.
    /// </summary>
    public static class TaskDispatcher
    {
        #region Private Methods
        #endregion

        #region SubmitJobBatch Method Overloads
        #endregion
    }
}
