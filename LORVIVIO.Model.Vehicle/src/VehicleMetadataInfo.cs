/*
 * Holds a vehicle's game name, model name and type as one mutable value.
 */
using System;
using LORVIVIO.Configuration;
using LORVIVIO.Platform;
using LORVIVIO.SceneXml.Statistics;

namespace LORVIVIO.Model.Vehicle
{
    /// <summary>
    /// As a struct it is copied on assignment, so changing a copy leaves the original unchanged.
    /// </summary>
    struct VehicleMetadataInfo
    {
        public String GameName { get; set; }

        public String ModelName { get; set; }

        public String VehicleType { get; set; }
    }
} // LORVIVIO.Model.Vehicle namespace
