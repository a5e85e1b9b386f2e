/*
 * Runs the deployment admin and query clients against a deployment server started in-process for
 * each test, and checks their contract metadata against the server-side contracts. The constructor
 * starts the server on the default server read from the test configuration, and Dispose stops it.
 * Both clients in the round-trip test talk to that same server over net.tcp, so what the admin
 * client writes is what the query client reads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.Deployment;
using LORVIVIO.Services.Deployment.Clients;
using LORVIVIO.Services.Deployment.Contracts.DataContracts.Tools;
using LORVIVIO.Tests.Configuration;
using Xunit;
using ClientContracts = LORVIVIO.Services.Deployment.Contracts.ServiceContracts;

namespace LORVIVIO.Tests.DeploymentClients
{
    /// <summary>
    /// The deployment clients against the stand-in deployment server, hosted on the default
    /// server of toolsroot's Deployment.xml (127.0.0.1).
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class DeploymentClientTests : IDisposable
    {
        /// <summary>
        /// One configuration object is used both to start the server and to point the clients at
        /// it, so server and clients agree on addresses.
        /// </summary>
        private readonly IServer _server = new DeploymentServiceConfig(ToolsRoot.Config).DefaultServer;

        private readonly IDisposable _running;

        public DeploymentClientTests()
        {
            // The returned handle owns the running server, and disposing it in Dispose stops it,
            // so each test runs against a server of its own start.
            _running = DeploymentServer.Program.Start(_server, NullLog.Default);
        }

        public void Dispose()
        {
            _running.Dispose();
        }

        [Fact]
        public void ToolsVersionCreatedThroughTheAdminClientIsReadBackThroughTheQueryClient()
        {
            using (DeploymentAdminClient admin = new DeploymentAdminClient(_server, Uri.UriSchemeNetTcp, NullLog.Default))
            using (DeploymentQueryClient query = new DeploymentQueryClient(_server, Uri.UriSchemeNetTcp, NullLog.Default))
            {
                // Created as deployed on branch dev, which is what lets
                // GetLatestDeployedToolsVersion find it below.
                admin.CreateToolsVersion(new ToolsBuildVersion { Branch = "dev", MajorVersion = 12, MinorVersion = 4, Deployed = true }, "builder");

                // The query takes the major and minor numbers as strings.
                ToolsBuildVersion read = query.GetToolVersion("12", "4", "dev");
                Assert.Equal("dev", read.Branch);
                Assert.True(read.Deployed);
                Assert.Equal(12, query.GetLatestDeployedToolsVersion("dev").MajorVersion);

                // A refused call reaches the caller as a ServiceException naming the server.
                ServiceException refused = Assert.Throws<ServiceException>(() =>
                    admin.UpdateToolsVersion(new ToolsBuildVersion { Branch = "dev", MajorVersion = 99 }, "builder"));
                Assert.Equal("local", refused.ServerName);
                Assert.IsAssignableFrom<FaultException>(refused.InnerException);
            }
        }

        [Fact]
        public void ClientContractsUseTheXmlNamespacesOfTheServiceContracts()
        {
            AssertSameNamespace(typeof(ClientContracts.IDeploymentAdminService), typeof(ClientContracts.Server.IDeploymentAdminService));
            AssertSameNamespace(typeof(ClientContracts.IDeploymentQueryService), typeof(ClientContracts.Server.IDeploymentQueryService));
            AssertSameNamespace(typeof(ClientContracts.IDeploymentMinimalQueryService), typeof(ClientContracts.Server.IDeploymentMinimalQueryService));
            AssertSameNamespace(typeof(ClientContracts.IDeploymentCachedQueryService), typeof(ClientContracts.Server.IDeploymentCachedQueryService));
        }

        [Fact]
        public void EveryMethodOfTheMinimalQueryServiceContractIsAnOperation()
        {
            Type contract = typeof(ClientContracts.Server.IDeploymentMinimalQueryService);
            ContractDescription description = ContractDescription.GetContract(contract);
            // GetContract includes only methods marked as operations, so any unmarked method makes
            // Find return null. Type.GetMethods on an interface lists only the methods it declares
            // itself.
            foreach (MethodInfo method in contract.GetMethods())
                Assert.NotNull(description.Operations.Find(method.Name));
        }

        /// <summary>
        /// The client's asynchronous operations take their actions from the client contract; they
        /// reach the service only when its namespace and name are the service contract's.
        /// </summary>
        private static void AssertSameNamespace(Type client, Type server)
        {
            ServiceContractAttribute clientContract = (ServiceContractAttribute)Attribute.GetCustomAttribute(client, typeof(ServiceContractAttribute));
            ServiceContractAttribute serverContract = (ServiceContractAttribute)Attribute.GetCustomAttribute(server, typeof(ServiceContractAttribute));
            // The type names are compared as well, since a contract's default name is its type
            // name.
            Assert.Equal(serverContract.Namespace, clientContract.Namespace);
            Assert.Equal(server.Name, client.Name);
        }
    }
}
