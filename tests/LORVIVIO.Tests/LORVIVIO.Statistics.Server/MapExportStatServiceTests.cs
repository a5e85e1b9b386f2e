/*
 * One test that hosts the map export stat service on a free loopback port and calls it through a
 * ChannelFactory channel. It creates an export that started five minutes ago and checks that its
 * user is not listed until the export is updated with an end time and success. It then checks that
 * an update under a different id faults.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.ExportStats;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Server.Services;
using Xunit;

namespace LORVIVIO.Tests.StatsServer
{
    /// <summary>
    /// Map export stats kept by the server, over the MariaDB database of the toolsroot's "iis"
    /// statistics server.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class MapExportStatServiceTests
    {
        [Fact]
        public void FinishedExportsNameTheirUserAndUpdatesNeedTheirOwnId()
        {
            OwnThread.Run(() =>
            {
                IServer server = GameAssetServiceTests.Server();
                Uri address = GameAssetServiceTests.FreeAddress("MapExportStat.svc");
                ServiceHost host = BuildServiceTests.Open<IMapExportStatService>(new MapExportStatService(server), address);
                try
                {
                    using (ChannelFactory<IMapExportStatService> factory = new ChannelFactory<IMapExportStatService>(new BasicHttpBinding(), new EndpointAddress(address)))
                    {
                        IMapExportStatService service = factory.CreateChannel();
                        string user = "exporter" + Guid.NewGuid().ToString("N");
                        // Start is five minutes back in UTC and End is later set to UtcNow, so the
                        // finished export has a positive duration.
                        MapExportStatDto export = service.CreateMapExportStat(new MapExportStatDto
                        {
                            Start = DateTime.UtcNow.AddMinutes(-5),
                            Username = user,
                            MachineName = "builder",
                            ExportType = "Everything",
                            Platforms = new List<LORVIVIO.Platform.Platform>(),
                            SectionNames = new List<string>(),
                        });
                        // The Id is read from the export that the service returned, not from the
                        // one that was sent.
                        Assert.NotNull(export.Id);
                        // Still running: not yet counted among the users.
                        Assert.DoesNotContain(user, service.GetAllUsers().Items);

                        export.End = DateTime.UtcNow;
                        export.Success = true;
                        // The id in the first argument matches the export's own Id, so this update
                        // is accepted.
                        service.UpdateMapExportStat(export.Id.ToString(), export);
                        Assert.Contains(user, service.GetAllUsers().Items);

                        // Adding 1 gives an id that differs from the body's Id, and that mismatch
                        // must fault.
                        Assert.ThrowsAny<FaultException>(() => service.UpdateMapExportStat((export.Id + 1).ToString(), export));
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
