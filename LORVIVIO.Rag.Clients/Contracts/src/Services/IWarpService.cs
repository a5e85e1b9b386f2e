using System;

namespace LORVIVIO.Rag.Contracts.Services
{
    /// <summary>
    /// Warps the players of the connected games to a location.
    /// </summary>
    public interface IWarpService
    {
        /// <summary>
        /// Warps all connected players to the specified location.
        /// </summary>
        void WarpToLocation(Single x, Single y);

        /// <summary>
        /// Warps all connected players to the specified location.
        /// </summary>
        void WarpToLocation(Single x, Single y, Single z);

        /// <summary>
        /// Warps all connected players to the specified location, sets the map view to the map
        /// position and sets the time of day.
        /// </summary>
        void WarpToLocation(Single x, Single y, Single z, Single mapX, Single mapY, Single mapZ, Int32 hour, Int32 minute);
    } // IWarpService

} // LORVIVIO.Rag.Contracts.Services namespace
