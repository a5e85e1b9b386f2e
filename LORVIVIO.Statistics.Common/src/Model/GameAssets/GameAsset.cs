using System;
using System.Runtime.Serialization;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// A game asset known by the name the game uses for it, and the hash of that name.
    /// </summary>
    [DataContract]
    [KnownType(typeof(FriendlyGameAsset))]
    public class GameAsset
    {
        #region Properties
        /// <summary>
        /// Name the game uses for the asset; setting it sets the hash of the name too.
        /// </summary>
        [DataMember]
        public String GameName
        {
            get { return m_gameName; }
            set
            {
                m_gameName = value;
                this.Hash = (value == null) ? 0 : StringHashUtil.atStringHash(value, 0);
            }
        }
        private String m_gameName;

        /// <summary>
        /// Hash of the game name, which identifies the asset on the server.
        /// </summary>
        [DataMember]
        public uint Hash { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public GameAsset()
        {
        }

        public GameAsset(String gameName)
        {
            this.GameName = gameName;
        }
        #endregion // Constructor(s)
    } // GameAsset
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace
