/*
 * Runs DeploymentVersionConsumer against a deployment server started in-process from the
 * configuration's default server. It checks creating, reading and ordering tools and game versions
 * over HTTP. xUnit builds a new instance per test, so each test starts its own server in the
 * constructor and stops it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Deployment.Consumers;
using LORVIVIO.Model.Deployment.Game;
using LORVIVIO.Model.Deployment.Tools;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.Deployment;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.DeploymentConsumers
{
    /// <summary>
    /// The deployment version consumer against the stand-in deployment server's deployment
    /// version service (toolsroot's Deployment.xml, 127.0.0.1).
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class DeploymentVersionConsumerTests : IDisposable
    {
        /// <summary>
        /// Holds the handle returned by Start; disposing it in Dispose stops the server.
        /// </summary>
        private readonly IDisposable _running;

        public DeploymentVersionConsumerTests()
        {
            LORVIVIO.Services.Configuration.IServer server = new DeploymentServiceConfig(ToolsRoot.Config).DefaultServer;
            _running = DeploymentServer.Program.Start(server, NullLog.Default);
            // The consumer is given only a host and a port, so the address of the version
            // service's HTTP endpoint is split into those two parts.
            Uri address = server.GetService<LORVIVIO.Deployment.Common.ServiceContract.IDeploymentVersionService>().GetEndpoint(Uri.UriSchemeHttp).Address.Uri;
            HostConfig = new ServiceHostConfig { Address = address.Host, HttpPort = address.Port };
        }

        private ServiceHostConfig HostConfig { get; }

        public void Dispose()
        {
            _running.Dispose();
        }

        /// <summary>
        /// A minimal settings object carrying just the address and port that
        /// DeploymentVersionConsumer is constructed with.
        /// </summary>
        private sealed class ServiceHostConfig : IServiceHostConfig
        {
            public string Address { get; set; }

            public int HttpPort { get; set; }
        }

        [Fact]
        public void ToolsVersionCreatedThroughTheConsumerIsReadBack()
        {
            DeploymentVersionConsumer consumer = new DeploymentVersionConsumer(HostConfig);
            // The version is looked up later by its numbers as strings, "7" and "2". The game
            // major version 40 is the value the per-game query filters on.
            consumer.CreateToolsVersion(new ToolsVersion { MajorVersion = 7, MinorVersion = 2, GameMajorVersion = 40, Notes = "first" });

            ToolsVersion read = consumer.GetToolVersion("7", "2");
            Assert.Equal("first", read.Notes);
            // Single requires that no other tools version for game major 40 exists on the server.
            Assert.Single(consumer.GetAllToolsVersionsForMajorGameVersion("40"));
        }

        [Fact]
        public void FirstUndeployedGameVersionIsTheLowestUndeployedOneAboveTheLatestDeployed()
        {
            DeploymentVersionConsumer consumer = new DeploymentVersionConsumer(HostConfig);
            // Of the four versions, only 2.3 is deployed, so it is the latest deployed one. 2.1
            // lies below it and 3.0 lies above 2.4, which leaves 2.4 as the lowest undeployed
            // version above it.
            consumer.CreateGameVersion(new GameBuildVersion { MajorVersion = 2, MinorVersion = 1 });
            consumer.CreateGameVersion(new GameBuildVersion { MajorVersion = 2, MinorVersion = 3, Deployed = true });
            consumer.CreateGameVersion(new GameBuildVersion { MajorVersion = 3, MinorVersion = 0 });
            consumer.CreateGameVersion(new GameBuildVersion { MajorVersion = 2, MinorVersion = 4 });

            Assert.Equal(3, consumer.GetLatestDeployedGameVersion().MinorVersion);
            GameBuildVersion next = consumer.GetFirstUndeployedGameVersion();
            Assert.Equal(2, next.MajorVersion);
            Assert.Equal(4, next.MinorVersion);
        }

        [Fact]
        public void FirstUndeployedGameVersionIsTheLowestOneWhenNoneIsDeployedYet()
        {
            DeploymentVersionConsumer consumer = new DeploymentVersionConsumer(HostConfig);
            // Every existing game version is deleted first, so that none counts as deployed
            // whatever the server already holds.
            foreach (GameBuildVersion version in consumer.GetAllGameVersions())
                consumer.DeleteGameVersion(version);
            consumer.CreateGameVersion(new GameBuildVersion { MajorVersion = 5, MinorVersion = 2 });
            // 5.1 is created after 5.2 yet is the one returned, so the choice follows version
            // order, not creation order.
            consumer.CreateGameVersion(new GameBuildVersion { MajorVersion = 5, MinorVersion = 1 });

            Assert.Null(consumer.GetLatestDeployedGameVersion());
            GameBuildVersion next = consumer.GetFirstUndeployedGameVersion();
            Assert.Equal(5, next.MajorVersion);
            Assert.Equal(1, next.MinorVersion);
        }
    }
}
