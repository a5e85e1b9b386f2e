using System;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{

    /// <summary>
    /// A DTO object used to transport shader bundle data from the statistics server.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class ShaderBundleDto : DtoBase, IEquatable<ShaderBundleDto>
    {
        /// <summary>
        /// Gets or sets the name for the shader source file.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the hash value to be used to uniquely identify the
        /// shader between builds.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Int64 Hash { get; set; }

        /// <summary>
        /// Checks whether this shader bundle is equal to the passed in one by comparing
        /// the names and hashes.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(ShaderBundleDto other)
        {
            // Two shader bundles are equal only when both Name and Hash match. A null argument is
            // never equal.
            if (other == null)
            {
                return false;
            }
            return (this.Name == other.Name && this.Hash == other.Hash);
        }

        /// <summary>
        /// Checks whether this shader bundle object is equal to the passed in object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // A null object goes to the base Equals, and any type other than ShaderBundleDto is
            // never equal.
            if (obj == null)
            {
                return base.Equals(obj);
            }
            else if (obj is ShaderBundleDto)
            {
                return this.Equals(obj as ShaderBundleDto);
            }
            return false;
        }

        /// <summary>
        /// Gets the string object used to represent this shader bundle.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return (this.Name);
        }

        /// <summary>
        /// Gets the unique hash code for this object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash code uses Name only, which matches Equals, because equal bundles share a
            // Name. It throws NullReferenceException when Name is null, so a bundle must be named
            // before it goes into a hash set or dictionary.
            return (this.Name.GetHashCode());
        }
    }
}
