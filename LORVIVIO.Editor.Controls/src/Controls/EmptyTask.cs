using System.Threading.Tasks;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A task that has already finished, for asynchronous methods that have nothing to do.
    /// </summary>
    internal static class EmptyTask
    {
        #region Properties
        /// <summary>
        /// Gets a task that has already finished.
        /// </summary>
        public static Task CompletedTask
        {
            get { return Task.CompletedTask; }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.EmptyTask {Class}
} // LORVIVIO.Editor.Controls {Namespace}
