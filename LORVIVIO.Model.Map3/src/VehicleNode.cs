using System;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// A node of a vehicle path, read from a scene's vehicle node object.
    /// </summary>
    public class VehicleNode
    {
        #region Properties
        public Guid Guid { get; set; }
        public Vector3f Position { get; set; }
        public String StreetName { get; set; }
        public int Density { get; set; }
        public int LanesIn { get; set; }
        public int LanesOut { get; set; }
        public VehicleNodeSpecialUse SpecialUse { get; set; }
        public bool IsDisabled { get; set; }
        #endregion // Properties
    } // VehicleNode

    /// <summary>
    /// A link between two vehicle path nodes: the guids the scene's link object names, and the
    /// nodes they resolve to.
    /// </summary>
    public class VehicleNodeLink
    {
        #region Properties
        public Guid Node1 { get; set; }
        public Guid Node2 { get; set; }
        public VehicleNode FirstNode { get; set; }
        public VehicleNode SecondNode { get; set; }
        public bool IsShortCut { get; set; }
        #endregion // Properties
    } // VehicleNodeLink
} // LORVIVIO.Model.Map3
