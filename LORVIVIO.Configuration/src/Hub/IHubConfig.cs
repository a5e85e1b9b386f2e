/*
 * Hub service settings: root URIs, project space key, REST endpoint with its link options, and a
 * read-only password.
 */
namespace LORVIVIO.Configuration.Hub
{
    using System;

    /// <summary>
    /// 
    /// </summary>
    public interface IHubConfig
    {
        Uri MessageCodeRoot { get; }
        Uri ProjectRoot { get; }
        string ProjectSpaceKey { get; }
        Uri ToolsRoot { get; }
        Uri RestService { get; }
        IHubRestServiceOptions RestServiceOptions { get; }
        string ReadOnlyPassword { get; }
    } // IHubConfig
} // LORVIVIO.Configuration
