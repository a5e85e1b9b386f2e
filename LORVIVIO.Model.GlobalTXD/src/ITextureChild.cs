using System;

namespace LORVIVIO.Model.GlobalTXD
{
    /// <summary>
    /// A texture held in an ITextureContainer. Setting either instance count can recompute the
    /// matching percentage on the implementer.
    /// </summary>
    public interface ITextureChild
    {
        /// <summary>
        /// The parent collection that this child is contained within
        /// </summary>
        ITextureContainer Parent { get; }

        /// <summary>
        /// The root object of the global txd tree.
        /// </summary>
        GlobalRoot Root { get; }

        /// <summary>
        /// This textures stream name
        /// </summary>
        String StreamName { get; }

        /// <summary>
        /// Header data to check which textures have already been added to a global
        /// </summary>
        int InstanceCount { get; set; }

        /// <summary>
        /// Header data to check the number of times the texture would be used if its promoted to the above parent
        /// </summary>
        int InstanceCountIfPromoted { get; set; }
    }
} // LORVIVIO.GlobalTXD
