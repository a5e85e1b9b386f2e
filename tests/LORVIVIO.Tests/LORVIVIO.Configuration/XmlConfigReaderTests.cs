/*
 * Checks that XmlConfigReader reads an ignored-connection-sources stream whose root element is the
 * list itself, and that the resulting config matches the listed address but not the next one.
 */
using System.IO;
using System.Net;
using System.Text;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.IgnoredConnectionSources;
using Xunit;

namespace LORVIVIO.Tests.Configuration
{
    public class XmlConfigReaderTests
    {
        [Fact]
        public void IgnoredConnectionSourcesAreReadFromTheFileRoot()
        {
            string xml = "<IgnoredConnectionSources>" +
                "<Item><Name>buildfarm</Name><IPAddress>127.0.0.5</IPAddress></Item>" +
                "</IgnoredConnectionSources>";
            XmlConfigReader reader = new XmlConfigReader(new ConfigReaderSettings(ConfigFactory.CreateEnvironment()));

            IIgnoredConnectionSourcesConfig config;
            using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                config = reader.ReadIgnoredConnectionsSourcesConfig(stream);

            Assert.True(config.ShouldIgnoreConnectionsFrom(IPAddress.Parse("127.0.0.5")));
            Assert.False(config.ShouldIgnoreConnectionsFrom(IPAddress.Parse("127.0.0.6")));
        }
    }
}
