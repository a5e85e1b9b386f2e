using System;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{

    /// <summary>
    /// A DTO object used to transport texture bundle data from the statistics server.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class TextureBundleDto : DtoBase, IEquatable<TextureBundleDto>
    {
        /// <summary>
        /// The name for this texture.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the hash value to be used to uniquely identify the
        /// texture between builds.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Int64 Hash { get; set; }

        /// <summary>
        /// The file name for this texture.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String Filename { get; set; }

        /// <summary>
        /// The alpha file name, if any, for this texture.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String AlphaFilename { get; set; }

        /// <summary>
        /// The friendly texture type for this texture.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public String TextureType { get; set; }

        /// <summary>
        /// Checks whether this texture bundle is equal to the passed in one by comparing
        /// the hash of the items.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(TextureBundleDto other)
        {
            // Equality uses Hash only, so two bundles with different names but the same hash
            // compare equal.
            if (other == null)
            {
                return false;
            }
            return this.Hash == other.Hash;
        }

        /// <summary>
        /// Checks whether this texture bundle object is equal to the passed in object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // A null object goes to the base Equals, and any type other than TextureBundleDto is
            // never equal.
            if (obj == null)
            {
                return base.Equals(obj);
            }
            else if (obj is TextureBundleDto)
            {
                return this.Equals(obj as TextureBundleDto);
            }
            return false;
        }

        /// <summary>
        /// Gets the string object used to represent this texture bundle.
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
            // The hash code uses Name while Equals uses Hash. Bundles that are equal by hash but
            // have different names get different hash codes, so hashed collections can treat them
            // as distinct. It throws when Name is null.
            return (this.Name.GetHashCode());
        }
    }
}
