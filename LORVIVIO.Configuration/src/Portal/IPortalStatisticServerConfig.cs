namespace LORVIVIO.Configuration.Portal
{
    using System;

    /// <summary>
    /// 
    /// </summary>
    public interface IPortalStatisticServerConfig
    {
        /// <summary>
        /// 
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 
        /// </summary>
        Uri WebHost { get; }
    } // IPortalStatisticServerConfig
} // LORVIVIO.Configuration
