using System;
using System.Linq;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using ILevel = LORVIVIO.Model.Common.ILevel;
using ILevelCollection = LORVIVIO.Model.Common.ILevelCollection;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Client.ServiceClients;

namespace LORVIVIO.Model.Asset.Level
{
    /// <summary>
    /// Defines an object that is meant to create level collection objects.
    /// </summary>
    public class LevelFactory : ILevelFactory
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="GameView"/> property.
        /// </summary>
        private ConfigGameView _gameView;

        /// <summary>
        /// The private field used for the <see cref="Config"/> property.
        /// </summary>
        private IConfig _config;

        /// <summary>
        /// The private field used for the <see cref="BugstarConfig"/> property.
        /// </summary>
        private IBugstarConfig _bugstarConfig;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="LevelFactory"/> class over the tools
        /// configuration found through the environment.
        /// </summary>
        public LevelFactory()
            : this(ConfigFactory.CreateConfig(), null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LevelFactory"/> class.
        /// </summary>
        public LevelFactory(IConfig config, IBugstarConfig bugstarConfig)
        {
            // The factory owns this game view and releases it in Dispose; collections created from
            // local data share the same instance.
            this._gameView = new ConfigGameView();
            this._config = config;
            this._bugstarConfig = bugstarConfig;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Creates an collection of level objects using the specified data source.
        /// </summary>
        /// <param name="source">
        /// The source that the level data should be retrieved from.
        /// </param>
        /// <param name="buildIdentifier">
        /// The identifier for the build that the level objects should be created from when using
        /// the database as the data source; otherwise, this parameter is ignored.
        /// </param>
        /// <returns>
        /// An ILevelCollection object containing all the levels for the specified data source.
        /// </returns>
        public ILevelCollection CreateCollection(DataSource source, string buildIdentifier = null)
        {
            ILevelCollection collection = null;
            if (source == DataSource.Local || source == DataSource.SourceControl)
            {
                Log.Log__Profile("Level collection creation - export data.");
                collection = this.CreateCollectionFromExportData();
                Log.Log__ProfileEnd();
            }
            else if (source == DataSource.Database)
            {
                Log.Log__Profile("Level collection creation - database.");
                collection = this.CreateCollectionFromDatabase(buildIdentifier);
                Log.Log__ProfileEnd();
            }
            else
            {
                String msg = String.Format("Unknown data source '{0}' specified while creating a level collection.",
                    source.ToString());
                throw new ArgumentException(msg);
            }

            return collection;
        }

        /// <summary>
        /// Creates an collection of level objects from the export data located on disk using the
        /// content tree representation of the export data.
        /// </summary>
        /// <returns>
        /// An collection of level objects created from from the export data on disk.
        /// </returns>
        private ILevelCollection CreateCollectionFromExportData()
        {
            ILevelCollection collection = new LocalLevelCollection(this._gameView, this._config, this._bugstarConfig);
            // A "None" placeholder level is always added first, so even an empty source gives a
            // collection with one entry.
            collection.Add(new LocalLevel("None", collection));
            foreach (ContentNodeLevel levelNode in this._gameView.Content.Root.FindAll("level"))
            {
                ILevel level = new LocalLevel(levelNode.Name, collection);
                // Skips levels already present, so duplicate level nodes or a level named "None"
                // are not added twice, assuming level equality is name based.
                if (!collection.Contains(level))
                {
                    collection.Add(level);
                }
            }

            return collection;
        }

        /// <summary>
        /// Creates an collection of level objects from the database using the build identifier
        /// passed in.
        /// </summary>
        /// <param name="buildIdentifier">
        /// The identifier for the build that the level objects should be created from when using
        /// the database as the data source; otherwise, this parameter is ignored.
        /// </param>
        /// <returns>
        /// An collection of level objects created from from the database using the build
        /// identifier passed in.
        /// </returns>
        private ILevelCollection CreateCollectionFromDatabase(string buildIdentifier)
        {
            // The collection keeps the identifier that was passed in, which may be null, even when
            // the latest build is resolved below.
            ILevelCollection collection = new SingleBuildLevelCollection(buildIdentifier);
            collection.Add(new DbLevel("None", collection));
            try
            {
                using (BuildClient client = new BuildClient())
                {
                    // A null identifier means "latest build"; if no build exists, the collection
                    // holds only the "None" level.
                    if (buildIdentifier == null)
                    {
                        LORVIVIO.Statistics.Common.Dto.GameAssets.BuildDto latest = client.GetLatest();
                        if (latest != null)
                        {
                            buildIdentifier = latest.Identifier;
                        }
                    }

                    if (buildIdentifier != null)
                    {
                        foreach (LORVIVIO.Statistics.Common.Dto.GameAssets.LevelDto level in client.GetAllLevelsForBuild(buildIdentifier).Items)
                        {
                            ILevel modelLevel = new DbLevel(level.Name, collection);
                            collection.Add(modelLevel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Log__Exception(ex, "Unhandled exception occurred while creating a level collection from the database.");
            }

            return collection;
        }

        public void Dispose()
        {
            this._gameView.Dispose();
        }
        #endregion // Methods
    } // LevelFactory
}
