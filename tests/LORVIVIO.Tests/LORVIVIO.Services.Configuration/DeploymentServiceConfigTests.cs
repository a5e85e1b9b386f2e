/*
 * Checks the deployment service configuration read from the test tools root. One test covers the
 * default server's admin service endpoint: its address, its net.tcp binding and its debug
 * behaviour. The other checks that a service host built through the configuration host factory
 * keeps the base addresses it is given. DeploymentHostFactory exists only to make the factory's
 * protected CreateServiceHost callable from the test.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.Deployment;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Tests.Configuration;
using Xunit;
using ServerContracts = LORVIVIO.Services.Deployment.Contracts.ServiceContracts.Server;

namespace LORVIVIO.Tests.ServicesConfiguration
{
    [Collection("RS_TOOLSROOT")]
    public class DeploymentServiceConfigTests
    {
        [Fact]
        public void EndpointsTakeTheServerEnvironmentAndTheConfiguredBindings()
        {
            IDatabaseServer server = new DeploymentServiceConfig(ToolsRoot.Config).DefaultServer;
            ServiceEndpoint endpoint = server.GetService<ServerContracts.IDeploymentAdminService>().GetEndpoint(Uri.UriSchemeNetTcp);

            // The scheme, host, port and path of the address all come from the server entry in the
            // test configuration.
            Assert.Equal("net.tcp://127.0.0.1:18090/Deployment/DeploymentAdminService", endpoint.Address.Uri.ToString());
            NetTcpBinding binding = Assert.IsType<NetTcpBinding>(endpoint.Binding);
            // 20971520 bytes is 20 MiB (20 × 1024 × 1024).
            Assert.Equal(20971520, binding.MaxReceivedMessageSize);
            Assert.Equal(SecurityMode.None, binding.Security.Mode);
            // Assert.Single requires exactly one ServiceDebugBehavior among the service's
            // configured behaviours.
            Assert.Single(server.GetService<ServerContracts.IDeploymentAdminService>().ServiceBehaviours.OfType<ServiceDebugBehavior>());
        }

        private sealed class DeploymentHostFactory : ConfigServiceHostFactory<IDatabaseServer>
        {
            public DeploymentHostFactory(IDatabaseServer server)
                : base(server)
            {
            }

            public ServiceHost Create(Type serviceType, params Uri[] baseAddresses)
            {
                // CreateServiceHost is protected on the base factory, so this wrapper is how the
                // test reaches it.
                return this.CreateServiceHost(serviceType, baseAddresses);
            }
        }

        [Fact]
        public void FactoryHostKeepsTheBaseAddressesTheHostingGives()
        {
            IDatabaseServer server = new DeploymentServiceConfig(ToolsRoot.Config).DefaultServer;
            Uri baseAddress = new Uri("http://127.0.0.1:18091/Deployment/");

            ServiceHost host = new DeploymentHostFactory(server).Create(typeof(DeploymentServer.DeploymentAdminService), baseAddress);

            // The host must list exactly the one base address passed in, with none added or
            // dropped.
            Assert.Equal(new[] { baseAddress }, host.BaseAddresses);
        }
    }
}
