/*
 * Groups one gamer's play sessions into singleplayer and multiplayer lists for both XML and data
 * contract serialization. Both session kinds share an id and start and end times through an
 * abstract base. Multiplayer sessions add a session id, slot counts and a ranked flag.
 */
namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable]
    [DataContract]
    [XmlRoot("GamerSessions")]
    public class GamerSessionsDto : DtoBase
    {
        [DataMember]
        public Int64 GamerId { get; set; }

        [DataMember]
        [XmlArray("SingleplayerSessions"), XmlArrayItem("SingleplayerSession")]
        public List<SingleplayerSessionDto> SingleplayerSessions { get; set; }

        [DataMember]
        [XmlArray("MultiplayerSessions"), XmlArrayItem("MultiplayerSession")]
        public List<MultiplayerSessionDto> MultiplayerSessions { get; set; }


        /// <summary>
        /// XmlSerializer runs this constructor, so the lists start empty rather than null.
        /// DataContractSerializer does not call constructors, so its results may hold null lists.
        /// </summary>
        public GamerSessionsDto()
        {
            SingleplayerSessions = new List<SingleplayerSessionDto>();
            MultiplayerSessions = new List<MultiplayerSessionDto>();
        }
    }

    /// <summary>
    /// The KnownType entries let a member typed as GameSessionDto carry either concrete session
    /// kind under data contract serialization.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(SingleplayerSessionDto))]
    [KnownType(typeof(MultiplayerSessionDto))]
    public abstract class GameSessionDto : DtoBase
    {
        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }
    }

    [Serializable]
    [DataContract]
    [XmlRoot("SinglerplayerSession")]
    public class SingleplayerSessionDto : GameSessionDto
    {
    }

    [Serializable]
    [DataContract]
    [XmlRoot("MultiplayerSession")]
    public class MultiplayerSessionDto : GameSessionDto
    {
        [DataMember]
        public UInt64 SessionId { get; set; }

        /// <summary>
        /// The slot counts and ranked flag are nullable, so a session can leave them unset.
        /// </summary>
        [DataMember]
        public UInt16? PublicSlots { get; set; }

        [DataMember]
        public UInt16? PrivateSlots { get; set; }

        [DataMember]
        public Boolean? IsRanked { get; set; }
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Metadata namespace
