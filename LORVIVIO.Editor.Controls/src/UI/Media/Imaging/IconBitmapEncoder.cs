/*
 * Packs the bitmaps added to Frames into a single icon-format image, then decodes that image back
 * into a BitmapSource. Each frame is PNG-encoded into a Layer. The layers are written as a 6-byte
 * header, then one 16-byte directory entry per layer, then the PNG bytes in the same order.
 * CreateLayers must work out every layer's data offset before anything is written, because each
 * directory entry records where its PNG bytes start. Encode returns null when no frames were
 * added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    internal class IconBitmapEncoder
    {
        #region Private Classes

        /// <summary>
        /// Holds one frame's directory-entry fields and its PNG bytes. The caller fixes the file
        /// offset at construction, so layers must be written in the order they were created.
        /// </summary>
        private class Layer
        {
            #region Constructors

            public Layer(BitmapSource source, Int32 offset)
            {
                BitmapFrame frame = BitmapFrame.Create(source);
                // A width of 256 is stored as 0 in both byte fields, because the icon format reads
                // 0 as 256. Only the width is checked here.
                if (frame.PixelWidth == 256)
                {
                    Width = 0;
                    Height = 0;
                }
                else
                {
                    Width = (Byte)frame.PixelWidth;
                    Height = (Byte)frame.PixelHeight;
                }

                Offset = offset;
                // Read from the source's pixel format, not from the PNG produced below.
                BitsPerPixel = (Int16)source.Format.BitsPerPixel;
                // Each frame is stored as a complete PNG stream, so Data, and therefore Size, is
                // known only after this encoding.
                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    pngEncoder.Frames.Add(frame);
                    pngEncoder.Save(memoryStream);
                    Data = memoryStream.ToArray();
                }
            }

            #endregion Constructors

            #region Properties

            public Int16 BitsPerPixel { get; }

            public Byte ColourCount { get { return 0; } }

            public Byte[] Data { get; }

            public Byte Height { get; }

            public Int32 Offset { get; }

            public Int16 Planes { get { return 1; } }

            public Int32 Size { get { return Data.Length; } }

            public Byte Width { get; }

            #endregion Properties

            #region Methods

            public void WriteData(BinaryWriter writer)
            {
                writer.Write(Data);
            }

            /// <summary>
            /// Writes the 16-byte directory entry in this order: width, height and colour-count
            /// bytes, one reserved zero byte, planes and bits per pixel as Int16, then data size
            /// and offset as Int32 (1+1+1+1+2+2+4+4). This layout must match the 16 bytes per frame
            /// that CreateLayers assumes.
            /// </summary>
            public void WriteEntry(BinaryWriter writer)
            {
                writer.Write(new[] { Width, Height, ColourCount });
                WriteReserved(writer, 1);
                writer.Write(Planes);
                writer.Write(BitsPerPixel);
                writer.Write(Size);
                writer.Write(Offset);
            }

            #endregion Methods
        }

        #endregion Private Classes

        #region Fields

        /// <summary>
        /// The frames to encode, in the order they appear in both the icon directory and the data
        /// section.
        /// </summary>
        protected IconBitmapFrameCollection _frames;

        #endregion Fields

        #region Constructors

        public IconBitmapEncoder()
        {
            _frames = new IconBitmapFrameCollection();
        }

        #endregion Constructors

        #region Properties

        public ICollection<BitmapFrame> Frames
        {
            get { return _frames; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns null when Frames is empty. Otherwise it returns the first frame decoded from the
        /// generated icon bytes.
        /// </summary>
        public BitmapSource Encode()
        {
            return Encode(CreateLayers());
        }

        private static BitmapSource Encode(Layer[] layers)
        {
            if (layers.Length == 0)
            {
                return null;
            }

            return Encode(WriteIcon(layers));
        }

        private static BitmapSource Encode(MemoryStream output)
        {
            // Reads the generated icon back with BitmapDecoder and returns its first decoded
            // frame. The stream is not disposed here.
            return BitmapDecoder.Create(output, BitmapCreateOptions.None, BitmapCacheOption.None).Frames[0];
        }

        private static void WriteFileFormat(BinaryWriter writer)
        {
            // Icon type value 1, written right after the reserved field.
            writer.Write((Int16)1);
        }

        /// <summary>
        /// Writes the 6-byte header: a reserved zero Int16, the type, then the image count as an
        /// Int16.
        /// </summary>
        private static void WriteHeader(BinaryWriter writer, Int32 imageCount)
        {
            WriteReserved(writer, 2);
            WriteFileFormat(writer);
            writer.Write((Int16)imageCount);
        }

        /// <summary>
        /// Writes the header, then every directory entry, then every PNG block. The offsets
        /// computed in CreateLayers point into exactly this order.
        /// </summary>
        private static MemoryStream WriteIcon(Layer[] layers)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    WriteHeader(writer, layers.Length);
                    WriteImageEntry(writer, layers);
                    WriteImageData(writer, layers);
                }

                // Disposing the writer has closed the stream, but MemoryStream.ToArray still works
                // after close. The bytes are therefore copied into a new open stream positioned at
                // 0 for decoding.
                return new MemoryStream(stream.ToArray());
            }
        }

        private static void WriteImageData(BinaryWriter writer, Layer[] layers)
        {
            foreach (Layer layer in layers)
            {
                layer.WriteData(writer);
            }
        }

        private static void WriteImageEntry(BinaryWriter writer, Layer[] layers)
        {
            foreach (Layer layer in layers)
            {
                layer.WriteEntry(writer);
            }
        }

        /// <summary>
        /// Writes byteCount zero bytes.
        /// </summary>
        private static void WriteReserved(BinaryWriter writer, Int32 byteCount)
        {
            writer.Write(new Byte[byteCount]);
        }

        private Layer[] CreateLayers()
        {
            List<Layer> output = new List<Layer>(_frames.Count);
            // The first PNG block starts after the 6-byte header and one 16-byte entry per frame.
            // For 2 frames that is 6 + 32 = 38.
            Int32 offset = (sizeof(Int16) * 3) + (_frames.Count * 16);
            foreach (BitmapFrame frame in _frames)
            {
                Layer layer = new Layer(frame, offset);
                output.Add(layer);
                // Each later block follows the one before it. If the first PNG is 1000 bytes, the
                // second starts at 38 + 1000 = 1038.
                offset += layer.Size;
            }

            return output.ToArray();
        }

        #endregion Methods
    }
}
