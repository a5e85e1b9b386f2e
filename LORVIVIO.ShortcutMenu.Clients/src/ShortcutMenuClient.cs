/*
 * Wraps a WCF client channel so callers can ask a remote shortcut menu service to invoke an item
 * by its Guid.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.ShortcutMenu.Common;

namespace LORVIVIO.ShortcutMenu.Clients
{

    public class ShortcutMenuClient : ClientBase<IShortcutMenuService>
    {
        public ShortcutMenuClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {

        }

        public bool InvokeShortcutItem(Guid guid)
        {
            // The remote service's boolean reply is returned unchanged.
            return Channel.InvokeShortcutItem(guid);
        }
    }
}
