/*
 * Actor subtype for a gamer, adding platform and social club details.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Organisation
{
    [DataContract]
    public class Gamer : Actor
    {
        #region Properties
        [DataMember]
        public LORVIVIO.Platform.Platform Platform { get; set; }

        /// <summary>
        /// Nullable, so an unknown user id stays null.
        /// </summary>
        [DataMember]
        public Int64? SocialClubUserId { get; set; }

        /// <summary>
        /// Not nullable; holds DateTime.MinValue if never set.
        /// </summary>
        [DataMember]
        public DateTime SCUserLastVerified { get; set; }
        #endregion // Properties
    } // Gamer

} // LORVIVIO.Statistics.Common.Model.Organisation
