using System;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Configuration.Export.Implementation
{

    /// <summary>
    /// Export configuration of a project, read from export.xml in the tools config directory
    /// (root element "export", one child per asset type holding its Parameters).
    /// </summary>
    internal class ExportConfig : IExportConfig
    {
        #region Properties
        public IProject Project { get; private set; }
        public ExportConfigType Types { get; private set; }
        public IAnimationExportConfig Animation { get; private set; }
        public ICharacterExportConfig Character { get; private set; }
        public ICutsceneExportConfig Cutscene { get; private set; }
        public IMapExportConfig Map { get; private set; }
        public IVehicleExportConfig Vehicle { get; private set; }
        public IWeaponExportConfig Weapon { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        private ExportConfig(IProject project, ExportConfigType types)
        {
            this.Project = project;
            this.Types = types;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Cache directory of an asset type, expanded through the branch environment.
        /// </summary>
        public string GetCachePath(IBranch branch, ExportConfigType type)
        {
            IExporterConfig config;
            switch (type)
            {
                case ExportConfigType.Animation: config = this.Animation; break;
                case ExportConfigType.Character: config = this.Character; break;
                case ExportConfigType.Cutscene: config = this.Cutscene; break;
                case ExportConfigType.Map: config = this.Map; break;
                case ExportConfigType.Vehicle: config = this.Vehicle; break;
                case ExportConfigType.Weapon: config = this.Weapon; break;
                default: throw new ArgumentException("One export type expected.", "type");
            }
            return (branch.Environment.Subst(config.CacheDirectory));
        }
        #endregion // Methods

        #region Static Controller Methods
        /// <summary>
        /// Load the export configuration; every asset type section is read (a missing section
        /// gives an empty parameter set).  A missing file throws ConfigurationException.
        /// </summary>
        public static IExportConfig Load(ILog log, IProject project, ExportConfigType types)
        {
            String filename = Path.Combine(project.Config.ToolsConfigDirectory, "export.xml");
            if (!File.Exists(filename))
                throw new ConfigurationException("Export configuration file does not exist.") { Filename = filename };

            XDocument xmlDoc = XDocument.Load(filename);
            ExportConfig config = new ExportConfig(project, types);
            config.Animation = AnimationExportConfig.Load(log, xmlDoc);
            config.Character = CharacterExportConfig.Load(log, xmlDoc);
            config.Cutscene = CutsceneExportConfig.Load(log, xmlDoc);
            config.Map = MapExportConfig.Load(log, xmlDoc);
            config.Vehicle = VehicleExportConfig.Load(log, xmlDoc);
            config.Weapon = WeaponExportConfig.Load(log, xmlDoc);
            return (config);
        }
        #endregion // Static Controller Methods
    }

} // LORVIVIO.Configuration.Export.Implementation namespace
