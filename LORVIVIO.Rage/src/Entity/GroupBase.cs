/*
 * Base for entities that hold one entry per LOD level, keyed by level in Lods. Derived groups fill
 * the dictionary and override the ASCII methods; here those methods consume and write nothing and
 * return true.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class GroupBase : EntityBase
    {
        #region Constants
        /// <summary>
        /// These strings are the tokens a derived group matches before each LOD's data; ClothGroup
        /// reads them in high, medium, low, very low order.
        /// </summary>
        public const String HIGH_LOD = "high";
        public const String MED_LOD = "med";
        public const String LOW_LOD = "low";
        public const String VLOW_LOD = "vlow";
        #endregion

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public IDictionary<LodLevel, ILod> Lods { get; protected set; }
        #endregion Properties

        #region Controller Method(s)
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            return (true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            return (true);
        }
        #endregion Controller Method(s)
    } // End Class -- GroupBase
} // End Namespace -- LORVIVIO.Rage.Entity
