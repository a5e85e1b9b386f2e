using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Asset;
using LORVIVIO.Model.Common;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Common.Weapon;

namespace LORVIVIO.Model.Weapon
{
    /// <summary>
    /// Base class for an asset that stores information about an in-game weapon.
    /// </summary>
    public abstract class Weapon : StreamableAssetContainerBase, LORVIVIO.Model.Common.IWeapon
    {
        #region Properties
        /// <summary>
        /// Friendly name for this weapon object.
        /// </summary>
        public String FriendlyName
        {
            get;
            protected set;
        }

        /// <summary>
        /// Name of the model.
        /// </summary>
        public String ModelName
        {
            get;
            protected set;
        }

        /// <summary>
        /// Unique name used for stat gathering.
        /// </summary>
        public String StatName
        {
            get;
            protected set;
        }

        /// <summary>
        /// Represents weapon's category. Pistol, Sniper, etc.
        /// </summary>
        [StreamableStat("61FAC77D-6477-4FB4-9D69-D6F86D521376")]
        public WeaponCategory Category
        {
            get 
            { 
                return m_category; 
            }
            protected set
            {
                SetPropertyValue(ref m_category, value, "Category");
                // Recording the stat as loaded in the setter means the value assigned by the
                // constructor counts as loaded, so a later load request for Category never goes to
                // the service.
                SetStatLodaded(StreamableWeaponStat.Category, true);
            }
        }
        private WeaponCategory m_category;

        /// <summary>
        /// Parent collection that this weapon is contained within.
        /// </summary>
        [Browsable(false)]
        public IWeaponCollection ParentCollection
        {
            get;
            protected set;
        }

        /// <summary>
        /// final set of textures used by this weapon
        /// </summary>
        [Browsable(false)]
        public ITexture[] Textures
        {
            get 
            { 
                return m_textures; 
            }
            private set
            {
                // Raises change notifications for TextureCount as well, because that count is
                // derived from this array and has no setter of its own.
                this.SetPropertyValue(ref m_textures, value, "Textures", "TextureCount");
            }
        }
        private ITexture[] m_textures;

        /// <summary>
        /// Returns the number of unique textures used by this weapon.
        /// </summary>
        [Description("Number of unique textures this weapon uses.")]
        public int TextureCount
        {
            get
            {
                if (this.Textures == null)
                {
                    return 0;
                }

                // The array is already distinct, so this is the number of unique textures across
                // all shaders.
                return this.Textures.Count();
            }
        }

        /// <summary>
        /// shaders used by this weapon
        /// </summary>
        [Browsable(false)]
        [StreamableStat("435231EB-D63E-4717-8970-9E29EC011756")]
        public IShader[] Shaders
        {
            get
            {
                return this.m_shaders;
            }
            protected set
            {
                // Textures are rebuilt only when the shader array actually changes; assigning the
                // same array again leaves the texture list untouched.
                if (this.SetPropertyValue(ref this.m_shaders, value, "Shaders", "ShaderCount"))
                {
                    if (this.m_shaders != null)
                    {
                        // A texture shared by several shaders appears once, and the result is
                        // ordered by name. For example, shaders using {B, A} and {A, C} give [A,
                        // B, C]. A shader whose Textures is null would throw here.
                        this.Textures =
                            (from shader in this.m_shaders
                             from texture in shader.Textures
                             select texture).Distinct().OrderBy(texture => texture.Name).ToArray();
                    }
                    else
                    {
                        // Clearing the shaders also clears the derived textures, so TextureCount
                        // falls back to 0.
                        this.Textures = null;
                    }
                }

                // This is set outside the change check so that a load which returns the same
                // shaders still marks the stat as loaded.
                SetStatLodaded(StreamableWeaponStat.Shaders, true);
            }
        }
        private IShader[] m_shaders;

        /// <summary>
        /// Returns the number of unique shaders used by this weapon.
        /// </summary>
        [Description("Number of shaders this weapon uses.")]
        public int ShaderCount
        {
            get
            {
                if (this.Shaders == null)
                {
                    return 0;
                }

                // This counts array entries and does not remove duplicates, so the same shader
                // listed twice is counted twice.
                return this.Shaders.Count();
            }
        }

        /// <summary>
        /// Number of polygons this weapon consists of.
        /// </summary>
        [Description("Number of polygons this weapon consists of.")]
        [StreamableStat("8E23BC14-583C-4FCA-B16B-311DC2C722C5")]
        public int PolyCount
        {
            get 
            { 
                return m_polyCount; 
            }
            protected set
            {
                SetPropertyValue(ref m_polyCount, value, "PolyCount");
                SetStatLodaded(StreamableWeaponStat.PolyCount, true);
            }
        }

        private int m_polyCount;

        /// <summary>
        /// number of collision
        /// </summary>
        [StreamableStat("2196F52F-6CB1-4057-9C33-7C872821CE50")]
        public int CollisionCount
        {
            get 
            { 
                return m_collisionCount; 
            }
            protected set
            {
                SetPropertyValue(ref m_collisionCount, value, "CollisionCount");
                SetStatLodaded(StreamableWeaponStat.CollisionCount, true);
            }
        }

        private int m_collisionCount;

        /// <summary>
        /// number of bones used
        /// </summary>
        [StreamableStat("AB8687E9-F910-459B-967A-D5DDD8C0EF8F")]
        public int BoneCount
        {
            get 
            { 
                return m_boneCount; 
            }
            protected set
            {
                SetPropertyValue(ref m_boneCount, value, "BoneCount");
                SetStatLodaded(StreamableWeaponStat.BoneCount, true);
            }
        }
        private int m_boneCount;

        /// <summary>
        /// does lod exist?
        /// </summary>
        [StreamableStat("5D5F8DA3-23F5-41F7-AA01-65E12789EC4D")]
        public bool HasLod
        {
            get 
            { 
                return m_hasLod; 
            }
            protected set
            {
                SetPropertyValue(ref m_hasLod, value, "HasLod");
                SetStatLodaded(StreamableWeaponStat.HasLod, true);
            }
        }

        private bool m_hasLod;

        /// <summary>
        /// number of polygons in the lod
        /// </summary>
        [StreamableStat("7B09768F-39D1-4525-BE99-0CB2E2928E8E")]
        public int LodPolyCount
        {
            get 
            { 
                return m_LodPolyCount; 
            }
            protected set
            {
                SetPropertyValue(ref m_LodPolyCount, value, "LodPolyCount");
                SetStatLodaded(StreamableWeaponStat.LodPolyCount, true);
            }
        }

        private int m_LodPolyCount;

        /// <summary>
        /// Number of grips that have been defined for use on this weapon..
        /// </summary>
        [StreamableStat("4664FFE3-D0BE-4BF2-92CE-6614260773A8")]
        public int GripCount
        {
            get 
            { 
                return m_gripCount; 
            }
            protected set
            {
                SetPropertyValue(ref m_gripCount, value, "GripCount");
                SetStatLodaded(StreamableWeaponStat.GripCount, true);
            }
        }
        private int m_gripCount;

        /// <summary>
        /// Number of magazines that have been defined for this weapon.
        /// </summary>
        [StreamableStat("9644F4D1-F229-4BB8-BE33-8F1D81BBCED4")]
        public int MagazineCount
        {
            get 
            { 
                return m_magazineCount; 
            }
            protected set
            {
                SetPropertyValue(ref m_magazineCount, value, "MagazineCount");
                SetStatLodaded(StreamableWeaponStat.MagazineCount, true);
            }
        }

        private int m_magazineCount;

        /// <summary>
        /// Number of attachment bones that have been defined for this weapon.
        /// </summary>
        [StreamableStat("D4B5280D-9926-4DBF-A013-6752E4311214")]
        public int AttachmentCount
        {
            get 
            { 
                return m_attachmentCount;
            }
            protected set
            {
                SetPropertyValue(ref m_attachmentCount, value, "AttachmentCount");
                SetStatLodaded(StreamableWeaponStat.AttachmentCount, true);
            }
        }

        private int m_attachmentCount;
        
        /// <summary>
        /// Weapon platform statistics.
        /// </summary>
        [Browsable(false)]
        [StreamableStat("8F668255-844A-4FD6-8526-50A13289DC53")]
        public IDictionary<LORVIVIO.Platform.Platform, IWeaponPlatformStat> PlatformStats
        {
            get 
            { 
                return m_platformStats; 
            }
            protected set
            {
                SetPropertyValue(ref m_platformStats, value, "PlatformStats");
                SetStatLodaded(StreamableWeaponStat.PlatformStats, true);
            }
        }

        /// <summary>
        /// This stays null until stats are loaded; GetPlatformStat throws if it is called before
        /// then.
        /// </summary>
        private IDictionary<LORVIVIO.Platform.Platform, IWeaponPlatformStat> m_platformStats = null;
        #endregion

        #region Constructor(s)
        public Weapon(string name, string friendlyName,
            string modelName, string statName, WeaponCategory category, 
            IWeaponCollection parentCollection)
            : base(name)
        {
            this.FriendlyName = friendlyName;
            this.ModelName = modelName;
            this.StatName = statName;
            // Assigning through the property setter marks Category as loaded from construction
            // onward.
            this.Category = category;
            this.ParentCollection = parentCollection;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the statistics for this weapon using the given platform.
        /// </summary>
        /// <param name="platform"></param>
        /// <returns></returns>
        public IWeaponPlatformStat GetPlatformStat(Platform.Platform platform)
        {
            IWeaponPlatformStat stats = null;

            // An unknown platform gives null rather than an exception, so callers must check for
            // null.
            if (this.PlatformStats.ContainsKey(platform))
            {
                stats = this.PlatformStats[platform];
            }

            return stats;
        }
        #endregion

        #region IWeapon Methods
        /// <summary>
        /// Compares this asset against a different asset.
        /// </summary>
        /// <param name="other">The asset this asset is compared to</param>
        /// <returns>A 32-bit signed integer that indicates the relative order of the objects being compared. 
        ///  The return value has these meanings: 
        ///      Less than zero - object is less than other parameter.
        ///      Zero - object is equal to other.
        ///      Greater than zero - object is greater than other.
        ///  </returns>
        public int CompareTo(IWeapon other)
        {
            if (other == null)
            {
                return 1;
            }

            // Ordering is an ordinal-culture string comparison of Name only and matches Equals and
            // GetHashCode; a null Name here throws.
            return this.Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Compares this weapon against another instance.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(IWeapon other)
        {
            if (other == null)
            {
                return false;
            }

            // Identity is by name only, so two weapons of different concrete types with the same
            // name count as equal.
            return (this.Name == other.Name);
        }
        #endregion

        #region Object Overrides
        /// <summary>
        /// Equality operator; overridden to do value based comparison.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                // For a null argument this falls back to the base comparison, which returns false
                // for a null argument.
                return base.Equals(obj);
            }

            return ((obj is LORVIVIO.Model.Common.IWeapon) && Equals(obj as LORVIVIO.Model.Common.IWeapon));
        }

        /// <summary>
        /// Overridden to only return the name (as supposed to the full type name).
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Hash code override method
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Must stay consistent with Equals: both use Name alone, so weapons keyed in hash sets
            // collide by name.
            return this.Name.GetHashCode();
        }

        #endregion
    } // Weapon

} // LORVIVIO.Model.Weapon
