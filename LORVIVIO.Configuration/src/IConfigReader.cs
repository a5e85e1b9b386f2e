/*
 * Parses configuration objects from streams, one stream per call, each returning one typed
 * configuration or collection. Together the methods cover bug-tracker, hub, ignored-connection,
 * level and map data.
 */
namespace LORVIVIO.Configuration
{
    using System.IO;
    using LORVIVIO.Configuration.Bugstar;
    using LORVIVIO.Configuration.Hub;
    using LORVIVIO.Configuration.IgnoredConnectionSources;

    /// <summary>
    /// 
    /// </summary>
    public interface IConfigReader
    {
        IBugstarConfig ReadBugstarConfig(Stream stream);
        IHubConfig ReadHubConfig(Stream stream);
        IIgnoredConnectionSourcesConfig ReadIgnoredConnectionsSourcesConfig(Stream stream);
        ILevel ReadLevel(Stream stream);
        IMap ReadMap(Stream stream);
        IMapCollection ReadMapCollection(Stream stream);
        ILevelCollection ReadLevelCollection(Stream stream);
    } // IConfigReader
} // LORVIVIO.Configuration
