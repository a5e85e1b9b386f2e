/*
 * Holds weapons loaded from local export data and drives their stat loading. LoadStats first asks
 * each weapon to load its scene XML stats. Then, if platform stats are requested and any weapon
 * lacks them, it opens the weapons pack files once, hands them to every weapon and closes them.
 * GameView and Config are created on first use and reach each LocalWeapon through its parent
 * reference. Dispose releases the game view only if it was created.
 */
namespace LORVIVIO.Model.Weapon
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LORVIVIO.Configuration;
    using LORVIVIO.Model.Common;

    public class LocalWeaponCollection : WeaponCollectionBase
    {
        #region Properties
        /// <summary>
        /// Created lazily, so a collection that never loads platform stats never builds a game
        /// view.
        /// </summary>
        public LORVIVIO.Base.ConfigParser.ConfigGameView GameView
        {
            get
            {
                if (null == m_gv)
                {
                    m_gv = new LORVIVIO.Base.ConfigParser.ConfigGameView();
                }
                return m_gv;
            }
        }
        private LORVIVIO.Base.ConfigParser.ConfigGameView m_gv;

        public IConfig Config
        {
            get
            {
                if (null == m_config)
                {
                    m_config = ConfigFactory.CreateConfig();
                }
                return m_config;
            }
        }
        private IConfig m_config;

        /// <summary>
        /// Folder holding the scene XML exports named after each model, read by each LocalWeapon
        /// when it loads stats.
        /// </summary>
        public String ExportDataPath { get; protected set; }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public LocalWeaponCollection(String exportDataPath)
        {
            this.ExportDataPath = exportDataPath;
        }
        #endregion // Constructor

        #region IStreamableObject Methods
        /// <summary>
        /// Loads all base statistics for each weapon within this collection.
        /// </summary>
        public override void LoadStats(IEnumerable<StreamableStat> statsToLoad)
        {
            // PlatformStats is filtered out so each weapon's own load parses only scene XML,
            // leaving the pack files to the shared pass below.
            IEnumerable<StreamableStat> nonSceneXmlPlatformStats = statsToLoad.Where(item => item != LORVIVIO.Model.Common.StreamableWeaponStat.PlatformStats);
            foreach (IWeapon weapon in this.Weapons)
            {
                if (weapon.AreStatsLoaded(nonSceneXmlPlatformStats) == false)
                {
                    weapon.LoadStats(nonSceneXmlPlatformStats);
                }
            }

            if (statsToLoad.Contains(LORVIVIO.Model.Common.StreamableWeaponStat.PlatformStats) && !this.ArePlatformStatsLoaded())
            {
                IList<LORVIVIO.Base.ConfigParser.ContentNode> zipNodes = this.GameView.Content.Root.FindAll("weaponszip");
                String zipPath = null;
                if (zipNodes.Count > 0)
                {
                    zipPath = LORVIVIO.Model.Asset.Util.LocalLoadUtil.GeneratePathForNode(zipNodes[0]);
                }
                IDictionary<LORVIVIO.Platform.Platform, LORVIVIO.ManagedRage.Packfile> packFiles = LORVIVIO.Model.Asset.Util.LocalLoadUtil.OpenPackFiles(zipPath, this.GameView, this.Config);

                // Every weapon must be a LocalWeapon for this call.
                foreach (IWeapon weapon in this.Weapons)
                {
                    (weapon as LocalWeapon).LoadPlatformStatsFromExportData(packFiles);
                }

                LORVIVIO.Model.Asset.Util.LocalLoadUtil.ClosePackFiles(packFiles);
            }
        }

        /// <summary>
        /// Tests whether the platform stats for all of the weapons within this collection are loaded
        /// </summary>
        private bool ArePlatformStatsLoaded()
        {
            // An empty collection counts as loaded, so no pack files are opened for it.
            bool loaded = true;
            foreach (IWeapon weapon in this.Weapons)
            {
                if (weapon.IsStatLoaded(LORVIVIO.Model.Common.StreamableWeaponStat.PlatformStats) == false)
                {
                    loaded = false;
                    break;
                }
            }
            return loaded;
        }
        #endregion // IStreamableObject Methods

        #region IDisposable Interface Methods
        public override void Dispose()
        {
            base.Dispose();
            // Only the game view is disposed here; m_config is not.
            if (this.m_gv != null)
            {
                this.m_gv.Dispose();
            }
        }
        #endregion // IDisposable Interface Methods
    } // LocalWeaponCollection
}
