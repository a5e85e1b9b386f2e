using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Collections;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;

namespace LORVIVIO.Model.Asset
{
    public class Shader : FileAssetBase, IShader
    {
        #region Properties
        /// <summary>
        /// A collection of textures that this shader uses.
        /// </summary>
        public ObservableCollection<ITexture> Textures
        {
            get;
            protected set;
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// This constructor leaves Textures null.
        /// </summary>
        public Shader()
        {
        }
        
        public Shader(string name)
            : this(name, null)
        {
        }

        public Shader(string name, IEnumerable<ITexture> textures)
            : base(name, string.Empty)
        {
            this.Textures = new ObservableCollection<ITexture>();
            if (textures != null)
            {
                foreach (ITexture texture in textures)
                {
                    // Duplicate textures are dropped, using the textures' own equality.
                    if (!this.Textures.Contains(texture))
                    {
                        this.Textures.Add(texture);
                    }
                }
            }
        }
        
        public Shader(ShaderStatBundleDto shaderBundle)
            : base(shaderBundle.Shader.Name, string.Empty)
        {
            this.Textures = new ObservableCollection<ITexture>();
            // Textures from a bundle are added without the duplicate check the other constructor
            // applies.
            foreach (TextureStatBundleDto textureStat in shaderBundle.TextureStats)
            {
                this.Textures.Add(new Texture(textureStat.Texture));
            }
        }
        #endregion // Constructors

        #region Functions
        /// <summary>
        /// Determines whether the specified IShader is equal to this one.
        /// </summary>
        /// <param name="other">
        /// An IShader to compare with this one.
        /// </param>
        /// <returns>
        /// True if the specified IShader is equal to the current one; otherwise, false.
        /// </returns>
        public bool Equals(IShader other)
        {
            if (other == null)
            {
                return false;
            }

            // Equal only when the hashes match and both texture sets contain the same items; the
            // order and the number of repeats are ignored.
            if (this.Hash == other.Hash)
            {
                bool thisHasTexturesOtherLacks = this.Textures.Except(other.Textures).Any();
                bool otherHasTexturesThisLacks = other.Textures.Except(this.Textures).Any();

                if (thisHasTexturesOtherLacks || otherHasTexturesThisLacks)
                {
                    return false;
                }

                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Compares this shader with another.
        /// </summary>
        public int CompareTo(IShader other)
        {
            // Throws if other is null, and orders by name only.
            return Name.CompareTo(other.Name);
        }
        
        /// <summary>
        /// Determines whether the specified System.Object is equal to this one.
        /// </summary>
        /// <returns>
        /// True if the supplied object is equal to the current one; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return base.Equals(obj);
            }

            return (obj is IShader) && this.Equals(obj as IShader);
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Gets the hash value for this object.
        /// </summary>
        /// <returns>
        /// The hash value for this object.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash uses Name only, so shaders that are equal in Equals must also have equal
            // names for dictionaries and sets to work.
            return this.Name.GetHashCode();
        }
        #endregion // Functions
    } // Shader
}
