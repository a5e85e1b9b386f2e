// Stand-in for the shortcut menu service of a user's machine (the desktop tool that the tools portal's SyncBuilds
// asks, which is not in the repository): hosts IShortcutMenuService over net.tcp at ShortcutMenuServiceFormat's
// address for this machine (App.config) until the process is stopped, and invokes the shortcut menu items of the
// project's portal configuration (RS_TOOLSROOT/etc/portal.xml, ShortcutMenuItems) by their guid.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Portal;
using LORVIVIO.ShortcutMenu.Common;

namespace ShortcutMenuService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            LogFactory.Initialize();
            IPortalConfig portal = ConfigFactory.CreatePortalConfig(LogFactory.ApplicationLog, ConfigFactory.CreateConfig().Project);
            Uri address = new Uri(String.Format(ConfigurationManager.AppSettings["ShortcutMenuServiceFormat"],
                ConfigurationManager.AppSettings["MachineAddress"]));

            ServiceHost host = new ServiceHost(new ShortcutMenu(portal.ShortcutMenuItems));
            host.AddServiceEndpoint(typeof(IShortcutMenuService), new NetTcpBinding(), address);
            host.Open();
            Console.WriteLine("Shortcut menu service listening at {0}, items: {1}", address,
                String.Join(", ", portal.ShortcutMenuItems.Select(item => item.Name + " " + item.Guid)));
            Thread.Sleep(Timeout.Infinite);
            return (0);
        }
    }

    /// <summary>
    /// The machine's shortcut menu: the portal's shortcut menu items of the project.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ShortcutMenu : IShortcutMenuService
    {
        private readonly IEnumerable<IPortalShortcutMenuItemConfig> m_Items;

        public ShortcutMenu(IEnumerable<IPortalShortcutMenuItemConfig> items)
        {
            m_Items = items;
        }

        /// <summary>
        /// Invoke the item of the guid; false when the menu has no such item.
        /// </summary>
        public bool InvokeShortcutItem(Guid guid)
        {
            IPortalShortcutMenuItemConfig item = m_Items.FirstOrDefault(i => i.Guid == guid);
            if (null == item)
            {
                Console.WriteLine("No shortcut menu item {0}: answered false", guid);
                return (false);
            }
            Console.WriteLine("Invoked shortcut menu item '{0}' ({1})", item.Name, item.Guid);
            return (true);
        }
    }
}
