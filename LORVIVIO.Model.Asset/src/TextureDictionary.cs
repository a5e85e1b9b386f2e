/*
 * Holds texture children and adds only textures whose Name is not already present. Both
 * constructors that take assets and AddAssetChildren pass input through GetUniqueTextures, so
 * duplicates are removed both within the input and against the existing children. Assets that are
 * not textures are silently dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Asset
{
    public class TextureDictionary : FileAssetContainerBase
    {
        #region Properties
        /// <summary>
        /// The name of the section this Texture Dictionary originated from.
        /// </summary>
        public String SourceSectionName
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        public TextureDictionary()
            : base()
        {
        }

        public TextureDictionary(String name, String filename, String sourceSectionName)
            : base(name, filename)
        {
            this.SourceSectionName = sourceSectionName;
        }

        /// <summary>
        /// Children are added in one batch between BeginUpdate and EndUpdate.
        /// </summary>
        public TextureDictionary(String name, String filename, IEnumerable<IAsset> assets, String sourceSectionName)
            : base(name, filename)
        {
            this.SourceSectionName = sourceSectionName;
            this.AssetChildren.BeginUpdate();
            this.AssetChildren.AddRange(this.GetUniqueTextures(assets));
            this.AssetChildren.EndUpdate();
        }
        #endregion // Constructor(s)

        #region Methods
        public void AddAssetChildren(IEnumerable<IAsset> assets)
        {
            this.AssetChildren.BeginUpdate();
            this.AssetChildren.AddRange(GetUniqueTextures(assets));
            this.AssetChildren.EndUpdate();
        }

        /// <summary>
        /// Groups the textures by Name, using ordinal case-sensitive keys, and keeps the first
        /// texture of each group. Groups come out in order of first occurrence. For example, input
        /// [a1, b, a2] with b already contained yields [a1].
        /// </summary>
        private IList<ITexture> GetUniqueTextures(IEnumerable<IAsset> assets)
        {
            IList<ITexture> newAssets = new List<ITexture>();
            foreach (IGrouping<String, ITexture> group in assets.OfType<ITexture>().ToLookup(a => a.Name))
            {
                ITexture firstTexture = group.FirstOrDefault();
                if (firstTexture != null)
                {
                    if (!this.ContainsAsset(firstTexture.Name))
                        newAssets.Add(firstTexture);
                }
            }

            return newAssets;
        }
        #endregion // Methods
    } // Texture Dictionary
} // LORVIVIO.Model.Asset
