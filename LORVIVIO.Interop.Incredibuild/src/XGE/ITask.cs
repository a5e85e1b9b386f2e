using LORVIVIO.Base.Command;

namespace LORVIVIO.Interop.Incredibuild.XGE
{
    /// <summary>
    /// XGE task: a single task job or a task group, as added to a project.
    /// </summary>
    public interface ITask : ICommandLineTask
    {
    }

} // LORVIVIO.Interop.Incredibuild.XGE namespace
