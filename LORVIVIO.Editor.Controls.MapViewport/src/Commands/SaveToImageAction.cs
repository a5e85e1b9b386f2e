/*
 * Saves the map viewport's zoom canvas to a PNG file chosen in a save dialog. It resets the canvas
 * to unit scale, shifts it so its content starts at the origin, renders it at 96 DPI, and then
 * restores the user's scale and offset. An exception while rendering or writing shows a message
 * box instead.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor;

namespace LORVIVIO.Editor.Controls.MapViewport.Commands
{
    public class SaveToImageAction : ButtonAction<MapViewport>
    {
        public SaveToImageAction(ParameterResolverDelegate<MapViewport> resolver)
            : base(resolver)
        {
        }

        #region Methods
        /// <summary>
        /// Handles the execution of the command and determines what happens when it does.
        /// </summary>
        /// <param name="viewport">
        /// The map viewport to use when executing the command.
        /// </param>
        public override void Execute(MapViewport viewport)
        {
            // Both services are required; a missing one throws before the save dialog opens.
            ICommonDialogService dialogService = this.GetService<ICommonDialogService>();
            if (dialogService == null)
            {
                throw new ArgumentNullException("dialogService");
            }

            IMessageBoxService messageService = this.GetService<IMessageBoxService>();
            if (messageService == null)
            {
                throw new ArgumentNullException("messageService");
            }

            string filter = "PNG (*.png)|*.png";
            string filename;
            // If the save dialog is cancelled, the method returns before the canvas is touched.
            if (!dialogService.ShowSaveFile(null, null, filter, 0, out filename))
            {
                return;
            }

            try
            {
                Vector scale = viewport.ZoomCanvas.Scale;
                Point offset = viewport.ZoomCanvas.Offset;
                // A 1:1 scale makes one canvas unit one pixel. UpdateLayout forces the layout pass
                // immediately, so the bounds read next reflect the reset.
                viewport.ZoomCanvas.Scale = new Vector(1.0, 1.0);
                viewport.ZoomCanvas.Offset = new Point(0.0, 0.0);
                viewport.ZoomCanvas.InvalidateArrange();
                viewport.ZoomCanvas.UpdateLayout();

                // The descendant bounds cover all drawn content, which need not start at 0,0. For
                // example, content from (-50,20) to (450,320) gives a 500×300 bitmap and an offset
                // of (-50,20).
                Rect bounds = VisualTreeHelper.GetDescendantBounds(viewport.ZoomCanvas);
                viewport.ZoomCanvas.Offset = new Point(bounds.Left, bounds.Top);
                viewport.ZoomCanvas.InvalidateArrange();
                viewport.ZoomCanvas.UpdateLayout();

                // The width and height are truncated to whole pixels. At 96 DPI, one pixel equals
                // one device-independent unit.
                RenderTargetBitmap rtb = new RenderTargetBitmap(
                    (int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Default);
                rtb.Render(viewport.ZoomCanvas);

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtb));
                using (Stream stream = File.Create(filename))
                {
                    encoder.Save(stream);
                    stream.Flush();
                }

                // Puts back the scale and offset saved before the reset.
                viewport.ZoomCanvas.Scale = scale;
                viewport.ZoomCanvas.Offset = offset;
            }
            catch (Exception)
            {
                messageService.Show("A problem occurred while trying to save the map viewport to file.");
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.Commands.SaveToImageAction
} // LORVIVIO.Editor.Controls.MapViewport.Commands
