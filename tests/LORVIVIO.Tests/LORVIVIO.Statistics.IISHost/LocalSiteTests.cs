using System;
using System.IO;
using System.ServiceModel;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.IISHost;
using LORVIVIO.Statistics.Server.Services;
using LORVIVIO.Tests.StatsServer;
using Xunit;

namespace LORVIVIO.Tests.StatisticsIISHost
{
    /// <summary>
    /// The host factory, in an application domain of its own whose configuration names the
    /// statistics server as the web site's configuration does.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class LocalSiteTests
    {
        /// <summary>
        /// Opens and closes a service host inside the site's domain.
        /// </summary>
        public sealed class Site : MarshalByRefObject
        {
            private ServiceHost _host;

            public void Open(Type serviceType, Uri address)
            {
                _host = LocalSite.Open(serviceType, address);
            }

            public void Close()
            {
                _host.Close();
            }
        }

        [Fact]
        public void FactoryHostsTheConfiguredServerServiceOnThisMachine()
        {
            OwnThread.Run(() =>
            {
                GameAssetServiceTests.Server();
                string configFile = Path.Combine(Path.GetTempPath(), "statistics_site_" + Guid.NewGuid().ToString("N") + ".config");
                File.WriteAllText(configFile, "<configuration><appSettings><add key=\"server\" value=\"iis\" /></appSettings></configuration>");
                AppDomain domain = AppDomain.CreateDomain("statistics_site", null, new AppDomainSetup
                {
                    ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                    ConfigurationFile = configFile,
                });
                try
                {
                    Site site = (Site)domain.CreateInstanceAndUnwrap(typeof(Site).Assembly.FullName, typeof(Site).FullName);
                    Uri address = GameAssetServiceTests.FreeAddress("Level.svc");
                    site.Open(typeof(LevelService), address);
                    string id = Guid.NewGuid().ToString("N");
                    using (LevelClient levels = new LevelClient(new BasicHttpBinding(), new EndpointAddress(address), false))
                    {
                        levels.PutAsset(id, new LevelDto { Identifier = id, Name = "site_level" });
                        Assert.Equal("site_level", levels.GetByIdentifier(id).Name);
                    }

                    site.Close();
                }
                finally
                {
                    // The domain is not unloaded: Mono's unloading of a domain that ran WCF and
                    // MySQL threads can abort the process.
                    File.Delete(configFile);
                }
            });
        }
    }
}
