using System;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Rag.Contracts.Data;
using LORVIVIO.Rag.Contracts.Services;

namespace LORVIVIO.Rag.Clients
{
    /// <summary>
    /// Provides methods for interfacing with the warping subsystem on any connected instance of the game via an established proxy.
    /// </summary>
    public class WarpService : IWarpService
    {
        #region IWarpService Interface Methods
        /// <summary>
        /// Warps all connected players to the specified location.
        /// </summary>
        /// <param name="x">The X-coordinate to which the players will be warped.</param>
        /// <param name="y">The Y-coordinate to which the players will be warped.</param>
        public void WarpToLocation(Single x, Single y)
        {
            // Two coordinates are joined by a single space. For example, 10 and -3 become "10 -3".
            this.WarpToLocation(() => String.Format(CultureInfo.InvariantCulture, "{0} {1}", x, y));
        }

        /// <summary>
        /// Warps all connected players to the specified location.
        /// </summary>
        /// <param name="x">The X-coordinate to which the players will be warped.</param>
        /// <param name="y">The Y-coordinate to which the players will be warped.</param>
        /// <param name="z">The Z-coordinate to which the players will be warped.</param>
        public void WarpToLocation(Single x, Single y, Single z)
        {
            // Three coordinates use the same layout. For example, 10, -3 and 5 become "10 -3 5".
            this.WarpToLocation(() => String.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", x, y, z));
        }

        /// <summary>
        /// Warps all connected players to the specified location and sets the map view to the target position.
        /// </summary>
        /// <param name="x">The X-coordinate to which the players will be warped.</param>
        /// <param name="y">The Y-coordinate to which the players will be warped.</param>
        /// <param name="z">The Z-coordinate to which the players will be warped.</param>
        /// <param name="mapX">The X-coordinate for the map view.</param>
        /// <param name="mapY">The Y-coordinate for the map view.</param>
        /// <param name="mapZ">The Z-coordinate for the map view.</param>
        /// <param name="hour">The hour of the day to set the time of day to in-game.</param>
        /// <param name="minute">The minute of the day to set the time of day to in-game.</param>
        public void WarpToLocation(Single x, Single y, Single z, Single mapX, Single mapY, Single mapZ, Int32 hour, Int32 minute)
        {
            // The position appears twice in this string, with four literal zeros between the two
            // copies, and is followed by the map coordinates, hour and minute. The order of the
            // fields has to stay exactly as written.
            this.WarpToLocation(() => String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} 0 0 0 0 {0} {1} {2} {3} {4} {5} {6} {7}", x, y, z, mapX, mapY, mapZ, hour, minute));
        }
        #endregion // IWarpService Interface Methods

        #region Private Methods
        /// <summary>
        /// Warps all connected players to the specified location that is generated with the warping string generator.
        /// </summary>
        /// <param name="warpStringGenerator">Function to generate a warping string that describes the location to warp to and other relevant information.</param>
        private void WarpToLocation(Func<String> warpStringGenerator)
        {
            // The connection list comes from the local proxy, and only the first connection
            // flagged DefaultConnection is used. Other listed connections are never touched.
            GameConnection connection = RagClientFactory.GetGameConnections().FirstOrDefault(item => item.DefaultConnection);

            if(connection != null)
            {
                WidgetClient widgetClient = RagClientFactory.CreateWidgetClient(connection);
                try
                {
                    // The string widget is written before the button is pressed, so the press acts on
                    // this value rather than on whatever the widget held before.
                    widgetClient.WriteStringWidget("_LiveEdit_/Bugstar/Warp Player x y z h vx vy vz", warpStringGenerator());
                    widgetClient.PressButton("_LiveEdit_/Bugstar/Warp now");
                }
                finally
                {
                    // Close throws on a faulted channel, so a faulted client is aborted instead.
                    if (widgetClient.State == CommunicationState.Faulted)
                    {
                        widgetClient.Abort();
                    }
                    else
                    {
                        widgetClient.Close();
                    }
                }
            }
            else
            {
                // Raised when no connection carries the DefaultConnection flag, including when the
                // proxy lists none at all.
                throw new Exception("No active game connections found.");
            }
        }
        #endregion // Private Methods
    } // WarpService
} // LORVIVIO.Rag.Clients
