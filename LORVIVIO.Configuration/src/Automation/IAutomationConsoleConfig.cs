/*
 * Interface giving an automation console its branch name and argument string.
 */
namespace LORVIVIO.Configuration.Automation
{

    /// <summary>
    /// 
    /// </summary>
    public interface IAutomationConsoleConfig
    {
        string BranchName { get; }
        string Arguments { get; }
    } // IAutomationConsoleConfig
} // LORVIVIO.Configuration
