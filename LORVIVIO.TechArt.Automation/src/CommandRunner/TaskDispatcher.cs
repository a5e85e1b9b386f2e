using System.Xml.Schema;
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
