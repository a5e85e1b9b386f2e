/*
 * Defines the data contract classes that carry capture statistics read from raw telemetry JSON and
 * written out through DataContract serialization. Each property is tied to a short JSON key by
 * JsonValueProperty and, with one exception, is marked DataMember so it is also part of the
 * contract. The ped/vehicle and script memory stats hold nested TelemetryCaptureCountStatDto
 * values for each counter. The streaming memory stat pairs a hashed module name with an array of
 * per-category virtual and physical sizes. The thread stat pairs a hashed thread name with min,
 * max, average and standard deviation floats.
 */
using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Data transfer object representing Capture Stats that are persisted to the db.
    /// </summary>
    [DataContract]
    public class TelemetryCapturePedAndVehicleStatDto : TelemetryCaptureStatDto
    {
        #region Properties

        /// <summary>
        /// Each ped and vehicle counter below is a nested count stat object rather than a plain
        /// number. The incoming field must match the JSON key in the attribute, not the property
        /// name.
        /// </summary>
        [DataMember]
        [JsonValueProperty("numPeds")]
        public TelemetryCaptureCountStatDto NumPeds { get; set; }

        [DataMember]
        [JsonValueProperty("activePeds")]
        public TelemetryCaptureCountStatDto ActivePeds { get; set; }

        [DataMember]
        [JsonValueProperty("inactivePeds")]
        public TelemetryCaptureCountStatDto InactivePeds { get; set; }

        /// <summary>
        /// The Hi and Lo variants arrive under separate keys and are stored independently. Nothing
        /// here requires them to add up to NumPeds or any other counter.
        /// </summary>
        [DataMember]
        [JsonValueProperty("eventScanHiPeds")]
        public TelemetryCaptureCountStatDto EventScanHiPeds { get; set; }

        [DataMember]
        [JsonValueProperty("eventScanLoPeds")]
        public TelemetryCaptureCountStatDto EventScanLoPeds { get; set; }

        [DataMember]
        [JsonValueProperty("motionTaskHiPeds")]
        public TelemetryCaptureCountStatDto MotionTaskHiPeds { get; set; }

        [DataMember]
        [JsonValueProperty("motionTaskLoPeds")]
        public TelemetryCaptureCountStatDto MotionTaskLoPeds { get; set; }

        [DataMember]
        [JsonValueProperty("physicsHiPeds")]
        public TelemetryCaptureCountStatDto PhysicsHiPeds { get; set; }

        [DataMember]
        [JsonValueProperty("physicsLoPeds")]
        public TelemetryCaptureCountStatDto PhysicsLoPeds { get; set; }

        [DataMember]
        [JsonValueProperty("entityScanHiPeds")]
        public TelemetryCaptureCountStatDto EntityScanHiPeds { get; set; }

        [DataMember]
        [JsonValueProperty("entityScanLoPeds")]
        public TelemetryCaptureCountStatDto EntityScanLoPeds { get; set; }

        /// <summary>
        /// Vehicle keys use the short suffix "Vehs" while the property names spell out Vehicles.
        /// Renaming a property leaves its key unchanged; changing a key changes which JSON field
        /// fills the property.
        /// </summary>
        [DataMember]
        [JsonValueProperty("numVehs")]
        public TelemetryCaptureCountStatDto NumVehicles { get; set; }

        [DataMember]
        [JsonValueProperty("activeVehs")]
        public TelemetryCaptureCountStatDto ActiveVehicles { get; set; }

        [DataMember]
        [JsonValueProperty("inactiveVehs")]
        public TelemetryCaptureCountStatDto InactiveVehicles { get; set; }

        [DataMember]
        [JsonValueProperty("realVehs")]
        public TelemetryCaptureCountStatDto RealVehicles { get; set; }

        [DataMember]
        [JsonValueProperty("dummyVehs")]
        public TelemetryCaptureCountStatDto DummyVehicles { get; set; }

        [DataMember]
        [JsonValueProperty("superDummyVehs")]
        public TelemetryCaptureCountStatDto SuperDummyVehicles { get; set; }

        [DataMember]
        [JsonValueProperty("netDummyVehs")]
        public TelemetryCaptureCountStatDto NetDummyVehicles { get; set; }
        #endregion
    }

    /// <summary>
    /// Data transfer object representing Capture Script Memory Stats that are persisted to the db.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureScriptMemoryStatDto : TelemetryCaptureStatDto
    {
        #region Properties
        
        /// <summary>
        /// Script memory is kept as two count stats, one virtual and one physical, under the keys
        /// "virtMem" and "physMem".
        /// </summary>
        [DataMember]
        [JsonValueProperty("virtMem")]
        public TelemetryCaptureCountStatDto VirtualMemory { get; set; }

        [DataMember]
        [JsonValueProperty("physMem")]
        public TelemetryCaptureCountStatDto PhysicalMemory { get; set; }
        #endregion
    }

    /// <summary>
    /// Data transfer object representing Capture Streaming Memory Stats
    /// that are persisted to the db.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureStreamingMemoryStatDto : TelemetryCaptureStatDto
    {
        #region Properties
        /// <summary>
        /// The module is identified by a uint hash, stored exactly as received from the "mod" key.
        /// </summary>
        [DataMember]
        [JsonValueProperty("mod")]
        public uint ModuleNameHash { get; set; }

        /// <summary>
        /// Holds one element per memory category from the "cats" array. Each element carries its
        /// own hashed category name along with its virtual and physical sizes.
        /// </summary>
        [DataMember]
        [JsonValueProperty("cats")]
        public TelemetryCaptureStreamingMemoryValueDto[] MemoryValueStats { get; set; }
        #endregion
    }

    /// <summary>
    /// Data transfer object for a single streaming memory stat.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureStreamingMemoryValueDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// The "name" key carries a uint hash here, so the JSON must supply a number rather than
        /// text.
        /// </summary>
        [DataMember]
        [JsonValueProperty("name")]
        public uint CategoryNameHash { get; set; }

        [DataMember]
        [JsonValueProperty("virt")]
        public uint VirtualMemory { get; set; }

        [DataMember]
        [JsonValueProperty("phys")]
        public uint PhysicalMemory { get; set; }
        #endregion
    }

    /// <summary>
    /// Data transfer object representing Capture Thread Stats that are persisted to the db.
    /// </summary>
    [DataContract]
    public class TelemetryCaptureThreadStatDto : TelemetryCaptureStatDto
    {
        #region Properties

        /// <summary>
        /// Reuses the "name" key seen in the streaming category class, again as a uint hash
        /// identifying the thread.
        /// </summary>
        [DataMember]
        [JsonValueProperty("name")]
        public uint ThreadNameHash { get; set; }

        /// <summary>
        /// The min, max, avg and std values are copied straight from JSON as floats. Nothing here
        /// checks that min ≤ avg ≤ max or that std is non-negative.
        /// </summary>
        [DataMember]
        [JsonValueProperty("min")]
        public float Minimum { get; set; }

        [DataMember]
        [JsonValueProperty("max")]
        public float Maximum { get; set; }

        [DataMember]
        [JsonValueProperty("avg")]
        public float Average { get; set; }

        [DataMember]
        [JsonValueProperty("std")]
        public float StandardDeviation { get; set; }

        /// <summary>
        /// Unlike every other property in this file, StatIndex has no DataMember. It can be filled
        /// from the "idx" key but is left out when the object is serialized through its data
        /// contract.
        /// </summary>
        [JsonValueProperty("idx")]
        public uint StatIndex { get; set; }
        #endregion
    }
}
