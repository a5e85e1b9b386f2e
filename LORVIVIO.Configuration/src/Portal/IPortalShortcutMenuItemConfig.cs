namespace LORVIVIO.Configuration.Portal
{
    using System;

    /// <summary>
    /// 
    /// </summary>
    public interface IPortalShortcutMenuItemConfig
    {
        /// <summary>
        /// 
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// 
        /// </summary>
        string Name { get; }
    } // IPortalShortcutMenuItemConfig
} // LORVIVIO.Configuration
