/*
 * Tests for how the profile stat service replaces its list of definitions. OnService hosts the
 * service on a free port over the shared database, hands the test a channel and closes the host
 * when the test ends. Each test uses random ids so that definitions left by earlier runs do not
 * match its filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Server.Services;
using Xunit;

namespace LORVIVIO.Tests.StatsServer
{
    /// <summary>
    /// The profile stat definitions kept by the server, over the MariaDB database of the
    /// toolsroot's "iis" statistics server.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ProfileStatServiceTests
    {
        [Fact]
        public void DefinitionsNoLongerSentAreDeactivatedAndResentOnesUpdated()
        {
            OnService(service =>
            {
                // The upper bound of Next is exclusive, so first is at most int.MaxValue - 2 and
                // first + 1 cannot overflow.
                int first = new Random().Next(1, int.MaxValue - 1);
                service.UpdateDefinitions(new List<ProfileStatDefinitionDto>
                {
                    new ProfileStatDefinitionDto { TellavoId = first, Name = "CASH", Type = "int", DefaultValue = "0" },
                    new ProfileStatDefinitionDto { TellavoId = first + 1, Name = "RANK", Type = "int", DefaultValue = "1" },
                });
                // The second list holds only first + 1, renamed, and leaves first out.
                service.UpdateDefinitions(new List<ProfileStatDefinitionDto>
                {
                    new ProfileStatDefinitionDto { TellavoId = first + 1, Name = "RANK_MP", Type = "int", DefaultValue = "1" },
                });

                // Single over both ids shows that first is no longer active and first + 1 still
                // is, with its new name.
                ProfileStatDefinitionDto active = service.GetActiveDefinitions().Single(item => item.TellavoId == first || item.TellavoId == first + 1);
                Assert.Equal(first + 1, active.TellavoId);
                Assert.Equal("RANK_MP", active.Name);
            });
        }

        [Fact]
        public void ANewIdSentTwiceInOneListIsStoredOnce()
        {
            OnService(service =>
            {
                // Only this id is used, with no id + 1, so the bound can be int.MaxValue itself.
                int id = new Random().Next(1, int.MaxValue);
                // Both entries share the new id; the later entry's name must win and only one
                // definition may be stored.
                service.UpdateDefinitions(new List<ProfileStatDefinitionDto>
                {
                    new ProfileStatDefinitionDto { TellavoId = id, Name = "KILLS", Type = "int", DefaultValue = "0" },
                    new ProfileStatDefinitionDto { TellavoId = id, Name = "KILLS_MP", Type = "int", DefaultValue = "0" },
                });

                // Single fails if both entries were stored as separate definitions.
                Assert.Equal("KILLS_MP", service.GetActiveDefinitions().Single(item => item.TellavoId == id).Name);
            });
        }

        /// <summary>
        /// Hosts the service over the server's database and hands a client of it to the test, on a thread of its own.
        /// </summary>
        private static void OnService(Action<IProfileStatService> use)
        {
            OwnThread.Run(() =>
            {
                IServer server = GameAssetServiceTests.Server();
                Uri address = GameAssetServiceTests.FreeAddress("ProfileStat.svc");
                ServiceHost host = BuildServiceTests.Open<IProfileStatService>(new ProfileStatService(server), address);
                try
                {
                    using (ChannelFactory<IProfileStatService> factory = new ChannelFactory<IProfileStatService>(new BasicHttpBinding(), new EndpointAddress(address)))
                    {
                        // The channel is valid only while use runs; the factory is disposed as
                        // soon as use returns.
                        use(factory.CreateChannel());
                    }
                }
                finally
                {
                    host.Close();
                }
            });
        }
    }
}
