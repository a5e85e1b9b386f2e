using System;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Level Template AXE Implementation.
    /// </summary>
    internal class LevelTemplate :
        ILevelTemplate
    {
        #region Properties
        /// <summary>
        /// Level template name.
        /// </summary>
        public String Name { get { return ( _name ); } }
        /// <summary>
        /// Every field is readonly and set once in the constructor, so a template never changes
        /// after construction.
        /// </summary>
        private readonly String _name;

        /// <summary>
        /// Dependent Assets common directory.
        /// </summary>
        public String CommonDirectory { get { return ( _commonDirectory ); } }
        private readonly String _commonDirectory;

        /// <summary>
        /// Export directory (LOD split etc)
        /// </summary>
        public String ExportDirectory { get { return (_exportDirectory); } }
        private readonly String _exportDirectory;

        /// <summary>
        /// Directory for post-processed map assets.
        /// </summary>
        public String ProcessedDirectory { get { return (_processedDirectory); } }
        private readonly String _processedDirectory;

        /// <summary>
        /// Directory for map assets that are wholly referenced within
        /// a map filename.
        /// </summary>
        public String IndependentDirectory { get { return (_independentDirectory); } }
        private readonly String _independentDirectory;

        /// <summary>
        /// Path to metadata file name
        /// </summary>
        public String MetadataFilename { get { return (_metadataFilename); } }
        private readonly String _metadataFilename;

        /// <summary>
        /// GTA V Vault path: assets
        /// </summary>
        public String VaultAssetsPath { get { return (_vaultAssetPath); } }
        private readonly String _vaultAssetPath;

        /// <summary>
        /// GTA V Vault path: area codes
        /// </summary>
        public String VaultAreaCodesPath { get { return (_vaultAreaCodesPath); } }
        private readonly String _vaultAreaCodesPath;

        /// <summary>
        /// GTA V Vault path: archetypes
        /// </summary>
        public String VaultArchetypesPath { get { return (_vaultArchetypesPath); } }
        private readonly String _vaultArchetypesPath;

        /// <summary>
        /// GTA V Vault path: entities
        /// </summary>
        public String VaultEntitiesPath { get { return (_vaultEntitiesPath); } }
        private readonly String _vaultEntitiesPath;

        /// <summary>
        /// GTA V Vault path: scenarios
        /// </summary>
        public String VaultScenariosPath { get { return (_vaultScenariosPath); } }
        private readonly String _vaultScenariosPath;

        /// <summary>
        /// GTA V Vault path: interior contents
        /// </summary>
        public String VaultInteriorContentsPath { get { return (_vaultInteriorContentsPath); } }
        private readonly String _vaultInteriorContentsPath;

        /// <summary>
        /// Path to the vectorisation roads map file.
        /// </summary>
        public String VectorMapFilePath { get { return (_vectorMapFilePath); } }
        private readonly String _vectorMapFilePath;

            /// <summary>
        /// Path to the collision vector map file.
        /// </summary>
        public String CollisionVectorMapFilePath { get { return (_collisionVectorMapFilePath); } }
        private readonly String _collisionVectorMapFilePath;

        /// <summary>
        /// The path to the .maps source in the perforce depot.
        /// </summary>
        public String MapsSource { get { return (_mapsSource); } }
        private readonly String _mapsSource;
        #endregion // Properties
        
        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelTemplate( String name, 
            String commonDirectory, 
            String exportDirectory,
            String processedDirectory, 
            String independentDirectory,
            String metadataFilename, 
            String vaultAssetsPath, 
            String vaultAreaCodesPath, 
            String vaultArchetypesPath, 
            String vaultEntitiesPath, 
            String vaultScenariosPath,
            String vaultInteriorContentsPath, 
            String vectorMapFilePath,
            String collisionVectorMapFilePath,
            String mapsSource )
        {
            // The name is stored as given and not interned, so it may be null; every other path
            // argument goes through String.Intern and must be non-null.
            _name = name;
            // String.Intern throws ArgumentNullException on null, so callers must pass
            // String.Empty rather than null for any absent directory or path. Interning makes
            // templates that share a path share one string instance.
            _commonDirectory = String.Intern(commonDirectory);
            _exportDirectory = String.Intern(exportDirectory);
            _processedDirectory = String.Intern(processedDirectory);
            _independentDirectory = String.Intern(independentDirectory);
            _metadataFilename = String.Intern(metadataFilename);
            // Note the field is named _vaultAssetPath (singular) while the property and parameter
            // are plural.
            _vaultAssetPath = String.Intern(vaultAssetsPath);
            _vaultAreaCodesPath = String.Intern(vaultAreaCodesPath);
            _vaultArchetypesPath = String.Intern(vaultArchetypesPath);
            _vaultEntitiesPath = String.Intern(vaultEntitiesPath);
            _vaultScenariosPath = String.Intern(vaultScenariosPath);
            _vaultInteriorContentsPath = String.Intern(vaultInteriorContentsPath);
            _vectorMapFilePath = String.Intern(vectorMapFilePath);
            _collisionVectorMapFilePath = String.Intern(collisionVectorMapFilePath);
            // MapsSource is the one optional value: null is preserved and means no maps source was
            // configured, which is distinct from an empty string.
            _mapsSource = (mapsSource != null) ? String.Intern(mapsSource) : null;
        }
        #endregion // Constructor
    }
}
