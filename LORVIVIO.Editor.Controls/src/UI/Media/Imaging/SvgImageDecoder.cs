/*
 * Decodes SVG data into an image whose frames are rendered on demand rather than stored. The
 * decoder wraps the stream in an SvgImage, which parses it once into an XDocument. Each frame
 * request turns that document into a Viewbox through SvgParser, lays it out at the requested
 * square size and draws it into a bitmap. Synchronous requests render on the calling thread.
 * Asynchronous requests render on a new STA thread and pass back the result or exception through a
 * TaskCompletionSource.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public class SvgImageDecoder : ImageDecoder
    {
        /// <summary>
        ///   Initialises a new instance of the <see cref="SvgImageDecoder" /> class.
        /// </summary>
        public SvgImageDecoder()
        {
        }

        public override LoadedImage DecodeImage(MemoryStream stream, int maximumSize)
        {
            return new SvgImage(stream);
        }

        #region SvgImage Class

        /// <summary>
        ///   Represents a loaded image that has been loaded from a SVG image file. This class cannot be inherited.
        /// </summary>
        private class SvgImage : LoadedImage
        {
            /// <summary>
            ///   Defines the XML document that was loaded from the stream to display as an image
            ///   later.
            /// </summary>
            private readonly XDocument _data;

            /// <summary>
            ///   Initializes a new instance of the <see cref="SvgImage" /> class.
            /// </summary>
            /// <param name="stream">
            ///   The <see cref="MemoryStream" /> whose data represents the svg image therefore
            ///   defining this object.
            /// </param>
            public SvgImage(MemoryStream stream)
            {
                // Rewinds the stream so the XML is read from its start, whatever position earlier
                // reads left it at.
                stream.Position = 0;
                // With no resolver, no external resources such as DTDs or entities are fetched
                // while reading.
                using (XmlReader reader = new XmlTextReader(stream) { XmlResolver = null })
                {
                    _data = XDocument.Load(reader);
                }
            }

            /// <summary>
            /// Reported as vector, since any requested size is rendered fresh from the document.
            /// </summary>
            public override ImageType Type => ImageType.Vector;

            public override CachedBitmapFrame GetOptimalFrameForSize(int size)
            {
                return RenderElement(_data, size);
            }

            public override async Task<CachedBitmapFrame> GetOptimalFrameForSizeAsync(int size)
            {
                return await RenderElementAsync(_data, size);
            }

            /// <summary>
            /// Measure and Arrange give the detached Viewbox a real layout; without them it is not
            /// laid out before rendering. For size 32, the content is scaled into a 32 by 32 box.
            /// </summary>
            private static Viewbox CreateAndMeasureViewbox(XDocument data, int size)
            {
                Viewbox lv = SvgParser.Parse(data);
                lv.Width = size;
                lv.Height = size;
                lv.Measure(new Size(size, size));
                lv.Arrange(new Rect(0, 0, size, size));
                return lv;
            }

            private static Thread CreateThread(
                TaskCompletionSource<CachedBitmapFrame> tcs,
                XDocument data,
                int size)
            {
                // Every exception is caught and passed to the task, so awaiting callers see it
                // instead of it escaping the thread.
                return new Thread(() =>
                {
                    try
                    {
                        tcs.SetResult(RenderElement(data, size));
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                });
            }

            private static CachedBitmapFrame RenderElement(XDocument data, int size)
            {
                Viewbox viewbox = CreateAndMeasureViewbox(data, size);
                return RenderViewbox(viewbox, size);
            }

            private static Task<CachedBitmapFrame> RenderElementAsync(XDocument data, int size)
            {
                TaskCompletionSource<CachedBitmapFrame> tcs =
                    new TaskCompletionSource<CachedBitmapFrame>();

                Thread thread = CreateThread(tcs, data, size);
                // WPF elements such as the Viewbox and shapes must be created on an STA thread.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                // The task completes when the thread sets a result or an exception; the thread
                // itself is never joined.
                return tcs.Task;
            }

            private static CachedBitmapFrame RenderViewbox(Viewbox viewbox, int size)
            {
                RenderTargetBitmap bitmap = new RenderTargetBitmap(
                    size,
                    size,
                    96,
                    96,
                    PixelFormats.Pbgra32);

                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext ctx = visual.RenderOpen())
                {
                    // With Stretch None, the brush paints the Viewbox at its arranged size, so it
                    // fills the rectangle one-to-one.
                    VisualBrush brush = new VisualBrush(viewbox)
                    {
                        Stretch = Stretch.None
                    };
                    ctx.DrawRectangle(brush, null, new Rect(0, 0, size, size));
                }

                // At 96 DPI one unit is one pixel, so size 16 gives a 16 by 16 pixel frame.
                bitmap.Render(visual);
                return new CachedBitmapFrame(bitmap);
            }
        }

        #endregion
    }
}
