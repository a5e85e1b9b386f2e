/*
 * Field-only, single-use attribute recording whether a field denotes a resource and which
 * ResourceCompressionType applies, both fixed by the constructor.
 */
using System;

namespace LORVIVIO.Platform.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class ResourceFileTypeAttribute : Attribute
    {
        public ResourceFileTypeAttribute(bool isResource, ResourceCompressionType compressionType)
        {
            this.IsResource = isResource;
            this.CompressionType = compressionType;
        }

        public bool IsResource { get; private set; }
        public ResourceCompressionType CompressionType { get; private set; }
    }
}
