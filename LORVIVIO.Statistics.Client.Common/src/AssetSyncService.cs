/*
 * Holds the connection settings and lazily built game asset collections used to sync asset data to
 * a statistics server. The constructor stores the branch and server, creates a log, initialises
 * AutoMapper, then builds the Bugstar configuration and logs a connection in with its read-only
 * account. Each collection property builds its data from source control through a factory on first
 * read, caches it in a backing field and returns that same instance on later reads. Several
 * properties lean on others: ClipDictionaries and Cutscenes use ContentTree, MapHierarchies walks
 * Levels, and Levels, MapHierarchies and Missions need the Bugstar state set up by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime;
using AutoMapper;
using LORVIVIO.Configuration;
using ILevel = LORVIVIO.Model.Common.ILevel;
using ILevelCollection = LORVIVIO.Model.Common.ILevelCollection;
using LORVIVIO.Configuration.Bugstar;
using LORVIVIO.Base.Logging;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.ManagedRage;
using LORVIVIO.Model.Animation;
using LORVIVIO.Model.Asset.Factories;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Model.Map3;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Model;
using LORVIVIO.Statistics.Common.Model.GameAssets;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using LORVIVIO.Model.Common.RadioStation;

namespace LORVIVIO.Statistics.Client.Common
{
    /// <summary>
    /// Basic asset sync client.
    /// </summary>
    public partial class AssetSyncService
    {
        #region Private Constants
        /// <summary>
        /// The three $(common) data paths keep their root token unexpanded here, unlike a ready
        /// filesystem path.
        /// </summary>
        private const String c_networkOptionsRelativePath = @"$(common)\data\networkoptions.xml";

        private const String c_levelsRelativePath = @"$(common)\data\levels.xml";

        private const String c_debugLocationListPath = @"$(common)\data\debugLocationList.xml";

        /// <summary>
        /// File containing the list of debug strings that SHOULD be exported as game assets.
        /// </summary>
        private const String c_gameStringsRelativePath = @"$(toolsconfig)\config\statistics\game_strings.xml";

        /// <summary>
        /// File containing the list of shop names. Send as a list of GameAssets to the back-end.
        /// </summary>
        private const String c_shopsFile = @"$(text)\American\americanShops.txt";

        /// <summary>
        /// This and the next two text files sit in the same $(text) American folder as the shops
        /// file.
        /// </summary>
        private const String c_vehiclesFile = @"$(text)\American\americanVehicleMods.txt";

        private const String c_weaponsFile = @"$(text)\American\americanWeapons.txt";

        private const String c_menuFile = @"$(text)\American\americanMenu.txt";
        #endregion

        #region Private Fields
        /// <summary>
        /// Built in the constructor from the branch's project; read by the Levels, MapHierarchies
        /// and Missions factories.
        /// </summary>
        private IBugstarConfig _bugstarConfig;
        /// <summary>
        /// Logged in with the read-only credentials during construction; MapHierarchies and
        /// Missions pass it to Bugstar calls.
        /// </summary>
        private BugstarConnection _bugstarConnection;
        /// <summary>
        /// Null until ContentTree is first read; only that getter assigns it.
        /// </summary>
        private IContentTree m_contentTree;
        #endregion // Private Fields

        #region Protected Member Data
        /// <summary>
        /// Reference to the configuration object that represents the server that we are syncing
        /// data down to.
        /// </summary>
        protected IServer m_server;
        #endregion // Protected Member Data

        #region Private Properties
        /// <summary>
        /// Set once by the constructor; every lazy factory below reads it or its project config.
        /// </summary>
        private IBranch Branch { get; set; }
                
        /// <summary>
        /// The logging object to write all logging messages to.
        /// </summary>
        protected ILog Log { get; private set; }

        private IContentTree ContentTree
        {
            get
            {
                // The tree is built once from Branch and then shared, so ClipDictionaries and
                // Cutscenes see the same instance.
                if (null == m_contentTree)
                    m_contentTree = LORVIVIO.Pipeline.Content.Factory.CreateTree(this.Branch);
                return m_contentTree;
            }
        }

        private IClipDictionaryCollection ClipDictionaries
        {
            get
            {
                if (null == m_clipDictionaries)
                {
                    // A fresh AnimationFactory is made here, but it receives the cached
                    // ContentTree rather than a new one.
                    LORVIVIO.Model.Animation.AnimationFactory factory = new LORVIVIO.Model.Animation.AnimationFactory(this.Branch, this.ContentTree);
                    m_clipDictionaries = factory.CreateClipDictionaryCollection(DataSource.SourceControl, null);
                }
                return m_clipDictionaries;
            }
        }
        private IClipDictionaryCollection m_clipDictionaries;

        private ILevelCollection Levels
        {
            get
            {
                if (null == m_levels)
                {
                    // Levels need both the project config and the Bugstar config, so this getter
                    // relies on the constructor having run.
                    LORVIVIO.Model.Common.ILevelFactory factory = new LORVIVIO.Model.Asset.Level.LevelFactory(this.Branch.Project.Config, _bugstarConfig);
                    m_levels = factory.CreateCollection(DataSource.SourceControl, null);
                }
                return m_levels;
            }
        }
        private ILevelCollection m_levels;
        
        private ICharacterCollection Characters
        {
            get
            {
                if (null == m_characters)
                    m_characters = LORVIVIO.Model.Character.CharacterFactory.CreateCollection(DataSource.SourceControl, this.Branch, null);
                return m_characters;
            }
        }
        private ICharacterCollection m_characters;

        private ICutsceneCollection Cutscenes
        {
            get
            {
                if (null == m_cutscenes)
                {
                    // Cutscenes use their own AnimationFactory instance, separate from the one
                    // made for ClipDictionaries, over the same content tree.
                    LORVIVIO.Model.Common.Animation.IAnimationFactory factory = new LORVIVIO.Model.Animation.AnimationFactory(this.Branch, this.ContentTree);
                    m_cutscenes = factory.CreateCutsceneCollection(DataSource.SourceControl, null);
                }
                return m_cutscenes;
            }
        }
        private ICutsceneCollection m_cutscenes;

        private IVehicleCollection Vehicles
        {
            get
            {
                if (null == m_vehicles)
                    m_vehicles = LORVIVIO.Model.Vehicle.VehicleFactory.CreateCollection(DataSource.SourceControl, this.Branch, null);
                return m_vehicles;
            }
        }
        private IVehicleCollection m_vehicles;

        private IWeaponCollection Weapons
        {
            get
            {
                if (null == m_weapons)
                    m_weapons = LORVIVIO.Model.Weapon.WeaponFactory.CreateCollection(DataSource.SourceControl, this.Branch, null);
                return m_weapons;
            }
        }
        private IWeaponCollection m_weapons;

        private IRadioStationCollection RadioStations
        {
            get
            {
                if (null == m_radioStations)
                {
                    // Radio stations need only the project config, not the Bugstar state.
                    LORVIVIO.Model.Asset.RadioStation.RadioStationFactory factory = new LORVIVIO.Model.Asset.RadioStation.RadioStationFactory(this.Branch.Project.Config);
                    m_radioStations = factory.CreateCollection(DataSource.SourceControl, null);
                }
                return m_radioStations;
            }
        }
        private IRadioStationCollection m_radioStations;
        
        private IDictionary<ILevel, IMapHierarchy> MapHierarchies
        {
            get
            {
                if (null == m_mapHierarchies)
                {
                    // The map factory is the only one given both the Bugstar config and the live
                    // connection.
                    LORVIVIO.Model.Common.Map.IMapFactory factory = new LORVIVIO.Model.Map3.MapFactory(this.Branch.Project.Config, _bugstarConfig, _bugstarConnection);
                    // The dictionary is stored before the loop fills it, so if CreateHierarchy
                    // throws partway the field stays non-null and partly filled, and later reads
                    // return it without retrying.
                    m_mapHierarchies = new Dictionary<ILevel, IMapHierarchy>();
                    // Reading Levels here builds and caches the level collection if nothing has
                    // read it yet; one hierarchy is created per level.
                    foreach (ILevel level in this.Levels)
                        m_mapHierarchies[level] = factory.CreateHierarchy(DataSource.SourceControl, level, null);                    
                }
                return m_mapHierarchies;
            }
        }
        private IDictionary<ILevel, IMapHierarchy> m_mapHierarchies;

        private IMissionCollection Missions
        {
            get
            {
                if (null == m_missions)
                {
                    // The project is looked up by the configured id over the logged-in connection
                    // on first read, so this fails without a working login from the constructor.
                    Project project = Project.GetProjectById(_bugstarConnection, _bugstarConfig.ProjectId);
                    LORVIVIO.Model.Asset.Factories.MissionFactory factory = new LORVIVIO.Model.Asset.Factories.MissionFactory();
                    m_missions = factory.CreateCollection(true, project);
                }
                return m_missions;
            }
        }
        private IMissionCollection m_missions;
        #endregion // Private Properties

        #region Constructors
        /// <summary>
        /// Any failure in config creation or login propagates out of the constructor, leaving no
        /// usable instance.
        /// </summary>
        public AssetSyncService(IBranch branch, IServer server)
        {
            this.Branch = branch;
            this.m_server = server;
            this.Log = LogFactory.CreateUniversalLog("Asset Sync Service");
            // Runs on every construction, before any property could map data.
            AutoMapperConfiguration.Initialise();

            // The config must exist before the next line, which reads its service addresses and
            // credentials from it.
            _bugstarConfig = ConfigFactory.CreateBugstarConfig(this.Log, branch.Project);
            _bugstarConnection = new BugstarConnection(_bugstarConfig.RESTService, _bugstarConfig.AttachmentService);
            // Login happens eagerly here rather than on first use, so every later Bugstar lookup
            // assumes an authenticated connection.
            _bugstarConnection.Login(_bugstarConfig.ReadOnlyUsername, _bugstarConfig.ReadOnlyPassword, "");
        }
        #endregion // Constructors
    }


} // LORVIVIO.Statistics.Client.Common namespace
