using System;
using System.Collections.Generic;
using LORVIVIO.Base.Math;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// MLO room of an interior: the room object, the objects in it and its portals.
    /// </summary>
    public class MiloRoom
    {
        #region Properties
        /// <summary>Room scene object.</summary>
        public TargetObjectDef Room { get; private set; }

        /// <summary>Objects placed in the room.</summary>
        public List<TargetObjectDef> Children { get; private set; }

        /// <summary>Portals leading into or out of the room.</summary>
        public List<TargetObjectDef> Portals { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public MiloRoom(TargetObjectDef room)
        {
            this.Room = room;
            this.Children = new List<TargetObjectDef>();
            this.Portals = new List<TargetObjectDef>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// World bounds of the objects in the room (an empty box for an empty room).
        /// </summary>
        public BoundingBox3f CalcRoomBounds()
        {
            BoundingBox3f bounds = new BoundingBox3f();
            foreach (TargetObjectDef child in this.Children)
                bounds.Expand(child.WorldBoundingBox);
            return (bounds);
        }
        #endregion // Controller Methods
    }

    /// <summary>
    /// MLO portal of an interior: the portal object, the rooms on either side (null for the
    /// outside) and the objects attached to it.
    /// </summary>
    public class MiloPortal
    {
        #region Properties
        /// <summary>Portal scene object.</summary>
        public TargetObjectDef Portal { get; private set; }

        /// <summary>Room on the first side.</summary>
        public TargetObjectDef RoomA { get; set; }

        /// <summary>Room on the second side.</summary>
        public TargetObjectDef RoomB { get; set; }

        /// <summary>Objects attached to the portal.</summary>
        public List<TargetObjectDef> Children { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public MiloPortal(TargetObjectDef portal)
        {
            this.Portal = portal;
            this.Children = new List<TargetObjectDef>();
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.SceneXml.MapExport namespace
