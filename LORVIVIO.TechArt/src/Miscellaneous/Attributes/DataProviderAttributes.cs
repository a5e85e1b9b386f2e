using System;
using System.IO;

namespace LORVIVIO.TechArt.Miscellaneous.Attributes
{
    /// <summary>
    /// Names the attribute type that supplies a data type's icon, with the arguments to build it
    /// from (e.g. DataIconTextureAttribute with a folder and file name).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataIconProviderAttribute : Attribute
    {
        public Type ProviderType { get; }

        public Object[] Arguments { get; }

        public DataIconProviderAttribute(Type providerType, params Object[] arguments)
        {
            this.ProviderType = providerType;
            this.Arguments = arguments;
        }
    }

    /// <summary>
    /// An icon held in an image file.
    /// </summary>
    public class DataIconTextureAttribute : Attribute
    {
        public String FilePath { get; }

        public DataIconTextureAttribute(String folder, String fileName)
        {
            this.FilePath = Path.Combine(folder, fileName);
        }
    }

    /// <summary>
    /// Names the attribute type that supplies a data type's preview, with the arguments to build
    /// it from (e.g. DataPreviewTextAttribute with a text pattern).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataPreviewProviderAttribute : Attribute
    {
        public Type ProviderType { get; }

        public Object[] Arguments { get; }

        public DataPreviewProviderAttribute(Type providerType, params Object[] arguments)
        {
            this.ProviderType = providerType;
            this.Arguments = arguments;
        }
    }

    /// <summary>
    /// A text preview: a pattern in which "{Property}" stands for that property of the object.
    /// </summary>
    public class DataPreviewTextAttribute : Attribute
    {
        public String Pattern { get; }

        public DataPreviewTextAttribute(String pattern)
        {
            this.Pattern = pattern;
        }
    }
}
