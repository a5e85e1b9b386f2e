/*
 * Hosts a one-item shortcut menu service in-process on a free local port and checks that
 * ShortcutMenuClient invokes it over net.tcp. The client must get true for the known item and
 * false for any other Guid, with every call recorded in order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using LORVIVIO.ShortcutMenu.Clients;
using LORVIVIO.ShortcutMenu.Common;
using Xunit;

namespace LORVIVIO.Tests.ShortcutMenu
{
    public class ShortcutMenuClientTests
    {
        /// <summary>
        /// A machine's shortcut menu with one item.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private sealed class ShortcutMenu : IShortcutMenuService
        {
            /// <summary>
            /// The value is random for each run, and only this value makes InvokeShortcutItem
            /// return true.
            /// </summary>
            public static readonly Guid Item = Guid.NewGuid();

            /// <summary>
            /// Every call is recorded, whether the item is known or not, so the test can check both
            /// the calls and their order.
            /// </summary>
            public List<Guid> Invoked { get; } = new List<Guid>();

            public bool InvokeShortcutItem(Guid guid)
            {
                Invoked.Add(guid);
                return guid == Item;
            }
        }

        [Fact]
        public void InvokesTheItemOnTheMachinesShortcutMenuService()
        {
            // Binding to port 0 lets the system choose a free port, which is read back and
            // released for the service host to take.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The portal's binding is NetTcpBinding with its defaults.
            EndpointAddress address = new EndpointAddress(String.Format("net.tcp://127.0.0.1:{0}/ShortcutMenu", port));
            ShortcutMenu menu = new ShortcutMenu();
            // Passing an instance to ServiceHost requires InstanceContextMode.Single, which the
            // attribute on ShortcutMenu sets. That one object then handles every call, so Invoked
            // holds all of them.
            ServiceHost host = new ServiceHost(menu);
            host.AddServiceEndpoint(typeof(IShortcutMenuService), new NetTcpBinding(), address.Uri);
            host.Open();
            try
            {
                ShortcutMenuClient client = new ShortcutMenuClient(new NetTcpBinding(), address);
                Assert.True(client.InvokeShortcutItem(ShortcutMenu.Item));
                Assert.False(client.InvokeShortcutItem(Guid.Empty));
                client.Close();
                // The calls are request-reply and each one returned before the next was sent, so
                // the list is in call order.
                Assert.Equal(new[] { ShortcutMenu.Item, Guid.Empty }, menu.Invoked);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
