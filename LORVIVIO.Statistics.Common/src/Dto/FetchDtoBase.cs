namespace LORVIVIO.Statistics.Common.Dto
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using LORVIVIO.Platform;

    /// <summary>
    /// Provides the base details used when fetching data from the statistics system.
    /// </summary>
    [DataContract]
    public class FetchDtoBase
    {
        #region Properties

        /// <summary>
        /// Comma separated gamer ids, for example "12,34". Empty entries are dropped, so "12,,34"
        /// also gives two ids.
        /// </summary>
        [DataMember]
        public String GamerId { get; set; }
        
        /// <summary>
        /// Gets the list of long versions of the gamer id's string.
        /// </summary>
        [XmlIgnore]
        [Obsolete("Don't use this anymore, use GamerList instead.")]
        public IList<long> GamerIdList
        {
            // Returns null when GamerId is null. long.Parse throws a FormatException on any entry
            // that is not a number.
            get
            {
                IList<long> gamerIdList = null;
                if (GamerId != null)
                {
                    String[] ids = GamerId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    gamerIdList = ids.Select(item => long.Parse(item)).ToList();
                }
                return gamerIdList;
            }
        }

        /// <summary>
        /// Gets the list of long versions of the gamer id's string.
        /// </summary>
        [XmlIgnore]
        public IList<long> GamerList
        {
            // Parses the same way as GamerIdList, but a null GamerId gives an empty list rather
            // than null, so callers can enumerate without checking. A non-numeric entry still
            // throws.
            get
            {
                IList<long> gamerIdList = null;
                if (GamerId != null)
                {
                    String[] ids = GamerId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    gamerIdList = ids.Select(item => long.Parse(item)).ToList();
                }
                else
                {
                    gamerIdList = new List<long>();
                }

                return gamerIdList;
            }
        }

        /// <summary>
        /// Gets or sets the string representing the platforms that should be returned. This
        /// is expected to be in a comma delimited format.
        /// </summary>
        [DataMember]
        public String PlatformId { get; set; }

        /// <summary>
        /// Gets the list of platform id's from the PlatformId string in the format of a enumerable list.
        /// </summary>
        [XmlIgnore]
        [Obsolete("Don't use this anymore, use PlatformList instead.")]
        public IList<String> PlatformNameList
        {
            // Null when PlatformId is null. Entries are returned as raw text, without trimming or
            // validation.
            get
            {
                IList<String> platformIds = null;
                if (PlatformId != null)
                {
                    platformIds = PlatformId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                return platformIds;
            }
        }

        /// <summary>
        /// Gets the list of platform id's from the PlatformId string in the format of a enumerable list.
        /// </summary>
        [XmlIgnore]
        public IList<Platform> PlatformList
        {
            // Entries that Enum.TryParse rejects are skipped silently, so one bad name among two
            // valid ones yields two platforms. Numeric text parses even when no member has that
            // value. The result is never null.
            get
            {
                IList<Platform> platformList = new List<Platform>();
                if (PlatformId != null)
                {
                    String[] items = PlatformId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (String item in items)
                    {
                        Platform platformType;
                        if (Enum.TryParse<Platform>(item, out platformType))
                        {
                            platformList.Add(platformType);
                        }
                    }
                }
                return platformList;
            }
        }

        /// <summary>
        /// Gets or sets the string representing the game types that should be excluded from
        /// the query results as a comma delimited string.
        /// </summary>
        [DataMember]
        public String GameTypes { get; set; }

        /// <summary>
        /// Gets a list of game types by using splitting the gametype string into a list.
        /// </summary>
        [XmlIgnore]
        public IList<GameType> GameTypeList
        {
            // Never null. Names that fail to parse are dropped without error, so an all-invalid
            // string gives an empty list.
            get
            {
                IList<GameType> types = new List<GameType>();
                if (GameTypes != null)
                {
                    String[] items = GameTypes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (String item in items)
                    {
                        GameType type;
                        if (Enum.TryParse<GameType>(item, out type))
                        {
                            types.Add(type);
                        }
                    }
                }

                return types;
            }
        }

        /// <summary>
        /// Gets or sets the date value that is used as the cutoff for data that should be returned
        /// by this query.
        /// </summary>
        [DataMember]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Gets or sets the date value that is used as the cutoff for data that should be returned
        /// by this query.
        /// </summary>
        [DataMember]
        public DateTime? EndDate { get; set; }
        
        #endregion // Properties
    } // FetchDtoBase
} // LORVIVIO.Statistics.Common.Dto namespace
