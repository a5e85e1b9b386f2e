/*
 * Exposes the cinematic exporter's settings as read-only strings taken from the Parameters element
 * under /export/Cinematic in an export XML document. Load selects that element and passes it with
 * the logger to the base exporter config through the private constructor, the only way to create
 * an instance. Each property is a thin getter that asks the inherited GetParameter for a string
 * under a fixed parameter name; the class stores no values of its own, so lookups happen on every
 * access.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Configuration.Export.Implementation
{

    /// <summary>
    /// Cinematic export configuration class.
    /// </summary>
    internal class CinematicExportConfig : BaseExporterConfig, ICinematicExportConfig
    {
        #region Constants
        /// <summary>
        /// Parameter names used as lookup keys by the properties below; they must match the names
        /// in the Parameters element, and renaming one changes which setting its property returns.
        /// </summary>
        private static readonly String ZipDirectoryParam = "Zip Directory";
        private static readonly String ExportDirectoryParam = "Export Directory";
        private static readonly String ConcatListDirectoryParam = "Concat List Directory";
        private static readonly String ArtDirectoryParam = "Art Directory";
        private static readonly String HandlesDirectoryParam = "Handles Directory";
        private static readonly String FaceSettingsParam = "Face Settings";
        private static readonly String DefaultPedSpecParam = "Default Ped Spec";
        private static readonly String DefaultPropSpecParam = "Default Prop Spec";
        private static readonly String DefaultVehicleSpecParam = "Default Vehicle Spec";
        private static readonly String DefaultWeaponSpecParam = "Default Weapon Spec";
        private static readonly String DefaultCameraSpecParam = "Default Camera Spec";

        /// <summary>
        /// Compression defaults exist for all five asset types, including camera.
        /// </summary>
        private static readonly String DefaultPedCompressionParam = "Default Ped Compression";
        private static readonly String DefaultPropCompressionParam = "Default Prop Compression";
        private static readonly String DefaultVehicleCompressionParam = "Default Vehicle Compression";
        private static readonly String DefaultWeaponCompressionParam = "Default Weapon Compression";
        private static readonly String DefaultCameraCompressionParam = "Default Camera Compression";

        /// <summary>
        /// Skeleton defaults cover four asset types; there is no camera skeleton parameter.
        /// </summary>
        private static readonly String DefaultPedSkeletonParam = "Default Ped Skeleton";
        private static readonly String DefaultPropSkeletonParam = "Default Prop Skeleton";
        private static readonly String DefaultVehicleSkeletonParam = "Default Vehicle Skeleton";
        private static readonly String DefaultWeaponSkeletonParam = "Default Weapon Skeleton";
        #endregion // Constants

        #region Constructor(s)
        /// <summary>
        /// Private, so instances come only from Load; the base class receives the parameters
        /// element as given, including null.
        /// </summary>
        private CinematicExportConfig(ILog log, XElement xmlParamsElem)
            : base(log, xmlParamsElem)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Like every property here, it returns whatever GetParameter yields for its key, with no
        /// default or validation added in this class.
        /// </summary>
        public String ZipDirectory
        {
            get { return GetParameter<String>(ZipDirectoryParam); }
        }

        public String ExportDirectory
        {
            get { return GetParameter<String>(ExportDirectoryParam); }
        }

        public String ConcatListDirectory
        {
            get { return GetParameter<String>(ConcatListDirectoryParam); }
        }

        public String ArtDirectory
        {
            get { return GetParameter<String>(ArtDirectoryParam); }
        }

        public String HandlesDirectory
        {
            get { return GetParameter<String>(HandlesDirectoryParam); }
        }

        /// <summary>
        /// The five spec properties map ped, prop, vehicle, weapon and camera to their own
        /// parameter names.
        /// </summary>
        public String DefaultPedSpec
        {
            get { return GetParameter<String>(DefaultPedSpecParam); }
        }

        public String DefaultPropSpec
        {
            get { return GetParameter<String>(DefaultPropSpecParam); }
        }

        public String DefaultVehicleSpec
        {
            get { return GetParameter<String>(DefaultVehicleSpecParam); }
        }

        public String DefaultWeaponSpec
        {
            get { return GetParameter<String>(DefaultWeaponSpecParam); }
        }

        public String DefaultCameraSpec
        {
            get { return GetParameter<String>(DefaultCameraSpecParam); }
        }

        public String FaceSettings
        {
            get { return GetParameter<String>(FaceSettingsParam); }
        }

        /// <summary>
        /// Compression getters follow the same pattern, each reading one constant from the second
        /// group.
        /// </summary>
        public String DefaultPedCompression
        {
            get { return GetParameter<String>(DefaultPedCompressionParam); }
        }

        public String DefaultPropCompression
        {
            get { return GetParameter<String>(DefaultPropCompressionParam); }
        }

        public String DefaultVehicleCompression
        {
            get { return GetParameter<String>(DefaultVehicleCompressionParam); }
        }

        public String DefaultWeaponCompression
        {
            get { return GetParameter<String>(DefaultWeaponCompressionParam); }
        }

        public String DefaultCameraCompression
        {
            get { return GetParameter<String>(DefaultCameraCompressionParam); }
        }

        public String DefaultPedSkeleton
        {
            get { return GetParameter<String>(DefaultPedSkeletonParam); }
        }

        public String DefaultPropSkeleton
        {
            get { return GetParameter<String>(DefaultPropSkeletonParam); }
        }

        public String DefaultVehicleSkeleton
        {
            get { return GetParameter<String>(DefaultVehicleSkeletonParam); }
        }

        /// <summary>
        /// Last of the four skeleton getters; adding a new asset type means a constant, a property
        /// here and a member on ICinematicExportConfig.
        /// </summary>
        public String DefaultWeaponSkeleton
        {
            get { return GetParameter<String>(DefaultWeaponSkeletonParam); }
        }
        #endregion // Properties

        #region Static Controller Methods
        /// <summary>
        /// Load configuration data from XML file.
        /// </summary>
        public static ICinematicExportConfig Load(ILog log, XDocument xmlDoc)
        {
            // The XPath is absolute, so the root must be named export; if the path is missing,
            // XPathSelectElement returns null and that null goes to the base constructor, and with
            // several matches the first is used.
            XElement xmlParamsElem = xmlDoc.XPathSelectElement("/export/Cinematic/Parameters");
            return (new CinematicExportConfig(log, xmlParamsElem));
        }
        #endregion // Static Controller Methods
    }

} // LORVIVIO.Configuration.Export.Implementation namespace
