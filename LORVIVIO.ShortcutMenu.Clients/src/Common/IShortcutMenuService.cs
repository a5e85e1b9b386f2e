using System;
using System.ServiceModel;

namespace LORVIVIO.ShortcutMenu.Common
{

    /// <summary>
    /// Service of a machine's shortcut menu: invokes the menu's items on that machine.
    /// </summary>
    [ServiceContract]
    public interface IShortcutMenuService
    {
        /// <summary>
        /// Invoke the shortcut menu item with the given identifier; returns whether an item was
        /// found and invoked.
        /// </summary>
        [OperationContract]
        bool InvokeShortcutItem(Guid guid);
    }

} // LORVIVIO.ShortcutMenu.Common namespace
