/*
 * Routed event arguments for the channel slider's drag start and drag end, each passing the
 * slider's own event identity to its base.
 */
namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System.Windows;
    using LORVIVIO.Editor.UI.Data;

    public class ColourChannelSliderDragStartedEventArgs : ColourSelectorDragControlDragStartedEventArgs
    {
        /// <summary>
        /// Only the source slider is supplied, and the routed event is fixed.
        /// </summary>
        public ColourChannelSliderDragStartedEventArgs(RsColourChannelSlider source)
            : base(RsColourChannelSlider.DragStartedEvent, source)
        {
        }
    }

    public class ColourChannelSliderDragFinishedEventArgs : ColourSelectorDragControlDragFinishedEventArgs
    {
        public ColourChannelSliderDragFinishedEventArgs(RsColourChannelSlider source)
            : base(RsColourChannelSlider.DragFinishedEvent, source)
        {
        }
    }
}
