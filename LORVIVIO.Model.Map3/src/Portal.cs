using System;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Map3
{
    /// <summary>
    /// A portal of an interior, joining two of its rooms (either side may be null).
    /// </summary>
    public class Portal : AssetBase, IPortal
    {
        #region Properties
        /// <summary>
        /// The interior the portal belongs to.
        /// </summary>
        public IInteriorArchetype ParentArchetype { get; private set; }

        /// <summary>
        /// The room on the first side of the portal.
        /// </summary>
        public IRoom RoomA { get; private set; }

        /// <summary>
        /// The room on the second side of the portal.
        /// </summary>
        public IRoom RoomB { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public Portal(String name, IInteriorArchetype parent, IRoom roomA, IRoom roomB)
            : base(name)
        {
            this.ParentArchetype = parent;
            this.RoomA = roomA;
            this.RoomB = roomB;
        }
        #endregion // Constructor(s)
    } // Portal
} // LORVIVIO.Model.Map3 namespace
