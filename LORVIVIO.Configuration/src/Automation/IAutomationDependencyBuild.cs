using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Configuration.Automation
{
    /// <summary>
    /// 
    /// </summary>
    [TypeScriptInterface]
    public interface IAutomationDependencyBuild
    {
        /// <summary>
        /// 
        /// </summary>
        string WebAlias { get; }

        /// <summary>
        /// 
        /// </summary>
        int WarnLimitMinutes { get; }

        /// <summary>
        /// 
        /// </summary>
        int CriticalLimitMinutes { get; }
    } // IAutomationDependencyBuild
} // LORVIVIO.Configuration
