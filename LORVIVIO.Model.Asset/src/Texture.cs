using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.SceneXml.Material;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.ManagedRage;

namespace LORVIVIO.Model.Asset
{
    /// <summary>
    /// Texture asset. Equality and GetHashCode use Hash, while ordering uses Name.
    /// </summary>
    public class Texture : FileAssetBase, ITexture
    {
        
        #region Member Data
        /// <summary>
        /// An IHasTextureChildren object that is the parent of this texture object.
        /// </summary>
        private IHasTextureChildren m_parent;

        /// <summary>
        /// The filename of the alpha texture used to alpha this texture.
        /// </summary>
        private string m_alphaFilename;

        /// <summary>
        /// The type of texture this texture is within the scene.
        /// </summary>
        private TextureTypes m_textureType;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// An IHasTextureChildren object that is the parent of this texture object.
        /// </summary>
        public IHasTextureChildren Parent
        {
            get 
            { 
                return this.m_parent; 
            }
            set 
            { 
                SetPropertyValue(ref this.m_parent, value, "Parent"); 
            }
        }

        /// <summary>
        /// The filename of the alpha texture used to alpha this texture.
        /// </summary>
        public string AlphaFilename
        {
            get 
            {
                return this.m_alphaFilename;
            }
            set
            {
                SetPropertyValue(ref this.m_alphaFilename, value, "AlphaFilename");
            }
        }

        /// <summary>
        /// The type of texture this texture is within the scene.
        /// </summary>
        public TextureTypes TextureType
        {
            get
            {
                return this.m_textureType;
            }
            set
            {
                SetPropertyValue(ref this.m_textureType, value, "TextureType");
            }
        }

        public IEnumerable<String> SourceFilenames
        {
            get
            {
                // Lazily yields a copy of the list. Callers cannot change the stored source files
                // through this sequence.
                if (this.sourceFilenames == null)
                    yield break;
                foreach (String file in this.sourceFilenames)
                    yield return file;
            }
        }

        /// <summary>
        /// Extra source files that should be monitored
        /// </summary>
        private List<String> sourceFilenames;
        #endregion // Properties

        #region Constructor(s)
        public Texture(String filename)
            : base(System.IO.Path.GetFileNameWithoutExtension(filename), filename)
        {
            // The name keeps the original case here, unlike the four-argument overload, which
            // lowercases it.
            this.sourceFilenames = new List<String>() { filename };
        }

        public Texture(String filename, String alphaFilename, TextureTypes type, IHasTextureChildren parent)
            : base(System.IO.Path.GetFileNameWithoutExtension(filename).ToLower(), filename)
        {
            this.sourceFilenames = new List<String>() { filename };
            this.Parent = parent;
            this.AlphaFilename = alphaFilename;
            this.TextureType = type;
            // An alpha texture is also monitored as a source, and its lowercased base name is
            // appended to the name. For example, "a/Rock.dds" with alpha "a/RockA.dds" gives the
            // name "rockrocka".
            if (!String.IsNullOrEmpty(this.AlphaFilename))
            {
                this.sourceFilenames.Add(alphaFilename);
                this.Name += System.IO.Path.GetFileNameWithoutExtension(alphaFilename).ToLower();
            }
            // Hash covers the full diffuse path joined to the alpha path. Two textures that differ
            // only in alpha therefore get different hashes even with the same diffuse file.
            this.Hash = LORVIVIO.ManagedRage.StringHashUtil.atStringHash(filename+alphaFilename, 0);
        }
        
        public Texture(TextureBundleDto bundle)
            : base(bundle.Name, bundle.Filename)
        {
            this.sourceFilenames = new List<String>();
            this.AlphaFilename = bundle.AlphaFilename;
            // Enum.Parse throws if the stored text does not name a TextureTypes value, and it is
            // case-sensitive.
            this.TextureType = (TextureTypes)Enum.Parse(typeof(TextureTypes), bundle.TextureType);
        }

        public Texture(TextureStatDto dto)
            : base(dto.Name, dto.Filename)
        {
            this.sourceFilenames = new List<String>();
            this.AlphaFilename = dto.AlphaFilename;
            this.TextureType = (TextureTypes)Enum.Parse(typeof(TextureTypes), dto.TextureType);
        }
        #endregion // Constructor(s)

        #region IEquatable, IComparable Bullshit
        /// <summary>
        /// Determines whether the specified <see cref="ITexture"/> is equal to the current <see cref="Texture"/>.
        /// </summary>
        /// <param name="other">The <see cref="ITexture"/> to compare with the current <see cref="Texture"/>.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="ITexture"/> is equal to the current <see cref="Texture"/>; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ITexture other)
        {
            // Only Hash is compared. Textures built from DTOs never set Hash here, so they compare
            // by whatever default the base holds.
            if (other == null || this.Hash != other.Hash)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Compares the current <see cref="Texture" /> with another <see cref="ITexture"/>.
        /// </summary>
        /// <param name="other">An <see cref="ITexture"/> to compare with this instance.</param>
        /// <returns>A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This instance precedes <paramref name="other"/> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="other"/>. Greater than zero This instance follows <paramref name="other"/> in the sort order.</returns>
        public int CompareTo(ITexture other)
        {
            return this.Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="Texture"/>.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="Texture"/>.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object"/> is equal to the current <see cref="Texture"/>; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return base.Equals(obj);
            
            return (obj is ITexture && this.Equals(obj as ITexture));
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.Name;
        }

        public override int GetHashCode()
        {
            // Uses Hash, matching Equals, so hash-based collections follow the equality rule.
            return this.Hash.GetHashCode();
        }
        #endregion // IEquatable, IComparable Bullshit
    }

} // LORVIVIO.Model.Asset namespace
