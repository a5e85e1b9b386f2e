namespace LORVIVIO.Configuration.Export
{

    /// <summary>
    /// 
    /// </summary>
    public interface IExportConfig
    {
        /// <summary>
        /// 
        /// </summary>
        IProject Project { get; }

        /// <summary>
        /// 
        /// </summary>
        ExportConfigType Types { get; }

        #region Type Specific Configuration Chunks
        /// <summary>
        /// 
        /// </summary>
        IAnimationExportConfig Animation { get; }
        
        /// <summary>
        /// 
        /// </summary>
        ICharacterExportConfig Character { get; }
        
        /// <summary>
        /// 
        /// </summary>
        ICutsceneExportConfig Cutscene { get; }
        
        /// <summary>
        /// 
        /// </summary>
        IMapExportConfig Map { get; }
        
        /// <summary>
        /// 
        /// </summary>
        IVehicleExportConfig Vehicle { get; }
        
        /// <summary>
        /// 
        /// </summary>
        IWeaponExportConfig Weapon { get; }
        #endregion // Type Specific Configuration Chunks

        #region Methods

        /// <summary>
        /// Returns the custom cache path for the given branch/export config type.  This
        /// cache path is sync'd independent of the branch cache directory and stored under
        /// the cache directory.
        /// </summary>
        string GetCachePath(IBranch branch, ExportConfigType type);
        #endregion // Methods
    } // IExportConfig
} // LORVIVIO.Configuration.Export
