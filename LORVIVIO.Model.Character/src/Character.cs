/*
 * Defines the abstract character model, whose statistics arrive piece by piece from derived
 * loaders. Each stat property is set through SetPropertyValue and then flagged as loaded with
 * SetStatLodaded, so calling a setter is what marks that stat as present. Setting Shaders also
 * rebuilds the derived Textures list. Identity and ordering depend only on the name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Character
{
    /// <summary>
    /// A character (ped) model; its counts, shaders and platform sizes are loaded on request by
    /// the derived classes (export data or the statistics database).
    /// </summary>
    public abstract class Character : StreamableAssetContainerBase, ICharacter
    {
        #region Properties
        [Browsable(false)]
        public ICharacterCollection ParentCollection { get; protected set; }

        /// <summary>
        /// Category has no StreamableStat attribute, so it is never among the stats flagged as
        /// loaded.
        /// </summary>
        public CharacterCategory Category { get; protected set; }

        /// <summary>
        /// The attribute key and the stat flagged in the setter must name the same stat, here
        /// PolyCount, so the property and its loaded flag stay paired.
        /// </summary>
        [Description("Number of polygons this character consists of.")]
        [StreamableStat(StreamableCharacterStat.PolyCountString)]
        public int PolyCount
        {
            get { return m_polyCount; }
            protected set
            {
                // The value is stored before the stat is flagged, so anything that checks the flag
                // finds the value already in place.
                SetPropertyValue(ref m_polyCount, value, "PolyCount");
                SetStatLodaded(StreamableCharacterStat.PolyCount, true);
            }
        }
        private int m_polyCount;

        [Description("Number of collision polygons of this character's skeleton.")]
        [StreamableStat(StreamableCharacterStat.CollisionCountString)]
        public int CollisionCount
        {
            get { return m_collisionCount; }
            protected set
            {
                SetPropertyValue(ref m_collisionCount, value, "CollisionCount");
                SetStatLodaded(StreamableCharacterStat.CollisionCount, true);
            }
        }
        private int m_collisionCount;

        [Description("Number of bones this character's skeleton has.")]
        [StreamableStat(StreamableCharacterStat.BoneCountString)]
        public int BoneCount
        {
            get { return m_boneCount; }
            protected set
            {
                SetPropertyValue(ref m_boneCount, value, "BoneCount");
                SetStatLodaded(StreamableCharacterStat.BoneCount, true);
            }
        }
        private int m_boneCount;

        [Description("Number of cloth pieces this character has.")]
        [StreamableStat(StreamableCharacterStat.ClothCountString)]
        public int ClothCount
        {
            get { return m_clothCount; }
            protected set
            {
                SetPropertyValue(ref m_clothCount, value, "ClothCount");
                SetStatLodaded(StreamableCharacterStat.ClothCount, true);
            }
        }
        private int m_clothCount;

        [Description("Number of cloth polygons this character has.")]
        [StreamableStat(StreamableCharacterStat.ClothPolyCountString)]
        public int ClothPolyCount
        {
            get { return m_clothPolyCount; }
            protected set
            {
                SetPropertyValue(ref m_clothPolyCount, value, "ClothPolyCount");
                SetStatLodaded(StreamableCharacterStat.ClothPolyCount, true);
            }
        }
        private int m_clothPolyCount;

        /// <summary>
        /// The distinct textures of the shaders, ordered by name.
        /// </summary>
        [Browsable(false)]
        public ITexture[] Textures
        {
            get { return m_textures; }
            // Only the Shaders setter writes this, so Textures never gets a loaded flag of its
            // own.
            private set { SetPropertyValue(ref m_textures, value, "Textures"); }
        }
        /// <summary>
        /// Starts as an empty array rather than null, and the Shaders setter sets it back to empty
        /// when given null.
        /// </summary>
        private ITexture[] m_textures = new ITexture[0];

        [Browsable(false)]
        [StreamableStat(StreamableCharacterStat.ShadersString)]
        public IShader[] Shaders
        {
            get { return m_shaders; }
            protected set
            {
                SetPropertyValue(ref m_shaders, value, "Shaders");
                // Flattens every shader's textures, drops repeats using the textures' own
                // equality, and sorts by name. For example, shaders with textures {b, a} and {a}
                // give [a, b].
                this.Textures = (m_shaders == null ? new ITexture[0] :
                    (from shader in m_shaders from texture in shader.Textures select texture)
                        .Distinct().OrderBy(texture => texture.Name).ToArray());
                SetStatLodaded(StreamableCharacterStat.Shaders, true);
            }
        }
        /// <summary>
        /// Null until Shaders is first set, while Textures is already an empty array.
        /// </summary>
        private IShader[] m_shaders;

        [StreamableStat(StreamableCharacterStat.PlatformStatsString)]
        [Browsable(false)]
        public IDictionary<LORVIVIO.Platform.Platform, ICharacterPlatformStat> PlatformStats
        {
            get { return m_platformStats; }
            protected set
            {
                SetPropertyValue(ref m_platformStats, value, "PlatformStats");
                SetStatLodaded(StreamableCharacterStat.PlatformStats, true);
            }
        }
        /// <summary>
        /// Null until the PlatformStats setter runs.
        /// </summary>
        private IDictionary<LORVIVIO.Platform.Platform, ICharacterPlatformStat> m_platformStats;
        #endregion // Properties

        #region Constructor(s)
        protected Character(String name, CharacterCategory category, ICharacterCollection parentCollection)
            : base(name)
        {
            this.Category = category;
            this.ParentCollection = parentCollection;
        }
        #endregion // Constructor(s)

        #region IComparable<ICharacter> / IEquatable<ICharacter>
        public int CompareTo(ICharacter other)
        {
            // Any character sorts after null. Otherwise names are compared ordinally, so "Zed"
            // sorts before "abe" because upper-case letters have lower codes.
            if (other == null)
                return 1;
            return String.Compare(this.Name, other.Name, StringComparison.Ordinal);
        }

        public bool Equals(ICharacter other)
        {
            // Two characters with the same name are equal whatever their category or collection,
            // and null is never equal.
            return other != null && this.Name == other.Name;
        }
        #endregion // IComparable<ICharacter> / IEquatable<ICharacter>
    } // Character
} // LORVIVIO.Model.Character
