/*
 * Checks the statistics service clients and DTOs over WCF. Small in-process services implement the
 * shared contracts and are hosted by Hosted<TContract> on a loopback HTTP address with a free
 * port. Either the generated clients or a plain ChannelFactory call them. The services use
 * InstanceContextMode.Single, so the object the test passes to the host is the one that handles
 * every call, and its dictionaries can be inspected afterwards. The last fact needs no server: it
 * checks that bundle references are rebuilt after a data-contract round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.ExportStats;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.StatisticsClients
{
    /// <summary>
    /// The statistics service clients against small services on 127.0.0.1 that implement the
    /// shared contracts; the clients' static set-up reads toolsroot's statistics.xml.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ServiceClientTests
    {
        #region Services
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class MapExportStatService : IMapExportStatService
        {
            /// <summary>
            /// Keyed by the Id this service assigns. Each fact creates its own service, so the
            /// dictionary starts empty.
            /// </summary>
            public readonly Dictionary<Int64, MapExportStatDto> Stats = new Dictionary<Int64, MapExportStatDto>();

            public MapExportStatDto CreateMapExportStat(MapExportStatDto dto)
            {
                // The new Id is the current count plus one, so the first stat created by a test
                // gets Id 1, which the map-export fact asserts.
                dto.Id = this.Stats.Count + 1;
                this.Stats[dto.Id.Value] = dto;
                return dto;
            }

            public MapExportStatDto UpdateMapExportStat(String exportStatId, MapExportStatDto dto)
            {
                // Only End and Success are copied onto the stored stat; the other fields keep the
                // values given at creation. An unknown id makes the dictionary lookup throw.
                MapExportStatDto stat = this.Stats[Int64.Parse(exportStatId)];
                stat.End = dto.End;
                stat.Success = dto.Success;
                return stat;
            }

            /// <summary>
            /// These tests never call the remaining contract operations, and each of them throws
            /// NotSupportedException.
            /// </summary>
            public void CreateMapNetworkExportStat(MapNetworkExportStatDto dto) { throw new NotSupportedException(); }
            public MapCheckStatDto CreateMapCheckStat(String exportStatId, MapCheckStatDto dto) { throw new NotSupportedException(); }
            public MapCheckStatDto UpdateMapCheckStat(String exportStatId, String mapCheckStatId, MapCheckStatDto dto) { throw new NotSupportedException(); }
            public SectionExportStatDto CreateSectionExportStat(String exportStatId, SectionExportStatDto dto) { throw new NotSupportedException(); }
            public SectionExportStatDto UpdateSectionExportStat(String exportStatId, String sectionExportStatId, SectionExportStatDto dto) { throw new NotSupportedException(); }
            public SectionExportSubStatDto CreateSectionExportSubStat(String exportStatId, String sectionExportStatId, SectionExportSubStatDto dto) { throw new NotSupportedException(); }
            public SectionExportSubStatDto UpdateSectionExportSubStat(String exportStatId, String sectionExportStatId, String subStatId, SectionExportSubStatDto dto) { throw new NotSupportedException(); }
            public ImageBuildStatDto CreateImageBuildStat(String exportStatId, ImageBuildStatDto dto) { throw new NotSupportedException(); }
            public ImageBuildStatDto UpdateImageBuildStat(String exportStatId, String imageBuildStatId, ImageBuildStatDto dto) { throw new NotSupportedException(); }
            public ExportUserDtos GetAllUsers() { throw new NotSupportedException(); }
            public ComparativeExportStatDtos GetComparitiveExportStats() { throw new NotSupportedException(); }
            public WeeklyExportStatDtos GetWeeklyExportStats() { throw new NotSupportedException(); }
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class LevelService : ILevelService
        {
            /// <summary>
            /// Keyed by level Identifier. PutAssets and PutAsset overwrite an entry that has the
            /// same identifier instead of adding a second one.
            /// </summary>
            public readonly Dictionary<String, LevelDto> Levels = new Dictionary<String, LevelDto>();

            public LevelDtos GetAll()
            {
                LevelDtos dtos = new LevelDtos();
                dtos.Items.AddRange(this.Levels.Values);
                return dtos;
            }

            public LevelDto GetByIdentifier(String identifier) { return this.Levels[identifier]; }
            public void PutAssets(LevelDtos dtos) { dtos.Items.ForEach(item => this.Levels[item.Identifier] = item); }
            public LevelDto PutAsset(String identifier, LevelDto dto) { return this.Levels[identifier] = dto; }
            public void DeleteAsset(String identifier) { this.Levels.Remove(identifier); }
        }
        #endregion // Services

        [Fact]
        public void MapExportIsCreatedAndCompletedThroughTheClient()
        {
            Assert.NotNull(ToolsRoot.Config);
            MapExportStatService service = new MapExportStatService();
            using (Hosted<IMapExportStatService> hosted = new Hosted<IMapExportStatService>(service))
            using (MapExportStatClient client = new MapExportStatClient(new BasicHttpBinding(), hosted.Address, false))
            {
                MapExportStatDto export = new MapExportStatDto { Username = "mapper", Start = new DateTime(2014, 5, 6, 7, 8, 9) };
                export.Platforms.Add(LORVIVIO.Platform.Platform.PS3);
                export.SectionNames.Add("downtown_01");
                // The stat goes to the service and back, and the returned copy carries Id 1. Its
                // End is then set to Start plus three minutes (07:08:09 becomes 07:11:09), and it
                // is sent as an update keyed by the id string "1".
                MapExportStatDto created = client.CreateMapExportStat(export);

                created.End = created.Start.AddMinutes(3);
                created.Success = true;
                client.UpdateMapExportStat(created.Id.ToString(), created);

                // stored is the service's own object, so these assertions check what crossed the
                // wire, not the client-side copies.
                MapExportStatDto stored = service.Stats[created.Id.Value];
                Assert.Equal(1, created.Id);
                Assert.Equal(LORVIVIO.Platform.Platform.PS3, stored.Platforms.Single());
                Assert.Equal("downtown_01", stored.SectionNames.Single());
                Assert.Equal(new DateTime(2014, 5, 6, 7, 11, 9), stored.End);
                Assert.True(stored.Success);
            }
        }

        [Fact]
        public void ClientRethrowsWhenNoServerListens()
        {
            Assert.NotNull(ToolsRoot.Config);
            // The port came free a moment ago and has no listener, so the first call fails with
            // EndpointNotFoundException.
            EndpointAddress nowhere = new EndpointAddress(String.Format("http://127.0.0.1:{0}/MapExportStatService", FreePort()));
            using (MapExportStatClient client = new MapExportStatClient(new BasicHttpBinding(), nowhere, false))
            {
                Assert.Throws<EndpointNotFoundException>(() => client.GetAllUsers());
                // The client is faulted after the failed call, so it is aborted before the using
                // block disposes it.
                client.Abort();
            }
        }

        [Fact]
        public void GameAssetContractStoresAndListsAssets()
        {
            using (Hosted<ILevelService> hosted = new Hosted<ILevelService>(new LevelService()))
            using (ChannelFactory<ILevelService> factory = new ChannelFactory<ILevelService>(new BasicHttpBinding(), hosted.Address))
            {
                // This fact uses the raw contract channel instead of a generated client. PutAssets
                // and GetAll both reach the same singleton LevelService, so the one stored level
                // comes back.
                ILevelService channel = factory.CreateChannel();
                LevelDtos levels = new LevelDtos();
                levels.Items.Add(new LevelDto { Identifier = "1", Name = "testbed" });
                channel.PutAssets(levels);

                Assert.Equal("testbed", channel.GetAll().Items.Single().Name);
                ((IClientChannel)channel).Close();
            }
        }

        [Fact]
        public void CharacterStatBundleLinksItsShaderStatsAfterTransfer()
        {
            // Shader stats refer to shaders and textures only by hash (shader 11, textures 21 and
            // 22). After the round trip, ResolveReferences turns those hashes into references to
            // the received objects.
            CharacterStatBundleDto sent = new CharacterStatBundleDto();
            sent.Shaders.Add(new ShaderBundleDto { Name = "skin", Hash = 11 });
            sent.Textures.Add(new TextureBundleDto { Name = "face_d", Hash = 21 });
            sent.Textures.Add(new TextureBundleDto { Name = "face_n", Hash = 22 });
            // The texture hashes are listed as 22 then 21, so the resolved TextureStats keep that
            // order: face_n first, then face_d. face_d is Textures[1].
            sent.ShaderStats.Add(new ShaderStatBundleDto { ShaderHash = 11, Textures = new List<Int64> { 22, 21 } });

            DataContractSerializer serializer = new DataContractSerializer(typeof(CharacterStatBundleDto));
            CharacterStatBundleDto received;
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, sent);
                // The stream is rewound so ReadObject starts at the beginning of what WriteObject
                // wrote.
                stream.Position = 0;
                received = (CharacterStatBundleDto)serializer.ReadObject(stream);
            }
            received.ResolveReferences();

            ShaderStatBundleDto shaderStat = received.ShaderStats.Single();
            // Assert.Same checks identity, so the link must point at the instance inside
            // received.Shaders, not at an equal copy.
            Assert.Same(received.Shaders.Single(), shaderStat.Shader);
            Assert.Equal(new[] { "face_n", "face_d" }, shaderStat.TextureStats.Select(t => t.Texture.Name));
            Assert.Same(received.Textures[1], shaderStat.TextureStats[0].Texture);
        }

        #region Hosting
        /// <summary>
        /// Binding port 0 lets the operating system pick a free port. The listener is stopped at
        /// once so a service or an intentionally unused address can take that port afterwards.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// A service instance hosted over basic HTTP on 127.0.0.1.
        /// </summary>
        private sealed class Hosted<TContract> : IDisposable
        {
            /// <summary>
            /// Owned by this wrapper: it is opened in the constructor and closed in Dispose.
            /// </summary>
            private readonly ServiceHost _host;

            public Hosted(object service)
            {
                // The URL path is the contract's type name, for example ILevelService, on a free
                // loopback port.
                this.Address = new EndpointAddress(String.Format("http://127.0.0.1:{0}/{1}", FreePort(), typeof(TContract).Name));
                _host = new ServiceHost(service);
                // HostNameComparisonMode.Exact makes the endpoint match only the host named in the
                // address, not any host name.
                _host.AddServiceEndpoint(typeof(TContract),
                    new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, this.Address.Uri);
                // ServiceHost adds a ServiceDebugBehavior by default. Here it is set to put
                // exception details into faults and to disable the help page, and this must happen
                // before Open.
                ServiceDebugBehavior debug = _host.Description.Behaviors.Find<ServiceDebugBehavior>();
                debug.IncludeExceptionDetailInFaults = true;
                debug.HttpHelpPageEnabled = false;
                _host.Open();
            }

            public EndpointAddress Address { get; }

            /// <summary>
            /// Closing the host stops it listening and releases its port.
            /// </summary>
            public void Dispose()
            {
                _host.Close();
            }
        }
        #endregion // Hosting
    }
}
