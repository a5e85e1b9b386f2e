/*
 * Collects the cloth parts read from a type file and writes them back out under a single cloth
 * block. Each load call parses exactly one part and appends it, whether it comes through
 * LoadEnvCloth with callback data or through LoadAscii directly. A file with several parts
 * therefore needs one call per part. FoundClothPaths then reports whether any part was collected.
 */
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.Rage.Entity
{
    /// <summary>
    /// 
    /// </summary>
    public class EnvironmentalCloth : EntityBase
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        private IEnumerable<ClothPart> ClothParts { get; set; }
        #endregion Properties

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public EnvironmentalCloth()
        {
            // Backed by a List so LoadAscii can cast it and append to it; it starts empty, so
            // FoundClothPaths is false until the first load.
            this.ClothParts = new List<ClothPart>();
        }
        #endregion Constructor(s)

        #region Controller Methods
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool FoundClothPaths()
        {
            return (this.ClothParts.Any());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="cbData"></param>
        public void LoadEnvCloth(ref TypeFileCbData cbData)
        {
            AsciiTokenizer curTokenizer = cbData.Tokenizer;
            LoadAscii(curTokenizer);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tokenizer"></param>
        /// <returns></returns>
        public override bool LoadAscii(AsciiTokenizer tokenizer)
        {
            bool success = true;

            ClothPart cp = new ClothPart();
            // The part is appended after parsing without its return value being checked, so this
            // method returns true whatever the part reports.
            cp.LoadAscii(tokenizer);
            ((List<ClothPart>)this.ClothParts).Add(cp);

            return (success);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tokenizer"></param>
        /// <returns></returns>
        public override bool SaveAscii(AsciiTokenizer tokenizer)
        {
            bool success = true;

            tokenizer.PutDelimiter("cloth\n");

            tokenizer.StartBlock();
            tokenizer.StartLine();
            // Parts are written in load order inside the one block; with no parts the block is
            // written empty.
            foreach (ClothPart curClothPart in this.ClothParts)
                curClothPart.SaveAscii(tokenizer);
            tokenizer.EndBlock();

            return (success);
        }
        #endregion Controller Methods
    } // End Class -- EnvironmentalCloth
} // End Namespace -- LORVIVIO.Rage.Entity
