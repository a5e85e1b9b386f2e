using System;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Client.ServiceClients;
using ILevel = LORVIVIO.Model.Common.ILevel;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// Creates a level's map hierarchy from the export data (through the content tree) or from a
    /// build stored on the statistics server.
    /// </summary>
    public class MapFactory : IMapFactory
    {
        #region Fields
        /// <summary>
        /// The game view whose content tree and export data local hierarchies read.
        /// </summary>
        private readonly ConfigGameView _gameView;

        /// <summary>
        /// The tools configuration.
        /// </summary>
        private readonly IConfig _config;

        /// <summary>
        /// The bug tracker settings and connection the factory was given.
        /// </summary>
        private readonly IBugstarConfig _bugstarConfig;
        private readonly BugstarConnection _bugstarConnection;

        /// <summary>
        /// Loads the statistics of every hierarchy this factory creates.
        /// </summary>
        private readonly MapStatStreamingCoordinator _coordinator;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Creates a factory over the tools configuration found through the environment.
        /// </summary>
        public MapFactory()
            : this(ConfigFactory.CreateConfig(), null, null)
        {
        }

        /// <summary>
        /// Creates a factory over the given configuration.
        /// </summary>
        public MapFactory(IConfig config, IBugstarConfig bugstarConfig, BugstarConnection bugstarConnection)
        {
            this._gameView = new ConfigGameView();
            this._config = config;
            this._bugstarConfig = bugstarConfig;
            this._bugstarConnection = bugstarConnection;
            this._coordinator = new MapStatStreamingCoordinator(this._gameView);
        }
        #endregion // Constructor(s)

        #region IMapFactory Implementation
        /// <summary>
        /// Creates the level's map hierarchy from the given source: the export data for local,
        /// SceneXml and source control sources, the statistics server (the given build, or the
        /// latest when none is given) for the database.
        /// </summary>
        public IMapHierarchy CreateHierarchy(DataSource source, ILevel level, String buildIdentifier = null)
        {
            switch (source)
            {
                case DataSource.Local:
                case DataSource.SceneXml:
                case DataSource.SourceControl:
                    return new ExportDataMapHierarchy(level, this._gameView, this._config, this._coordinator);

                case DataSource.Database:
                    if (buildIdentifier == null)
                    {
                        using (BuildClient client = new BuildClient())
                        {
                            LORVIVIO.Statistics.Common.Dto.GameAssets.BuildDto latest = client.GetLatest();
                            if (latest == null)
                            {
                                Log.Log__Error("The statistics server holds no build to create the '{0}' map hierarchy from.", level.Name);
                                return null;
                            }
                            buildIdentifier = latest.Identifier;
                        }
                    }
                    return new SingleBuildMapHierarchy(level, buildIdentifier, this._coordinator);

                default:
                    throw new ArgumentException(String.Format("Unknown data source '{0}' specified while creating a map hierarchy.", source));
            }
        }
        #endregion // IMapFactory Implementation
    } // MapFactory
} // LORVIVIO.Model.Map3 namespace
