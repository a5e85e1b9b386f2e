namespace LORVIVIO.Configuration.Automation
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// 
    /// </summary>
    public interface IAutomationServiceConfig
    {
        /// <summary>
        /// 
        /// </summary>
        string ServiceType { get; }

        /// <summary>
        /// 
        /// </summary>
        IStudio Studio { get; }

        /// <summary>
        /// 
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// 
        /// </summary>
        bool Visible { get; }

        /// <summary>
        /// 
        /// </summary>
        string ServerHost { get; }

        /// <summary>
        /// 
        /// </summary>
        bool DBPollingDisabled { get; }
        
        /// <summary>
        /// 
        /// </summary>
        IEnumerable<IAutomationServiceViewConfig> Views { get; }

        /// <summary>
        /// 
        /// </summary>
        IAutomationConsoleConfig Console { get; }

        /// <summary>
        /// 
        /// </summary>
        IDictionary<string, Guid> TaskIds { get; }

        /// <summary>
        /// 
        /// </summary>
        IDictionary<string, bool> DownloadOptions { get; }

        /// <summary>
        /// 
        /// </summary>
        BitmapSource Icon { get; }

        /// <summary>
        /// 
        /// </summary>
        string AutomationClientConfig { get; }

        /// <summary>
        /// 
        /// </summary>
        string DashboardUrl { get; }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        string GetDashboardViewLogUrl(Guid jobId);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns></returns>
        string GetDashboardDownloadLogUrl(Guid jobId, string logFilename = "job.ulog");
    } // IAutomationServiceConfig
} // LORVIVIO.Configuration
