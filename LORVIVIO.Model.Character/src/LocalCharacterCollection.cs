/*
 * Holds characters loaded from local export data and batches their stat loading. Non-platform
 * stats are loaded one character at a time through each character's own LoadStats. Platform stats
 * are loaded in a single pass that opens the streamed, component and cutscene pack files once,
 * passes them to every character, and then closes them. The game view and config are created on
 * first access, and the game view is disposed together with the collection if it was created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.ManagedRage;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Asset.Util;

namespace LORVIVIO.Model.Character
{
    public class LocalCharacterCollection : CharacterCollectionBase
    {
        #region Private member data
        /// <summary>
        /// Created on first access to GameView. Dispose releases it only if it exists.
        /// </summary>
        private ConfigGameView m_gameView;
        private IConfig m_config;
        #endregion

        #region Properties
        /// <summary>
        /// Expose the game view so we can open up pack files
        /// </summary>
        public ConfigGameView GameView
        {
            get
            {
                if (m_gameView == null)
                {
                    m_gameView = new ConfigGameView();
                }
                return m_gameView;
            }
        }

        /// <summary>
        /// Expose the config so we can open up pack files
        /// </summary>
        public IConfig Config
        {
            get
            {
                if (m_config == null)
                {
                    // Created once and reused for every later pack file open.
                    m_config = ConfigFactory.CreateConfig();
                }
                return m_config;
            }
        }

        public string ExportDataPath
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructor(s)
        public LocalCharacterCollection(string exportDataPath)
            : base()
        {
            this.ExportDataPath = exportDataPath;
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Loads the actual stat data for this asset
        /// </summary>
        public override void LoadStats(IEnumerable<StreamableStat> statsToLoad)
        {
            // The Where filter is lazy and is evaluated again each time a character enumerates it.
            IEnumerable<StreamableStat> statsOtherThanAllAssets = statsToLoad.Where(item => item != StreamableCharacterStat.PlatformStats);
            foreach (ICharacter character in this.AllCharacters)
            {
                if (!character.AreStatsLoaded(statsOtherThanAllAssets))
                {
                    character.LoadStats(statsOtherThanAllAssets);
                }
            }

            // If even one character lacks platform stats, every character's platform stats are
            // reloaded, including those already loaded.
            if (statsToLoad.Contains(StreamableCharacterStat.PlatformStats) && 
                !this.ArePlatformStatsLoaded())
            {
                this.LoadPlatformStatsFromExportData();
            }
        }

        /// <summary>
        /// Stops at the first character without platform stats. An empty collection counts as fully
        /// loaded.
        /// </summary>
        private bool ArePlatformStatsLoaded()
        {
            bool allStatsLoaded = true;
            foreach (ICharacter character in this.AllCharacters)
            {
                if (!character.IsStatLoaded(StreamableCharacterStat.PlatformStats))
                {
                    allStatsLoaded = false;
                    break;
                }
            }

            return allStatsLoaded;
        }

        /// <summary>
        /// Every character must be a LocalCharacter. The as cast yields null for any other type,
        /// and the call on it then throws.
        /// </summary>
        private void LoadPlatformStatsFromExportData()
        {
            // Work out the folders we are checking
            List<ContentNode> streamedPedNodes = this.GameView.Content.Root.FindAll("streamedpeds", "directory");
            string streamedPedFolder = LocalLoadUtil.GeneratePathForNodes(streamedPedNodes);
            IDictionary<Platform.Platform, Packfile> streamedPackFiles = null;
            if (!String.IsNullOrEmpty(streamedPedFolder))
            {
                streamedPackFiles = LocalLoadUtil.OpenPackFiles(streamedPedFolder, this.GameView, this.Config);
            }
            else
            {
                streamedPackFiles = new Dictionary<Platform.Platform, Packfile>();
            }

            List<ContentNode> componentPedNodes = this.GameView.Content.Root.FindAll("componentpeds", "directory");
            string componentPedFolder = LocalLoadUtil.GeneratePathForNodes(componentPedNodes);
            IDictionary<Platform.Platform, Packfile> componentPackFiles = null;
            if (!String.IsNullOrEmpty(componentPedFolder))
            {
                componentPackFiles = LocalLoadUtil.OpenPackFiles(componentPedFolder, this.GameView, this.Config);
            }
            else
            {
                componentPackFiles = new Dictionary<Platform.Platform, Packfile>();
            }

            List<ContentNode> cutscenePedNodes = this.GameView.Content.Root.FindAll("cutspeds", "directory");
            string cutscenePedFolder = LocalLoadUtil.GeneratePathForNodes(cutscenePedNodes);
            IDictionary<Platform.Platform, Packfile> cutscenePackFiles = null;
            if (!String.IsNullOrEmpty(cutscenePedFolder))
            {
                cutscenePackFiles = LocalLoadUtil.OpenPackFiles(cutscenePedFolder, this.GameView, this.Config);
            }
            else
            {
                cutscenePackFiles = new Dictionary<Platform.Platform, Packfile>();
            }

            // Now go through all the character assets and load the platform stats
            foreach (ICharacter character in this.AllCharacters)
            {
                (character as LocalCharacter).LoadPlatformStatsFromExportData(componentPackFiles, cutscenePackFiles, streamedPackFiles);
            }

            // Closed only after all characters have read their sizes, because every character
            // shares these same pack file maps.
            LocalLoadUtil.ClosePackFiles(streamedPackFiles);
            LocalLoadUtil.ClosePackFiles(componentPackFiles);
            LocalLoadUtil.ClosePackFiles(cutscenePackFiles);
        }
        #endregion // Public Methods

        #region Disposable Pattern
        /// <summary>
        /// Disposes the base collection first, then the game view if one was created.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (m_gameView != null)
            {
                m_gameView.Dispose();
            }
        }
        #endregion
    } // LocalCharacterCollection
} // LORVIVIO.Model.Character
