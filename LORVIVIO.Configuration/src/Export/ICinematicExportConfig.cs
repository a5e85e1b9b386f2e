/*
 * Declares the read-only cinematic export settings, all strings: working directories, face
 * settings, and per asset type default spec, compression and skeleton names, on top of the shared
 * exporter contract.
 */
using System;

namespace LORVIVIO.Configuration.Export
{

    public interface ICinematicExportConfig : IExporterConfig
    {
        #region Properties
        String ZipDirectory { get; }
        String ExportDirectory { get; }
        String ConcatListDirectory { get; }
        String ArtDirectory { get; }
        String HandlesDirectory { get; }
        String FaceSettings { get; }
        String DefaultPedSpec { get; }
        String DefaultPropSpec { get; }
        String DefaultVehicleSpec { get; }
        String DefaultWeaponSpec { get; }
        String DefaultCameraSpec { get; }
        String DefaultPedCompression { get; }
        String DefaultPropCompression { get; }
        String DefaultVehicleCompression { get; }
        String DefaultWeaponCompression { get; }
        String DefaultCameraCompression { get; }
        /// <summary>
        /// Skeleton defaults cover ped, prop, vehicle and weapon; camera has no skeleton entry.
        /// </summary>
        String DefaultPedSkeleton { get; }
        String DefaultPropSkeleton { get; }
        String DefaultVehicleSkeleton { get; }
        String DefaultWeaponSkeleton { get; }
        #endregion // Properties
    }

} // LORVIVIO.Configuration.Export namespace
