/*
 * Base for decoders that turn a stream's bytes into a LoadedImage, given a maximum size.
 */
using System;
using System.IO;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public abstract class ImageDecoder
    {
        public abstract LoadedImage DecodeImage(MemoryStream stream, Int32 maximumSize);
    }
}
