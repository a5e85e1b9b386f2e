/*
 * Holds one social club user as a plain data contract whose three serialized properties carry no
 * logic of their own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.SocialClub
{
    /// <summary>
    /// A social club user.
    /// </summary>
    [Serializable]
    [DataContract]
    public class User
    {
        #region Properties
        /// <summary>
        /// Signed 64-bit numeric id, separate from the string SolvitraId below.
        /// </summary>
        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String SolvitraId { get; set; }
        #endregion // Properties
    } // User
} // LORVIVIO.Statistics.Common.Model.SocialClub namespace
