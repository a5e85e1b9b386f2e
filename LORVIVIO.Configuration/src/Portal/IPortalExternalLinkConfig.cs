namespace LORVIVIO.Configuration.Portal
{
    using System;

    /// <summary>
    /// 
    /// </summary>
    public interface IPortalExternalLinkConfig
    {
        /// <summary>
        /// 
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 
        /// </summary>
        Uri URI { get; }
    } // IPortalExternalLinkConfig
} // LORVIVIO.Configuration
