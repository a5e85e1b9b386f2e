using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.File;
using LORVIVIO.ManagedRage.Math;

namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// 
    /// </summary>
    public class ClothGroup : GroupBase
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public Vector3 CullSphere { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public float CullRadius { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public Vector3 BoxMin { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public Vector3 BoxMax { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public int BoneCount { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public Vector3 ClothOffset { get; set; }
        #endregion Properties

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public ClothGroup()
        {
            // Lods starts with an empty entry for each of the four levels that SaveAscii indexes.
            this.Lods = new Dictionary<LodLevel, ILod>();
            foreach (LodLevel level in new LodLevel[] { LodLevel.High, LodLevel.Medium, LodLevel.Low, LodLevel.VeryLow })
                this.Lods[level] = new ClothLod(level, LodGroup.LodLevelToName(level), 0);
            this.CullSphere = new Vector3(0.0f, 0.0f, 0.0f);
            this.ClothOffset = new Vector3(0.0f, 0.0f, 0.0f);
            this.CullRadius = 0.0f;
            this.BoxMin = new Vector3(0.0f, 0.0f, 0.0f);
            this.BoxMax = new Vector3(0.0f, 0.0f, 0.0f);
        }
        #endregion Constructor(s)

        #region Private Controller Method(s)
        /// <summary>
        /// 
        /// </summary>
        private void LoadLod(ref AsciiTokenizer tokenizer, String match, LodLevel level, LodLevel lodMask, int extraverts)
        {
            // The level loads only when its bit is in the mask; with LodLevel.All every level is
            // read.
            if ((lodMask & level) == level)
            {
                String token = String.Empty;
                // The level token is required, so the four levels have to appear in high, med,
                // low, vlow order.
                tokenizer.MatchToken(match);
                // The entry is created before the count is parsed, so a "none" level still exists
                // with no models.
                this.Lods[level] = new ClothLod(level, LodGroup.LodLevelToName(level), 0);
                // This token is either "none" or the mesh count for the level.
                tokenizer.GetToken(ref token, TypeFileParser.MAX_NAMELEN);

                // The keyword "none" skips the model name and shader count but still reads both
                // switch distances.
                if (token != "none")
                {
                    // Any count other than 1 is rejected, and a token that is not a number makes
                    // Int32.Parse throw FormatException.
                    if (1 != System.Int32.Parse(token))
                        throw new System.IO.FileLoadException("Only one cloth mesh allowed per LOD level.", tokenizer.Filename());

                    // Skip to the model name.
                    tokenizer.GetToken(ref token, TypeFileParser.MAX_NAMELEN);

                    // Create a new model.
                    ((List<IModel>)this.Lods[level].Models).Add(new Model(token, 0, 0));

                    // Also add the LOD shader usage count (0 or 1).
                    tokenizer.GetInt(true);
                }

                (this.Lods[level] as ClothLod).SwitchDistanceDown = tokenizer.GetFloat(true);
                (this.Lods[level] as ClothLod).SwitchDistanceUp = tokenizer.GetFloat(true);
            }
        }
        #endregion Private Controller Method(s)

        #region Controller Method(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="tokenizer"></param>
        /// <returns></returns>
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            // The opening brace is optional here; CheckToken only consumes the token if it
            // matches.
            tokenizer.CheckToken("{", true);

            // Early code included only one cloth mesh per file.  Now we have multiple ones like a drawable, with a closing
            // brace.
            tokenizer.CheckToken("mesh", true);

            // Without a mesh block, offset, levels and bounds keep the constructor's zero
            // defaults.
            if (tokenizer.CheckToken("{", true))     // mesh values are optional
            {
                if (tokenizer.CheckToken("offset", true))
                    this.ClothOffset = tokenizer.GetVector3(true);
                // extraverts is passed to LoadLod but not used there.
                int extraverts = 0;

                // Levels are read in a fixed order, and each call consumes tokens that the next
                // one relies on.
                LoadLod(ref tokenizer, HIGH_LOD, LodLevel.High, LodLevel.All, extraverts);
                LoadLod(ref tokenizer, MED_LOD, LodLevel.Medium, LodLevel.All, extraverts);
                LoadLod(ref tokenizer, LOW_LOD, LodLevel.Low, LodLevel.All, extraverts);
                LoadLod(ref tokenizer, VLOW_LOD, LodLevel.VeryLow, LodLevel.All, extraverts);

                // Center, radius and box are each optional but must appear in this order if
                // present.
                if (tokenizer.CheckToken("center", true))
                    this.CullSphere = tokenizer.GetVector3(true);

                if (tokenizer.CheckToken("radius", true))
                    this.CullRadius = tokenizer.GetFloat(true);

                if (tokenizer.CheckToken("box", true))
                {
                    // The box is read as min then max, with no check that min is below max.
                    this.BoxMin = tokenizer.GetVector3(true);
                    this.BoxMax = tokenizer.GetVector3(true);
                }
            }

            // Not in PC level info format as of 12/20, but format years old.
            tokenizer.CheckToken("}", true);

            // boneCount is read after the mesh block closes and before the outer brace.
            if (tokenizer.CheckToken("boneCount", true))
                this.BoneCount = tokenizer.GetInt(true);

            // The loader returns true whether or not the closing brace was present.
            tokenizer.CheckToken("}", true);
            return (true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tokenizer"></param>
        /// <returns></returns>
        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            // Output order matches what LoadAscii reads: offset, four levels, then center, radius
            // and box.
            tokenizer.StartLine();
            // The name is written with PutDelimiter rather than PutIndented, so it follows
            // whatever StartLine wrote.
            tokenizer.PutDelimiter("ClothPiece\n");
            tokenizer.StartBlock();
            
            // cloth "mesh"
            tokenizer.PutIndented("mesh\n");
            // The mesh block is always written with every field, even when the values are zero.
            tokenizer.StartBlock();

            // Cloth Vertices Local Offset Position.
            tokenizer.PutIndented("offset");
            // Offset is written without the optional-brace handling the loader has, so the format
            // is always the full form.
            tokenizer.PutDelimiter(" ");
            tokenizer.Put(this.ClothOffset);
            tokenizer.PutDelimiter("\n");

            // High LOD.
            ((EntityBase)this.Lods[LodLevel.High]).SaveAscii(tokenizer);
            // Each level writes itself through EntityBase.SaveAscii; a missing level throws
            // KeyNotFoundException.
            tokenizer.PutDelimiter("\n");

            // Medium LOD.
            ((EntityBase)this.Lods[LodLevel.Medium]).SaveAscii(tokenizer);
            tokenizer.PutDelimiter("\n");

            // Low LOD.
            ((EntityBase)this.Lods[LodLevel.Low]).SaveAscii(tokenizer);
            tokenizer.PutDelimiter("\n");

            // Very Low LOD.
            ((EntityBase)this.Lods[LodLevel.VeryLow]).SaveAscii(tokenizer);
            tokenizer.PutDelimiter("\n");

            // Cull Sphere Center.
            tokenizer.PutIndented("center");
            tokenizer.PutDelimiter(" ");
            tokenizer.Put(this.CullSphere);
            tokenizer.PutDelimiter("\n");

            // Cull Sphere Radius.
            tokenizer.PutIndented("radius");
            tokenizer.PutDelimiter(" ");
            tokenizer.Put(this.CullRadius);
            tokenizer.PutDelimiter("\n");

            // Cloth Bounding Box (AABB).
            tokenizer.PutIndented("box");
            tokenizer.PutDelimiter(" ");
            tokenizer.Put(this.BoxMin);
            tokenizer.PutDelimiter(" ");
            tokenizer.Put(this.BoxMax);
            tokenizer.PutDelimiter("\n");

            // This closes the mesh block; the one after it closes the piece block.
            tokenizer.EndBlock();

            // Bone count, written between the mesh block and the piece block as LoadAscii reads it.
            tokenizer.PutIndented("boneCount");
            tokenizer.PutDelimiter(" ");
            tokenizer.PutDelimiter(this.BoneCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
            tokenizer.PutDelimiter("\n");

            // Not in the PC level info format as of 12/20.  Old format from years ago.
            tokenizer.EndBlock();
            return (true);
        }
        #endregion Controller Method(s)
    } // End Class -- ClothGroup
} // End Namespace -- LORVIVIO.Rage.Entity
