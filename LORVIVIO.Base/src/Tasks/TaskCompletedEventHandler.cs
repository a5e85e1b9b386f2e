/*
 * Handler signature for ITask.OnTaskCompleted, raised when a task finishes.
 */
namespace LORVIVIO.Base.Tasks
{
    public delegate void TaskCompletedEventHandler(object sender, TaskCompletedEventArgs e);
}
