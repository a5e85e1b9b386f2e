/*
 * Reads and writes level-of-detail groups in the entity.type text format through AsciiTokenizer.
 * LodGroupComponents pairs a main and a damaged LodGroup built with the same nesting level. On
 * load, both are read in that order. On save, they are wrapped in a lodgroup or lodgroupcloth
 * block, and the damaged one is written only when it has entries. Each LodGroup parses optional
 * optimize and extraverts values, then four lod entries in high, medium, low, very low order, then
 * culling center, radius and box, and keeps one Lod per level in the Lods dictionary. Indentation
 * follows the nesting level: Level tabs for the block header, Level + 1 for mesh, Level + 2 for
 * entries and Level + 3 for model lines.
 */
namespace LORVIVIO.Rage.Entity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LORVIVIO.ManagedRage.File;
    using LORVIVIO.ManagedRage.Math;

    #region LodGroup

    /// <summary>
    /// Lod Components
    /// </summary>
    public class LodGroupComponents : EntityBase
    {
        /// <summary>
        /// Gets or sets the main lod group
        /// </summary>
        public LodGroup MainComponent { get; set; }
        
        /// <summary>
        /// Gets or sets the damaged lod group
        /// </summary>
        public LodGroup DamagedComponent { get; set; }
        
        /// <summary>
        /// Nesting level used as the tab count of the block header; both groups receive the same
        /// value so their own lines indent one or more tabs deeper.
        /// </summary>
        private int Level { get; set; }

        /// <summary>
        /// gets or sets the lod group type
        /// </summary>
        public LodGroupType LodGroupType { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the LodGroupComponents class
        /// </summary>
        /// <param name="level"></param>
        public LodGroupComponents(int level, LodGroupType lodGroupType)
        {
            // Both groups start with empty Lods dictionaries; LoadAscii must run before SaveAscii
            // can write their entries.
            MainComponent = new LodGroup(level, LodType.Main);
            DamagedComponent = new LodGroup(level, LodType.Damaged);
            Level = level;
            this.LodGroupType = lodGroupType;
        }

        /// <summary>
        /// IEntity Interface
        /// </summary>
        /// <param name="tokenizer"></param>
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            // Load our components
            MainComponent.LoadAscii(tokenizer);
            // The damaged group is always parsed right after the main one, so the input must hold
            // two group bodies in sequence.
            DamagedComponent.LoadAscii(tokenizer);

            return true;
        }

        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            // For Level 1 the header is one tab, the keyword and " {", e.g. a tab followed by
            // "lodgroup {".
            tokenizer.PutMultipleDelimeter("\t", Level);

            if (LodGroupType == LodGroupType.Cloth)
            {
                tokenizer.Put("lodgroupcloth");
            }
            else
            {
                tokenizer.Put("lodgroup");
            }

            tokenizer.PutDelimiter(" {\n");
            MainComponent.SaveAscii(tokenizer);
            
            // A damaged group with no dictionary entries, as after construction without loading,
            // is left out of the output entirely.
            if (DamagedComponent.Lods.Count() > 0)
            {
                DamagedComponent.SaveAscii(tokenizer);
            }

            tokenizer.PutDelimiter("}\n");

            return (true);
        }
    }

    /// <summary>
    /// Rage LodGroup class; for holding a lod group object
    /// </summary>
    public class LodGroup : ClothGroup 
    {
        /// <summary>
        /// Set from the optimize value, true when that integer is above zero; on save it is written
        /// back as optimize 1 only when true.
        /// </summary>
        public bool Optimise { get; private set; }
        
        /// <summary>
        /// Culling sphere center; stays at zero when no center value is read, but is always written
        /// on save.
        /// </summary>
        public Vector3 CullSphere { get; private set; }
        
        public float CullRadius { get; private set; }

        /// <summary>
        /// Bounding box corners; they stay zero when the box value is absent, yet SaveLodGroup
        /// always writes them.
        /// </summary>
        public Vector3 BoxMin { get; private set; }
        
        public Vector3 BoxMax { get; private set; }

        public int Index { get; set; }

        /// <summary>
        /// Drives every tab count this group writes and the depth handed to each Lod it creates.
        /// </summary>
        private int Level { get; set; }

        /// <summary>
        /// Selects the mesh or mesh|damaged header in SaveAscii.
        /// </summary>
        private LodType LodType { get; set; }

        /// <summary>
        /// Initializes a new instance of the LodGroup class
        /// </summary>
        public LodGroup(int level, LodType lodType)
        {
            // LoadLod adds with Dictionary.Add, so parsing a second body into the same instance
            // throws ArgumentException on the repeated level.
            Lods = new Dictionary<LodLevel, ILod>();
            CullSphere = new Vector3(0.0f, 0.0f, 0.0f);
            BoxMin = new Vector3(0.0f, 0.0f, 0.0f);
            BoxMax = new Vector3(0.0f, 0.0f, 0.0f);
            Level = level;
            LodType = lodType;
        }

        #region Lod Loading/Saving Helpers

        /// <summary>
        /// Parses one lod entry: the keyword in match, then either none or a model count followed
        /// by that many models, each with a name, a bone index and an optional hex mask, and
        /// finally the threshold. It does anything only when every bit of level is set in lodMask.
        /// The Lod is keyed by LodNameToLevel(match) rather than by level, and gets depth Level + 3
        /// for its model lines.
        /// </summary>
        private void LoadLod(ref AsciiTokenizer tokenizer, string match,
                LodLevel level, LodLevel lodMask, bool optimise, int extraVerts)
        {
            IDictionary<LodLevel, ILod> lodDictionary = new Dictionary<LodLevel, ILod>();
            lodDictionary = this.Lods;

            if ((lodMask & level) == level)
            {
                string token = String.Empty;

                // Check and see if we are processing the correct lod
                tokenizer.MatchToken(match);
                Lod lod = new Lod(level, match, Level + 3);
                lodDictionary.Add(LodNameToLevel(match), lod);

                // see if the lod is none
                if (!tokenizer.CheckToken("none", true))
                {
                    // Otherwise get the number of models in the lod
                    tokenizer.GetToken(ref token, TypeFileParser.MAX_NAMELEN);

                    int modelCount;
                    // A count of zero reads no models but still expects the threshold next; a
                    // non-numeric token throws FormatException.
                    modelCount = Convert.ToInt32(token);
                    for (int j = 0; j < modelCount; ++j)
                    {
                        // For each model get its name
                        tokenizer.GetToken(ref token, TypeFileParser.MAX_NAMELEN);

                        // Get the bone index for the model
                        int bondidx = tokenizer.GetInt(true);
                        // 255 is kept when no mask follows; a mask token such as 0F parses as
                        // hexadecimal to 15, and anything above FF throws OverflowException.
                        byte boneMask = 255;

                        if (tokenizer.CheckToken("mask", true))
                        {
                            string maskStr = string.Empty;
                            tokenizer.GetToken(ref maskStr, TypeFileParser.MAX_NAMELEN);
                            boneMask = byte.Parse(maskStr, System.Globalization.NumberStyles.HexNumber);
                        }

                        // token still holds the model name read before the bone index and mask.
                        Model submodel = new Model(token, bondidx, boneMask);
                        (lod.Models as List<IModel>).Add(submodel);
                    }
                }

                // The threshold follows the last model, or directly follows none when the lod is
                // empty.
                lod.Threshold = tokenizer.GetFloat(true);
            }
        }
        #endregion // Lod Loading/Saving Helpers

        #region Load/Save Functions
        /// <summary>
        /// Loads the lodgroup, in special circumstances we have to load it artificially
        /// </summary>
        /// <param name="cbData"></param>
        public void LoadLodGroup(ref TypeFileCbData cbData)
        {
            // Parses a group body from the tokenizer's current position in the callback data.
            AsciiTokenizer tokenizer = cbData.Tokenizer;
            LoadAscii(tokenizer);
        }

        /// <summary>
        /// From entity.type
        /// </summary>
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            // Optional keys must appear in the order checked here: optimize and extraverts before
            // the lods, and center and box after them; radius is required and read with
            // MatchFloat.
            tokenizer.MatchToken("{");
            if (tokenizer.CheckToken("optimize", true))
            {
                Optimise = (tokenizer.GetInt(true) > 0);
            }

            int extraverts = 0;

            if (tokenizer.CheckToken("extraverts", true))
            {
                extraverts = tokenizer.GetInt(true);
                // Clamped to 255, e.g. 300 becomes 255, before being handed to each LoadLod call.
                if (extraverts > 255)
                {
                    extraverts = 255;
                }
            }

            // All four levels are read in fixed order with the All mask, and LoadLod matches each
            // keyword, so every lod entry must be present even if it is none.
            this.LoadLod(ref tokenizer, HIGH_LOD, LodLevel.High, LodLevel.All, Optimise, extraverts);
            this.LoadLod(ref tokenizer, MED_LOD, LodLevel.Medium, LodLevel.All, Optimise, extraverts);
            this.LoadLod(ref tokenizer, LOW_LOD, LodLevel.Low, LodLevel.All, Optimise, extraverts);
            this.LoadLod(ref tokenizer, VLOW_LOD, LodLevel.VeryLow, LodLevel.All, Optimise, extraverts);

            if (tokenizer.CheckToken("center", true))
            {
                CullSphere = tokenizer.GetVector3(true);
            }

            CullRadius = tokenizer.MatchFloat("radius");

            if (tokenizer.CheckToken("box", true))
            {
                BoxMin = tokenizer.GetVector3(true);
                BoxMax = tokenizer.GetVector3(true);
            }

            tokenizer.MatchToken("}");

            return true;
        } // LoadAscii

        /// <summary>
        /// From entity.type
        /// </summary>
        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            // For Level 1 the mesh header gets two tabs, placing it one step inside the component
            // block.
            tokenizer.PutMultipleDelimeter("\t", Level + 1);

            if (LodType == LodType.Damaged)
            {
                tokenizer.Put("mesh|damaged");
            }
            else
            {
                tokenizer.Put("mesh");
            }

            tokenizer.PutDelimiter(" {\n");
            this.SaveLodGroup(tokenizer, this.Lods);
            tokenizer.PutDelimiter("}\n");
            // These trailing Level tabs indent whatever the caller writes next, e.g. the
            // component's closing brace when no damaged group follows.
            tokenizer.PutMultipleDelimeter("\t", Level);

            return (true);
        }
        #endregion // Load/Save Functions

        #region GTA5 Functions
        /// <summary>
        /// Flattens the models of every lod, in dictionary enumeration order, into a new list. The
        /// foreach casts each value to Lod, so any other ILod type stored there throws
        /// InvalidCastException.
        /// </summary>
        public IEnumerable<IModel> GetAllModels()
        {
            List<IModel> allModels = new List<IModel>();
            foreach (Lod lod in this.Lods.Values)
            {
                allModels.AddRange(lod.Models);
            }
            return (allModels);
        }
        #endregion // GTA5 Functions

        #region Private Functions
        /// <summary>
        /// Expects entries for all four levels, as LoadAscii creates them; a missing key makes the
        /// indexer throw KeyNotFoundException. Each entry goes on its own line at Level + 2 tabs,
        /// followed by the center, radius and box lines. The final Level + 1 tabs place the
        /// caller's closing brace under the mesh header.
        /// </summary>
        private bool SaveLodGroup(AsciiTokenizer tokenizer, IDictionary<LodLevel, ILod> lods)
        {
            if (Optimise == true)
            {
                tokenizer.PutMultipleDelimeter("\t", Level + 2);
                tokenizer.Put("optimize ");
                tokenizer.Put(1);
            }
            // The newline is written even without optimize, so the high lod always starts on a
            // fresh line.
            tokenizer.PutDelimiter("\n");
            tokenizer.PutMultipleDelimeter("\t", Level + 2);
            (lods[LodLevel.High] as IEntity).SaveAscii(tokenizer);
            tokenizer.PutDelimiter("\n");
            tokenizer.PutMultipleDelimeter("\t", Level + 2);
            (lods[LodLevel.Medium] as IEntity).SaveAscii(tokenizer);
            tokenizer.PutDelimiter("\n");
            tokenizer.PutMultipleDelimeter("\t", Level + 2);
            (lods[LodLevel.Low] as IEntity).SaveAscii(tokenizer);
            tokenizer.PutDelimiter("\n");
            tokenizer.PutMultipleDelimeter("\t", Level + 2);
            (lods[LodLevel.VeryLow] as IEntity).SaveAscii(tokenizer);
            tokenizer.PutDelimiter("\n");
            tokenizer.PutMultipleDelimeter("\t", Level + 2);
            tokenizer.Put("center");
            tokenizer.PutDelimiter(" ");
            tokenizer.Put(CullSphere);
            tokenizer.PutDelimiter("\n");
            tokenizer.PutMultipleDelimeter("\t", Level + 2);
            tokenizer.Put("radius");
            tokenizer.PutDelimiter(" ");
            tokenizer.Put(CullRadius);
            tokenizer.PutDelimiter("\n");
            tokenizer.PutMultipleDelimeter("\t", Level + 2);
            tokenizer.Put("box");
            tokenizer.PutDelimiter(" ");
            tokenizer.Put(BoxMin);
            tokenizer.PutDelimiter(" ");
            tokenizer.Put(BoxMax);
            tokenizer.PutDelimiter("\n");
            tokenizer.PutMultipleDelimeter("\t", Level + 1);

            return (true);
        }
        #endregion // Private Functions

        #region Public Static Functions
        /// <summary>
        /// Returns a lodlevel given a string; helper for readers
        /// </summary>
        /// <param name="lodlevel"></param>
        /// <returns></returns>
        public static LodLevel LodNameToLevel(string lodlevel)
        {
            // Any name other than the four constants returns default(LodLevel).
            LodLevel level = default(LodLevel);
            switch (lodlevel)
            {
                case HIGH_LOD:
                    level = LodLevel.High;
                    break;
                case MED_LOD:
                    level = LodLevel.Medium;
                    break;
                case LOW_LOD:
                    level = LodLevel.Low;
                    break;
                case VLOW_LOD:
                    level = LodLevel.VeryLow;
                    break;

                default:
                    break;
            }
            return (level);
        }

        /// <summary>
        /// Returns a string lodlevel given a level
        /// </summary>
        /// <param name="lodlevel"></param>
        /// <returns></returns>
        public static string LodLevelToName(LodLevel lodlevel)
        {
            // Levels other than the four named ones produce an empty string.
            string levelName = String.Empty;
            switch (lodlevel)
            {
                case LodLevel.High:
                    levelName = LodGroup.HIGH_LOD;
                    break;
                case LodLevel.Medium:
                    levelName = LodGroup.MED_LOD;
                    break;
                case LodLevel.Low:
                    levelName = LodGroup.LOW_LOD;
                    break;
                case LodLevel.VeryLow:
                    levelName = LodGroup.VLOW_LOD;
                    break;

                default:
                    break;
            }
            return (levelName);
        }
        #endregion // Public Static Functions
    } // LodGroup
    #endregion // LodGroup
} // LORVIVIO.Rage.Entity
