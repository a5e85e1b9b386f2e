/*
 * Carries eighteen ped and vehicle figures from a capture as a data contract, so each property is
 * serialized under its own property name. The XML constructor fills the figures one at a time
 * through GetStat, which wraps the matching child element in a PedAndVehicleStat. The
 * parameterless constructor leaves every figure null for callers that set the properties
 * themselves.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace LORVIVIO.Model.Statistics.Captures
{
    /// <summary>
    /// Ped and vehicle counts over a capture; each figure is read from the child element named
    /// after it (numPeds, numActivePeds, ...) and stays null when that child is absent.
    /// </summary>
    [DataContract]
    public class PedAndVehicleResult
    {
        #region Properties
        /// <summary>
        /// Data members are matched by property name, so renaming a property changes the serialized
        /// contract even though the XML element name read in the constructor stays the same.
        /// </summary>
        [DataMember]
        public PedAndVehicleStat NumPeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumActivePeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumInactivePeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumEventScanHiPeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumEventScanLoPeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumMotionTaskHiPeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumMotionTaskLoPeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumPhysicsHiPeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumPhysicsLoPeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumEntityScanHiPeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumEntityScanLoPeds { get; set; }

        [DataMember]
        public PedAndVehicleStat NumVehicles { get; set; }

        [DataMember]
        public PedAndVehicleStat NumActiveVehicles { get; set; }

        [DataMember]
        public PedAndVehicleStat NumInactiveVehicles { get; set; }

        [DataMember]
        public PedAndVehicleStat NumRealVehicles { get; set; }

        [DataMember]
        public PedAndVehicleStat NumDummyVehicles { get; set; }

        [DataMember]
        public PedAndVehicleStat NumSuperDummyVehicles { get; set; }

        [DataMember]
        public PedAndVehicleStat NumNetworkDummyVehicles { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Leaves every figure null.
        /// </summary>
        public PedAndVehicleResult()
        {
        }

        /// <summary>
        /// Parse failures propagate; TestResults catches them and leaves its result null.
        /// </summary>
        public PedAndVehicleResult(XElement element)
        {
            // The element names are plain strings, so the lookup is case-sensitive and outside any
            // namespace; an element named "NumPeds", or numPeds inside a namespace, leaves the
            // figure null.
            NumPeds = GetStat(element, "numPeds");
            NumActivePeds = GetStat(element, "numActivePeds");
            NumInactivePeds = GetStat(element, "numInactivePeds");
            NumEventScanHiPeds = GetStat(element, "numEventScanHiPeds");
            NumEventScanLoPeds = GetStat(element, "numEventScanLoPeds");
            NumMotionTaskHiPeds = GetStat(element, "numMotionTaskHiPeds");
            NumMotionTaskLoPeds = GetStat(element, "numMotionTaskLoPeds");
            NumPhysicsHiPeds = GetStat(element, "numPhysicsHiPeds");
            NumPhysicsLoPeds = GetStat(element, "numPhysicsLoPeds");
            NumEntityScanHiPeds = GetStat(element, "numEntityScanHiPeds");
            NumEntityScanLoPeds = GetStat(element, "numEntityScanLoPeds");
            NumVehicles = GetStat(element, "numVehicles");
            NumActiveVehicles = GetStat(element, "numActiveVehicles");
            NumInactiveVehicles = GetStat(element, "numInactiveVehicles");
            NumRealVehicles = GetStat(element, "numRealVehicles");
            NumDummyVehicles = GetStat(element, "numDummyVehicles");
            NumSuperDummyVehicles = GetStat(element, "numSuperDummyVehicles");
            // A missing element affects only its own figure, but an exception from
            // PedAndVehicleStat stops the constructor partway, before the figures after it are
            // set.
            NumNetworkDummyVehicles = GetStat(element, "numNetworkDummyVehicles");
        }
        #endregion // Constructor(s)

        #region Private Methods
        private static PedAndVehicleStat GetStat(XElement element, String name)
        {
            // Only the first child with this name is read, and any later duplicates are ignored; a
            // null element throws here.
            XElement statElement = element.Element(name);
            return (statElement != null ? new PedAndVehicleStat(statElement) : null);
        }
        #endregion // Private Methods
    } // PedAndVehicleResult
} // LORVIVIO.Model.Statistics.Captures namespace
