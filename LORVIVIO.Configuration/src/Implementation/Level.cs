using System;
using System.IO;
using System.Collections.Generic;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Represents a level.
    /// </summary>
    internal class Level : ILevel
    {
        #region Private variables
        /// <summary>
        /// Data member for the ID property.
        /// </summary>
        private readonly Guid _id;

        /// <summary>
        /// Data member for the Name property.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// Data member for the FriendlyName property.
        /// </summary>
        private readonly string _friendlyName;

        /// <summary>
        /// Data member for the CommonDirectory property.
        /// </summary>
        private readonly string _commonDirectory;

        /// <summary>
        /// Data member for the ExportDirectory property.
        /// </summary>
        private readonly string _exportDirectory;

        /// <summary>
        /// Data member for the ProcessedDirectory property.
        /// </summary>
        private readonly string _processedDirectory;

        /// <summary>
        /// Data member for the MetadataFilename property.
        /// </summary>
        private readonly string _metadataFilename;

        /// <summary>
        /// Data member for the VaultAssetsPath property.
        /// </summary>
        private readonly string _vaultAssetPath;

        /// <summary>
        /// Data member for the BugstarId property.
        /// </summary>
        private readonly Nullable<uint> _bugstarId;

        /// <summary>
        /// Backing field for the BackgroundMaps property.
        /// </summary>
        private readonly IMapCollection _backgroundMaps;

        /// <summary>
        /// Backing field for MapsSource property
        /// </summary>
        private readonly String _mapsSource;

        /// <summary>
        /// Backing field for VectorMapFile property
        /// </summary>
        private readonly String _vectorMapFilename;

        /// <summary>
        /// Backing field for Environment property
        /// </summary>
        private readonly LORVIVIO.Base.IEnvironment _environment;

        #endregion // Private variables

        #region Public properties

        public Level(LORVIVIO.Base.IEnvironment enviroment, Guid identifier, String name, String friendlyName,
            String commonDirectory, String exportDirectory, String processedDirectory, String metadataFilename,
            String vaultAssetsPath, String vectorMapFilename, Nullable<UInt32> bugstarId, IMapCollection backgroundMaps, String mapsSource)
        {
            this._id = identifier;
            this._name = name;
            this._friendlyName = friendlyName;
            this._commonDirectory = commonDirectory;
            this._exportDirectory = exportDirectory;
            this._processedDirectory = processedDirectory;
            this._metadataFilename = metadataFilename;
            this._vaultAssetPath = vaultAssetsPath;
            this._bugstarId = bugstarId;
            this._backgroundMaps = backgroundMaps;
            this._mapsSource = mapsSource;
            this._vectorMapFilename = vectorMapFilename;
            // The level gets its own environment wrapped around the one passed in, so the level
            // variables added below stay local to this level.
            this._environment = new LORVIVIO.Configuration.Implementation.Environment(enviroment);
            // These four names let the stored directory strings refer to the level's own name and
            // directories when they are substituted.
            this._environment.Add("LevelName", this._name);
            this._environment.Add("LevelCommonDirectory", this._commonDirectory);
            this._environment.Add("LevelExportDirectory", this._exportDirectory);
            this._environment.Add("LevelProcessedDirectory", this._processedDirectory);
        }

        /// <summary>
        /// Unique identifier, using System.Guid class.
        /// </summary>
        public Guid Id
        {
            get { return (this._id); }
        }

        /// <summary>
        /// Unique level name.
        /// </summary>
        public String Name
        {
            get { return (this._name); }
        }

        /// <summary>
        /// Friendly level name.
        /// </summary>
        public String FriendlyName
        {
            get { return (this._friendlyName); }
        }

        /// <summary>
        /// Level common data directory.
        /// </summary>
        public String CommonDirectory
        {
            get 
            {
                // Paths are stored raw and substituted and made absolute on every read, so later
                // environment changes show up here.
                return (Path.GetFullPath(this._environment.Subst(this._commonDirectory)));
            }
        }

        /// <summary>
        /// Level export data directory.
        /// </summary>
        public String ExportDirectory
        {
            get 
            {
                return (Path.GetFullPath(this._environment.Subst(this._exportDirectory)));
            }
        }

        /// <summary>
        /// Level processed data directory.
        /// </summary>
        public String ProcessedDirectory
        {
            get
            {
                return (Path.GetFullPath(this._environment.Subst(this._processedDirectory)));
            }
        }

        /// <summary>
        /// Level metadata directory.
        /// </summary>
        public String MetadataFilename
        {
            get
            {
                return (Path.GetFullPath(this._environment.Subst(this._metadataFilename)));
            }
        }

        /// <summary>
        /// Level vault assets path.
        /// </summary>
        public String VaultAssetsPath
        {
            get
            {
                // Unlike the directory properties, this is not passed through Path.GetFullPath
                // because it is compared as a vault path, not a local file path.
                return (this._environment.Subst(this._vaultAssetPath));
            }
        }

        /// <summary>
        /// Bug database identifier for this level.
        /// </summary>
        public Nullable<UInt32> BugstarId
        {
            get { return (this._bugstarId); }
        }

        /// <summary>
        /// A collection of background map data.
        /// </summary>
        public IMapCollection BackgroundMaps
        {
            get { return (this._backgroundMaps); }
        }

        /// <summary>
        /// Source of the map data for the level.
        /// </summary>
        public Uri MapsSource
        {
            // Throws UriFormatException if the substituted string is not a valid absolute URI.
            get { return new Uri(this._environment.Subst(this._mapsSource)); }
        }

        /// <summary>
        /// The filename of the vector map containing all the border lines used to classify the level boundaries.
        /// </summary>
        public string VectorMapFile
        {
            get { return this._environment.Subst(this._vectorMapFilename); }
        }
        #endregion // Public properties

        #region Controller methods
        /// <summary>
        /// Prefix match, case-insensitive, against the export, processed and common directories. A
        /// sibling directory whose name starts with one of these also matches.
        /// </summary>
        public bool IsLevelFile(String filepath)
        {
            if (null == filepath)
                throw new ArgumentNullException("filepath");
            
            String fullpath = Path.GetFullPath(filepath);
            return ((fullpath.StartsWith(ExportDirectory, StringComparison.OrdinalIgnoreCase)) ||
                (fullpath.StartsWith(ProcessedDirectory, StringComparison.OrdinalIgnoreCase)) ||
                (fullpath.StartsWith(CommonDirectory, StringComparison.OrdinalIgnoreCase)));
        }

        public bool IsLevelFile(IEnumerable<ITarget> targets, String filepath)
        {
            // Throws ArgumentNullException for a null filepath before targets is touched.
            bool result = IsLevelFile(filepath);

            if (!result)
            {
                // Targets are only checked when the level directories gave no match. A null
                // targets sequence throws only in that case.
                String fullpath = Path.GetFullPath(filepath);
                foreach (ITarget target in targets)
                {
                    if (IsLevelFileFromTarget(target, fullpath))
                        return (true);
                }
            }
            return (result);
        }

        /// <summary>
        /// Determine whether a Vault asset path string is a Level Vault path.
        /// </summary>
        /// <param name="vaultAssetPath"></param>
        /// <returns></returns>
        public bool IsLevelVaultAsset(String vaultAssetPath)
        {
            if (null == vaultAssetPath)
                throw new ArgumentNullException("vaultAssetPath");
            
            // Case-insensitive prefix test against the substituted vault path.
            return (vaultAssetPath.StartsWith(this.VaultAssetsPath, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsLevelVaultAsset(Uri vaultAssetPath)
        {
            if (null == vaultAssetPath)
                throw new ArgumentNullException("vaultAssetPath");
            
            // Relative URIs have no AbsoluteUri to compare, so they are rejected here; the assert
            // only fires in debug builds, the throw always does.
            System.Diagnostics.Debug.Assert(vaultAssetPath.IsAbsoluteUri, String.Format("Non-Absolute Uri Vault Asset Path ({0}).  Not supported.", vaultAssetPath));
            if (!vaultAssetPath.IsAbsoluteUri)
                throw (new NotSupportedException(String.Format("Non-Absolute Uri Vault Asset Path ({0}).  Not supported.", vaultAssetPath)));

            return (vaultAssetPath.AbsoluteUri.StartsWith(this.VaultAssetsPath, StringComparison.OrdinalIgnoreCase));
        }
        #endregion // Controller methods

        #region Private Methods
        #endregion // Private Methods   

        #region Private Static Methods
        /// <summary>
        /// Determine whether a target local asset belongs to the level.
        /// </summary>
        /// <param name="targets"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private bool IsLevelFileFromTarget(ITarget targets, String filepath)
        {
            // ResourcePath is compared as given, without substitution or normalisation, so it must
            // already be a full path for this to match.
            return (filepath.StartsWith(targets.ResourcePath, StringComparison.OrdinalIgnoreCase));
        }
        #endregion // Private Static Methods
    }
} // LORVIVIO.Configuration.Implementation namespace
