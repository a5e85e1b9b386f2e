/*
 * Builds weapon collections from either local export data or the statistics database. The static
 * CreateCollection checks that the argument it needs is present and times the build through a
 * profile context; the obsolete instance version uses the branch given at construction. Export
 * data builds read each weapon metadata file, turn every CWeaponInfo item into a LocalWeapon and
 * look up its English display name in game text. Database builds ask a BuildClient for every
 * weapon of a build and wrap each one in a DbWeapon inside a SingleBuildWeaponCollection.
 */
namespace LORVIVIO.Model.Weapon
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using LORVIVIO.Configuration;
    using LORVIVIO.Model.Common;

    public class WeaponFactory : IWeaponFactory
    {
        #region Constants
        /// <summary>
        /// $(common) is expanded through the branch environment's Subst when this path is used for
        /// a non-DLC project.
        /// </summary>
        private const String _weaponsMetaFile = "$(common)\\data\\ai\\weapons.meta";
        #endregion // Constants
        #region Private fields
        private static Base.Logging.ILog _log = Base.Logging.LogFactory.CreateUniversalLog("WeaponFactory");
        /// <summary>
        /// Used only by the instance CreateCollection; the static methods take the branch as an
        /// argument.
        /// </summary>
        private IBranch _branch;
        #endregion // Private fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the WeaponFactory class using a singular workspace.
        /// 
        /// Obsolete: Use the IBranch version of the constructor.
        /// </summary>
        [Obsolete("Use the IBranch version of the constructor.")]
        public WeaponFactory()
            : this(ConfigFactory.CreateConfig())
        {
        }

        /// <summary>
        /// Initializes a new instance of the WeaponFactory class using a singular workspace.
        /// </summary>
        /// <param name="config">Currently loaded config.</param>
        [Obsolete("Use the IBranch version of the constructor.")]
        public WeaponFactory(IConfig config)
            : this(config.CoreProject.DefaultBranch)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WeaponFactory class using a multibuild workspace.
        /// 
        /// Obsolete: Use the static controller method instead.
        /// </summary>
        [Obsolete("Use the static controller method instead.")]
        public WeaponFactory(IBranch branch)
        {
            _branch = branch;
        }
        #endregion // Constructor

        [Obsolete("Use the static method instead.")]
        public IWeaponCollection CreateCollection(Common.DataSource source, String buildIdentifier = null)
        {
            IWeaponCollection result = null;

            // Unlike the static overload, this one does not handle SourceControl, which throws
            // ArgumentException, and it passes a null buildIdentifier on, so the database path
            // picks the latest build.
            if (Common.DataSource.SceneXml == source)
            {
                _log.Profile("WeaponFactory:CreateCollection:SceneXml");
                result = CreateCollectionFromExportData(_branch);
                _log.ProfileEnd();
            }
            else if (Common.DataSource.Database == source)
            {
                _log.Profile("WeaponFactory:CreateCollection:Database");
                result = CreateCollectionFromDatabase(buildIdentifier);
                _log.ProfileEnd();
            }
            else
            {
                throw new ArgumentException(String.Format("Unknown data source '{0}' specified while creating a weapon collection.", source.ToString()));
            }
           
            return result;
        }

        public static IWeaponCollection CreateCollection(Common.DataSource source, IBranch branch = null, String buildIdentifier = null)
        {
            IWeaponCollection result = null;

            // SourceControl is treated the same as SceneXml: both read export data from the
            // branch.
            if (Common.DataSource.SceneXml == source || Common.DataSource.SourceControl == source)
            {
                if (branch == null)
                {
                    throw new ArgumentNullException("branch", "Branch must be supplied when creating a weapon collection from SceneXml.");
                }
                using (new Base.Logging.ProfileContext(_log, "WeaponFactory:CreateCollection:SceneXml"))
                {
                    result = CreateCollectionFromExportData(branch);
                }
            }
            else if (Common.DataSource.Database == source)
            {
                // The branch is not used here; the build identifier is.
                if (buildIdentifier == null)
                {
                    // Because null is rejected here, this overload never reaches the latest-build
                    // fallback in CreateCollectionFromDatabase.
                    throw new ArgumentNullException("buildIdentifier", "Build identifier must be supplied when creating a weapon collection from the database.");
                }
                using (new Base.Logging.ProfileContext(_log, "WeaponFactory:CreateCollection:Database"))
                {
                    result = CreateCollectionFromDatabase(buildIdentifier);
                }
            }
            else
            {
                throw new ArgumentException(String.Format("Unknown data source '{0}' specified while creating a weapon collection.", source.ToString()));
            }

            return result;
        }

        private static IWeaponCollection CreateCollectionFromExportData(IBranch branch)
        {
            // Weapon scene exports live in a weapons folder under the branch's assets, where each
            // LocalWeapon later looks for its model's XML file.
            String exportDataPath = Path.Combine(branch.Assets, "weapons");
            LocalWeaponCollection result = new LocalWeaponCollection(exportDataPath);

            LORVIVIO.Model.Asset.GameText.GameTextCollection gameTextCollection = new LORVIVIO.Model.Asset.GameText.GameTextCollection(branch);
            // English text is loaded once up front and used for every weapon's friendly name.
            gameTextCollection.LoadLanguage(LORVIVIO.Model.Common.GameText.Language.English);

            foreach (String filename in GetWeaponInfoFilenames(branch))
            {
            // A missing file is logged as a warning and skipped; the other files are still read.
            if (File.Exists(filename) == true)
            {
                // An exception inside one file is logged and ends only that file; weapons already
                // added from it stay in the collection.
                try
                {
                    XDocument weaponDocument = XDocument.Load(filename);
                    // Only Item elements whose type attribute is CWeaponInfo, at any depth, become
                    // weapons.
                    foreach (XElement itemElem in weaponDocument.XPathSelectElements("//Item[@type='CWeaponInfo']"))
                    {
                        WeaponMetadataInfo weaponData = LocalWeapon.ExtractDataFromMetadataElement(itemElem);

                        // Items without a Name element are skipped.
                        if (weaponData.GameName != null)
                        {
                            String hashKey = weaponData.HumanNameHash.ToLower();
                            String friendlyName = null;
                            // The key is lowercased before the comparison, so WT_INVALID also
                            // matches; for that key no lookup is made and the weapon gets a null
                            // friendly name.
                            if (hashKey != "wt_invalid")
                            {
                                gameTextCollection.TryGetText(hashKey, LORVIVIO.Model.Common.GameText.Language.English, LORVIVIO.Platform.Platform.Independent, out friendlyName);
                            }

                            LORVIVIO.Model.Common.IWeapon newWeapon = new LocalWeapon(weaponData.GameName, friendlyName, weaponData.ModelName, weaponData.StatName, weaponData.Category, result);
                            result.Add(newWeapon);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.ToolException(ex, "Unhandled exception occurred while creating the weapons collection for branch {0}.", branch.Name);
                }
            }
            else
            {
                _log.Warning("{0} file doesn't exist.", filename);
            }
            }
            return result;
        }

        /// <summary>
        /// Enumerate over all of the filenames that should be parsed for weapon information. This will involve parsing dlc content if the branch represents
        /// a dlc project.
        /// </summary>
        public static IEnumerable<String> GetWeaponInfoFilenames(IBranch branch)
        {
            // As an iterator, this runs only when the caller enumerates it; DLC projects yield
            // every file DLCContentUtil returns for WEAPONINFO_FILE, and other projects yield the
            // single weapons.meta path.
            if (branch.Project.IsDLC)
            {
                foreach (String filename in LORVIVIO.Model.Asset.Util.DLCContentUtil.GetFilenames(branch, "WEAPONINFO_FILE"))
                {
                    yield return filename;
                }
            }
            else
            {
                yield return branch.Environment.Subst(_weaponsMetaFile);
            }
        }

        /// <summary>
        /// Returns null when no build can be found or when any call throws; the exception is logged
        /// rather than passed on, so callers must check for null.
        /// </summary>
        private static IWeaponCollection CreateCollectionFromDatabase(String buildIdentifier)
        {
            IWeaponCollection result = null;

            try
            {
                using (LORVIVIO.Statistics.Client.ServiceClients.BuildClient client = new LORVIVIO.Statistics.Client.ServiceClients.BuildClient())
                {
                    // With no identifier, the latest build from the service is used; if the
                    // service reports none, the result stays null.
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
                        result = new SingleBuildWeaponCollection(buildIdentifier);

                        // Each weapon DTO of the build becomes a DbWeapon that refers back to the
                        // new collection.
                        foreach (LORVIVIO.Statistics.Common.Dto.GameAssets.WeaponDto weaponDto in client.GetAllWeaponsForBuild(buildIdentifier).Items)
                        {
                            Weapon weapon = new DbWeapon(weaponDto, result);
                            result.Add(weapon);
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                _log.ToolException(ex, "Unhandled exception occurred while creating a weapon collection from the database.");
            }

            return result;
        }
    } // WeaponFactory
}
