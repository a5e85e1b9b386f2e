using System;

using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor.Images
{
    /// <summary>
    /// Represents static image monikers that point to a platform-types image in the
    /// embedded resources of this assembly.
    /// </summary>
    public static class PlatformImageMoniker
    {
        /// <summary>
        /// Gets an image moniker that points to the Android platform image.
        /// </summary>
        public static ImageMoniker Android
        {
            // Each getter builds a new moniker from a fixed GUID, so every call returns an equal
            // but separate value; the GUIDs must not change or the lookup in the embedded
            // resources stops matching.
            get { return new ImageMoniker(new Guid("D7A6E5F2-64BB-44AA-A2DE-BDE4E075BEA2")); }
        }

        /// <summary>
        /// Gets an image moniker that points to the Apple IOS platform image.
        /// </summary>
        public static ImageMoniker AppleIos
        {
            // The GUID identifies the image; the property name carries no meaning for the lookup.
            get { return new ImageMoniker(new Guid("EAEF2D1B-7EBD-45AE-B68C-33570C0BBB9C")); }
        }

        /// <summary>
        /// Gets an image moniker that points to the Playstation platform image.
        /// </summary>
        public static ImageMoniker Playstation
        {
            get { return new ImageMoniker(new Guid("D7950926-D945-447E-925D-459F70483A10")); }
        }

        /// <summary>
        /// Gets an image moniker that points to the Windows platform image.
        /// </summary>
        public static ImageMoniker Windows
        {
            // Keep the GUIDs in this class distinct, since two platforms sharing one would show
            // the same image.
            get { return new ImageMoniker(new Guid("1A8D0068-DCCB-4901-A253-E77C72CCDCF2")); }
        }

        /// <summary>
        /// Gets an image moniker that points to the XBox platform image.
        /// </summary>
        public static ImageMoniker XBox
        {
            get { return new ImageMoniker(new Guid("229D4EED-692D-4855-B051-9E1FB6D030FE")); }
        }
    } // LORVIVIO.Editor.Images.PlatformImageMoniker {Class}
} // LORVIVIO.Editor.Images {Namespace}
