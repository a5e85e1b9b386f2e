using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Asset.GameText;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.GameText;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Model.Vehicle
{
    /// <summary>
    /// Creates a branch's vehicle collection from its vehicle metadata and export data, or from
    /// the statistics database.
    /// </summary>
    public static class VehicleFactory
    {
        #region Constants
        /// <summary>
        /// The game's vehicle metadata (one Item per vehicle model).
        /// </summary>
        private const String c_vehiclesMetaFile = @"$(common)/data/vehicles.meta";

        /// <summary>
        /// The vehicles' export folder: a scene xml per vehicle model.
        /// </summary>
        private const String c_vehicleExportDirectory = @"$(export)/models/cdimages/vehicles";
        #endregion // Constants

        #region Static Controller Methods
        /// <summary>
        /// Creates the vehicles from the given source: the branch's metadata and export data
        /// (SceneXml, or SourceControl) or the statistics database's build (Database; a null build identifier means
        /// the latest).
        /// </summary>
        public static IVehicleCollection CreateCollection(DataSource source, IBranch branch = null, String buildIdentifier = null)
        {
            if (source == DataSource.SceneXml || source == DataSource.SourceControl)
            {
                if (branch == null)
                {
                    throw new ArgumentNullException("branch", "Branch must be supplied when creating a vehicle collection from SceneXml.");
                }
                return CreateCollectionFromExportData(branch);
            }
            else if (source == DataSource.Database)
            {
                return CreateCollectionFromDatabase(buildIdentifier);
            }
            throw new ArgumentException(String.Format("Unknown data source '{0}' specified while creating a vehicle collection.", source));
        }

        /// <summary>
        /// The vehicle metadata files of a branch: those its DLC content lists, or the core file.
        /// </summary>
        public static IEnumerable<String> GetVehicleMetadataFilenames(IBranch branch)
        {
            if (branch.Project.IsDLC)
            {
                return LORVIVIO.Model.Asset.Util.DLCContentUtil.GetFilenames(branch, "VEHICLE_METADATA_FILE");
            }
            return new String[] { branch.Environment.Subst(c_vehiclesMetaFile) };
        }
        #endregion // Static Controller Methods

        #region Private Methods
        /// <summary>
        /// A vehicle for each Item of the vehicle metadata; the friendly name is the English game
        /// text of the vehicle's game name.
        /// </summary>
        private static IVehicleCollection CreateCollectionFromExportData(IBranch branch)
        {
            LocalVehicleCollection collection = new LocalVehicleCollection(branch.Environment.Subst(c_vehicleExportDirectory));
            GameTextCollection gameText = new GameTextCollection(branch);
            gameText.LoadLanguage(Language.English);

            foreach (String filename in GetVehicleMetadataFilenames(branch))
            {
                if (!File.Exists(filename))
                {
                    Log.Log__Warning("{0} file doesn't exist.", filename);
                    continue;
                }

                XDocument doc = XDocument.Load(filename);
                foreach (XElement itemElem in doc.XPathSelectElements("//InitDatas/Item"))
                {
                    VehicleMetadataInfo info = LocalVehicle.ExtractDataFromMetadataElement(itemElem);
                    if (info.ModelName == null)
                    {
                        continue;
                    }

                    String friendlyName = null;
                    if (info.GameName != null)
                    {
                        gameText.TryGetText(info.GameName.ToLower(), Language.English, LORVIVIO.Platform.Platform.Independent, out friendlyName);
                    }
                    collection.Add(new LocalVehicle(info.ModelName, friendlyName, info.GameName, GetCategory(info.VehicleType), collection));
                }
            }
            return collection;
        }

        /// <summary>
        /// The category of a metadata vehicle type (VEHICLE_TYPE_CAR, _PLANE, _BOAT); None for
        /// the other types.
        /// </summary>
        private static VehicleCategory GetCategory(String vehicleType)
        {
            switch ((vehicleType ?? String.Empty).ToUpper())
            {
                case "VEHICLE_TYPE_CAR":
                    return VehicleCategory.Car;
                case "VEHICLE_TYPE_PLANE":
                    return VehicleCategory.Plane;
                case "VEHICLE_TYPE_BOAT":
                    return VehicleCategory.Boat;
                default:
                    return VehicleCategory.None;
            }
        }

        /// <summary>
        /// The vehicles the statistics server holds for a build (the latest when no build is
        /// named); null when there is no build.
        /// </summary>
        private static IVehicleCollection CreateCollectionFromDatabase(String buildIdentifier)
        {
            using (BuildClient client = new BuildClient())
            {
                if (buildIdentifier == null)
                {
                    BuildDto latest = client.GetLatest();
                    if (latest == null)
                    {
                        return null;
                    }
                    buildIdentifier = latest.Identifier;
                }

                SingleBuildVehicleCollection collection = new SingleBuildVehicleCollection(buildIdentifier);
                foreach (VehicleDto dto in client.GetAllVehiclesForBuild(buildIdentifier).Items)
                {
                    collection.Add(new DbVehicle(dto, collection));
                }
                return collection;
            }
        }
        #endregion // Private Methods
    } // VehicleFactory
} // LORVIVIO.Model.Vehicle
