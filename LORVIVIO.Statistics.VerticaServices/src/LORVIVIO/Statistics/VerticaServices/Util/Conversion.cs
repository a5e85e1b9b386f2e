using System;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.VerticaServices.Util
{
    /// <summary>
    /// Conversions between the service's values and the names the Vertica database uses.
    /// </summary>
    internal static class Conversion
    {
        #region Properties
        /// <summary>
        /// Configuration of the Vertica server the services run against.
        /// </summary>
        internal static IVerticaServer ServerConfig { get; set; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Schema that holds the telemetry tables of a platform.
        /// </summary>
        internal static String PlatformToSchema(this TELLAVOPlatform platform)
        {
            switch (platform)
            {
                case TELLAVOPlatform.PS3:
                    return "gta5_ps3";
                case TELLAVOPlatform.Xbox360:
                    return "gta5_xbox360";
                case TELLAVOPlatform.SocialClub:
                    return "gta5_sc";
                case TELLAVOPlatform.Win:
                    return "gta5_win";
                default:
                    throw new ArgumentException(String.Format("Platform '{0}' has no telemetry schema.", platform));
            }
        }

        /// <summary>
        /// Schema that holds the social club account tables.
        /// </summary>
        internal static String SocialClubSchema()
        {
            return "socialclub";
        }

        /// <summary>
        /// Schema that holds the user-generated content tables.
        /// </summary>
        internal static String UGCSchema()
        {
            return "ugc";
        }

        /// <summary>
        /// Date part that TIMESTAMPADD and DATEDIFF use for a group mode.
        /// </summary>
        internal static String GetGroupModeFunction(DateTimeGroupMode groupMode)
        {
            switch (groupMode)
            {
                case DateTimeGroupMode.Minutes5:
                case DateTimeGroupMode.Minutes15:
                case DateTimeGroupMode.Minutes30:
                    return "minute";
                case DateTimeGroupMode.Hour:
                    return "hour";
                case DateTimeGroupMode.Day:
                    return "day";
                case DateTimeGroupMode.Week:
                    return "week";
                case DateTimeGroupMode.Month:
                    return "month";
                default:
                    return "year";
            }
        }
        #endregion // Methods
    } // Conversion
} // LORVIVIO.Statistics.VerticaServices.Util
