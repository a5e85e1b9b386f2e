/*
 * Treats downloaded bytes as XAML text that describes a vector icon, and renders that text to a
 * bitmap on request. DecodeImage reads the stream into a string once. Each frame request then
 * parses that string into a new FrameworkElement, lays it out at size by size and paints it
 * through a VisualBrush into a RenderTargetBitmap. The async path runs the same synchronous render
 * on a new STA thread and reports the result through a TaskCompletionSource, so only the immutable
 * string is shared between threads.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Represents a class capable of decoding images from a system memory stream.
    /// </summary>
    public class XamlImageDecoder : ImageDecoder
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="XamlImageDecoder"/> class.
        /// </summary>
        public XamlImageDecoder()
        {
        }
        #endregion // Constructors
        
        #region Methods
        /// <summary>
        /// Decodes the image from the specified system memory stream.
        /// </summary>
        /// <param name="stream">
        /// The stream that contains the image data.
        /// </param>
        /// <param name="maximumSize">
        /// The maximum size the decoded image should be.
        /// </param>
        /// <returns>
        /// A <see cref="LoadedImage"/> instance for the specified stream.
        /// </returns>
        public override LoadedImage DecodeImage(MemoryStream stream, int maximumSize)
        {
            // The text is read now, so the stream need not stay readable after this call returns.
            return new XamlImage(stream);
        }
        #endregion // Methods

        #region Nested Classes
        /// <summary>
        /// A private class used to represent the loaded image for this decoder.
        /// </summary>
        private class XamlImage : LoadedImage
        {
            #region Fields
            /// <summary>
            /// The xaml data to create the image from.
            /// </summary>
            private readonly string _data;
            #endregion // Fields

            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="XamlImage"/> class.
            /// </summary>
            /// <param name="stream">
            /// The stream that represents the loaded image.
            /// </param>
            public XamlImage(MemoryStream stream)
            {
                // Rewinds first, so the whole stream is read even if the caller left the position
                // at the end.
                stream.Position = 0;
                StreamReader reader = new StreamReader(stream);
                // StreamReader detects a byte order mark and otherwise reads the bytes as UTF-8.
                this._data = reader.ReadToEnd();
            }
            #endregion // Constructors

            #region Properties
            /// <summary>
            /// Gets the type of image instance this represents.
            /// </summary>
            public override ImageType Type
            {
                get { return ImageType.Vector; }
            }
            #endregion // Properties

            #region Methods
            /// <summary>
            /// Gets the image frame from this image for the specified size.
            /// </summary>
            /// <param name="size">
            /// The optimal width for the frame being retrieved.
            /// </param>
            /// <returns>
            /// An <see cref="CachedBitmapFrame"/> instance.
            /// </returns>
            public override CachedBitmapFrame GetOptimalFrameForSize(int size)
            {
                // Runs on the calling thread, which must be an STA thread because WPF elements can
                // only be created on one; every call parses the XAML again.
                return RenderElement(_data, size);
            }

            /// <summary>
            /// Gets the image frame from this image for the specified size.
            /// </summary>
            /// <param name="size">
            /// The optimal size for the frame being retrieved.
            /// </param>
            /// <returns>
            /// An <see cref="CachedBitmapFrame"/> instance.
            /// </returns>
            public override Task<CachedBitmapFrame> GetOptimalFrameForSizeAsync(int size)
            {
                // Each call starts a new thread; no thread or element is reused between calls.
                return RenderElementAsync(_data, size);
            }

            /// <summary>
            /// Loads the xaml data and sets it up with the appropriate size.
            /// </summary>
            /// <param name="data">
            /// The data to load the root image from.
            /// </param>
            /// <param name="size">
            /// The desired size of the icon to create.
            /// </param>
            /// <returns>
            /// The element that represents the created image.
            /// </returns>
            private static FrameworkElement CreateAndMeasureElement(string data, int size)
            {
                FrameworkElement element = ParseData(data);
                // Measure and Arrange give the element a real layout size before it is painted;
                // without them its actual size would be zero and the VisualBrush would draw
                // nothing.
                element.Measure(new Size(size, size));
                element.Arrange(new Rect(0, 0, size, size));
                return element;
            }

            /// <summary>
            /// Creates a new thread to create a new icon for this image.
            /// </summary>
            /// <param name="tcs">
            /// The task completion source object that handles the thread completion.
            /// </param>
            /// <param name="data">
            /// The data to load the root image from.
            /// </param>
            /// <param name="size">
            /// The desired size of the icon to create.
            /// </param>
            /// <returns>
            /// The created thread object.
            /// </returns>
            private static Thread CreateThread(
                TaskCompletionSource<CachedBitmapFrame> tcs, string data, int size)
            {
                // The thread body catches every exception and moves it into the task, because an
                // exception escaping a thread's start method would end the process.
                return new Thread(() =>
                {
                    try
                    {
                        // SetResult runs the task's continuations on this thread by default, so
                        // code awaiting RenderElementAsync without a synchronization context may
                        // resume on this short-lived STA thread.
                        tcs.SetResult(RenderElement(data, size));
                    }
                    catch (System.Exception ex)
                    {
                        tcs.SetException(ex);   
                    }
                    return;
                });
            }

            /// <summary>
            /// Parses the image data as xaml.
            /// </summary>
            /// <param name="data">
            /// The data to parse.
            /// </param>
            /// <returns>
            /// The root element in the loaded xaml data.
            /// </returns>
            private static FrameworkElement ParseData(string data)
            {
                object element = null;
                using (StringReader stringReader = new StringReader(data))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader))
                    {
                        // XamlReader.Load builds the whole object tree. A root that is not a
                        // FrameworkElement, such as a DrawingImage, makes the cast below throw
                        // InvalidCastException, which on the async path becomes the task's
                        // exception.
                        element = XamlReader.Load(xmlReader);
                    }
                }
                return (FrameworkElement)element;
            }

            /// <summary>
            /// Render the specified xaml root element to an bitmap.
            /// </summary>
            /// <param name="data">
            /// The icon data to create.
            /// </param>
            /// <param name="size">
            /// The size to make the bitmaps icon.
            /// </param>
            /// <returns>
            /// A cached bitmap frame containing the image data.
            /// </returns>
            private static CachedBitmapFrame RenderElement(string data, int size)
            {
                FrameworkElement element = CreateAndMeasureElement(data, size);
                return RenderElement(element, size);
            }

            /// <summary>
            /// Render the specified framework element to an bitmap.
            /// </summary>
            /// <param name="element">
            /// The icon data to use to create the icon frame.
            /// </param>
            /// <param name="size">
            /// The size to make the bitmaps icon.
            /// </param>
            /// <returns>
            /// A cached bitmap frame containing the image data.
            /// </returns>
            private static CachedBitmapFrame RenderElement(FrameworkElement element, int size)
            {
                // At 96 DPI the bitmap is size by size pixels, and Pbgra32 keeps the area around
                // the icon transparent.
                RenderTargetBitmap bitmap = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    // Stretch.None draws the element at its arranged size instead of scaling it to
                    // the rectangle, which is why CreateAndMeasureElement lays it out at size by
                    // size first.
                    VisualBrush rectHb = new VisualBrush(element) { Stretch = Stretch.None };
                    dc.DrawRectangle(rectHb, null, new Rect(0, 0, size, size));
                }
                // Rendered after the using block has closed the context, so the drawn rectangle is
                // committed to the visual.
                bitmap.Render(drawingVisual);
                return new CachedBitmapFrame(bitmap);
            }

            /// <summary>
            /// Render the specified xaml root element to an bitmap.
            /// </summary>
            /// <param name="data">
            /// The icon data to create.
            /// </param>
            /// <param name="size">
            /// The size to make the bitmaps icon.
            /// </param>
            /// <returns>
            /// The created task object representing the asynchronous operation.
            /// </returns>
            private static Task<CachedBitmapFrame> RenderElementAsync(string data, int size)
            {
                TaskCompletionSource<CachedBitmapFrame> tcs =
                    new TaskCompletionSource<CachedBitmapFrame>();

                Thread thread = CreateThread(tcs, data, size);
                // The apartment state must be set before Start, which otherwise throws; STA is
                // what WPF element creation requires.
                thread.SetApartmentState(ApartmentState.STA);
                // The thread is not marked as a background thread, so it keeps the process alive
                // until its render finishes.
                thread.Start();
                // The task is returned at once and completes when the thread calls SetResult or
                // SetException.
                return tcs.Task;
            }
            #endregion // Methods
        } // LORVIVIO.Editor.UI.Media.Imaging.XamlImageDecoder.XamlImage {Class}
        #endregion // Nested Classes
    } // LORVIVIO.Editor.UI.Media.Imaging.XamlImageDecoder {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
