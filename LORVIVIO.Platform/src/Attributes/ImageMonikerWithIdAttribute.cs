using System;

namespace LORVIVIO.Platform.Attributes
{
    /// <summary>
    /// Names, by GUID, the image moniker for a platform's image in the editor's image library.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class ImageMonikerWithIdAttribute : Attribute
    {
        public ImageMonikerWithIdAttribute(String id)
        {
            // Parsed here, so a malformed GUID throws when the attribute is read.
            this.Id = new Guid(id);
        }

        /// <summary>
        /// GUID of the image moniker.
        /// </summary>
        public Guid Id { get; private set; }
    }
}
