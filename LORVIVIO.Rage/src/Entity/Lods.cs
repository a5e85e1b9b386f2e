/*
 * Defines the lod entries stored in a LodGroup and how each one writes itself in the text format.
 * Neither type reads input in LoadAscii; LodGroup fills a Lod's Models and Threshold while parsing
 * the group. Lod indents its model lines with a fixed Depth of tabs. ClothLod instead relies on
 * the tokenizer's own indentation, raised by one around its nested lines, and writes two switch
 * distances in place of one threshold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORVIVIO.Rage.Entity;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.Rage.Entity
{
    public sealed class Lod : LodBase
    {
        /// <summary>
        /// Written last in both layouts, either after none on the same line or on its own line
        /// after the models.
        /// </summary>
        public float Threshold { get; set; }

        public Lod(LodLevel level, string name, int depth)
        {
            Models = new List<IModel>();
            Level = level;
            LevelName = name;
            Depth = depth;
        }

        #region IEntity Interface
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            return (true);
        }

        /// <summary>
        /// An empty lod writes the name, none and the threshold on one line. With two models and
        /// Depth 4 it writes the name and 2, then each model name and bone index on a new line
        /// after four tabs, then the threshold on a last line after four tabs. The bone mask is not
        /// written.
        /// </summary>
        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            tokenizer.Put(LevelName);
            tokenizer.PutDelimiter(" ");
            if (Models.Count() == 0)
            {
                tokenizer.Put("none ");
                tokenizer.Put(Threshold);
            }
            else
            {
                tokenizer.Put(Models.Count());
                foreach (Model model in Models)
                {
                    // model name and bone index            
                    tokenizer.Put("\n");
                    tokenizer.PutMultipleDelimeter("\t", Depth);
                    tokenizer.Put(model.Name);
                    tokenizer.Put(" ");
                    tokenizer.Put(model.BondIdx);
                }

                tokenizer.Put("\n");
                tokenizer.PutMultipleDelimeter("\t", Depth);
                tokenizer.Put(Threshold);
            }

            return (true);
        }
        #endregion // IEntity Interface

        /// <summary>
        /// Set model, only makes sense for 1:many lod levels
        /// </summary>
        /// <param name="modelName"></param>
        public void SetModel(string modelName)
        {
            (Models as List<IModel>).Add(new Model(modelName, 0, 255));
        }
    }
    #region Lod Cloth Values
    /// <summary>
    /// Cloth lod
    /// </summary>
    public sealed class ClothLod : LodBase
    {
        /// <summary>
        /// Both distances are written on separate lines after the models, or after none when there
        /// are none.
        /// </summary>
        public float SwitchDistanceDown { get; set; }
        public float SwitchDistanceUp { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="level"></param>
        public ClothLod(LodLevel level, string name, int depth)
            : base()
        {
            Models = new List<IModel>();
            Level = level;
            LevelName = name;
            Depth = depth;
        }

        #region IEntity Interface
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            return (true);
        }

        /// <summary>
        /// PutIndented follows the tokenizer's current indent. Indent(1) and Indent(-1) are paired
        /// in both branches, so the indent level is unchanged when this returns.
        /// </summary>
        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            tokenizer.PutIndented(LevelName);
            tokenizer.PutDelimiter(" ");
            if (Models.Count() == 0)
            {
                Extensions.Put(tokenizer, "none ");
                Extensions.Put(tokenizer, "\n");
                tokenizer.Indent(1);
                // The distances are written with the invariant culture, so the decimal separator
                // does not depend on the machine.
                tokenizer.PutIndented(Convert.ToString(SwitchDistanceDown, CultureInfo.InvariantCulture));
                Extensions.Put(tokenizer, "\n");
                tokenizer.PutIndented(Convert.ToString(SwitchDistanceUp, CultureInfo.InvariantCulture));
                tokenizer.Indent(-1);
            }
            else
            {
                // The count stays on the name line; the models and distances below it are indented
                // one level deeper.
                tokenizer.Put(Models.Count());
                tokenizer.Indent(1);
                foreach (Model model in Models)
                {
                    // model name and bone index            
                    Extensions.Put(tokenizer, "\n");
                    tokenizer.PutIndented(model.Name);
                    Extensions.Put(tokenizer, " ");
                    tokenizer.Put(model.BondIdx);
                }
                Extensions.Put(tokenizer, "\n");
                tokenizer.PutIndented(Convert.ToString(SwitchDistanceDown, CultureInfo.InvariantCulture));
                Extensions.Put(tokenizer, "\n");
                tokenizer.PutIndented(Convert.ToString(SwitchDistanceUp, CultureInfo.InvariantCulture));
                tokenizer.Indent(-1);
            }
            return (true);
        }
        #endregion // IEntity Interface
    } // ClothLod
    #endregion // Lod Cloth Values
} // LORVIVIO.Rage.Entity namespace
