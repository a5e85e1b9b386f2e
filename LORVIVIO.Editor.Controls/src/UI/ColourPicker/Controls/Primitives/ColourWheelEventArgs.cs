/*
 * Routed event arguments for the colour wheel's drag start, drag end and selected colour change,
 * each constructor passing the matching RsColourWheel event to its base along with the source.
 */
namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using LORVIVIO.Editor.UI.Data;

    public class ColourWheelDragStartedEventArgs : ColourSelectorDragControlDragStartedEventArgs
    {
        public ColourWheelDragStartedEventArgs(RsColourWheel source)
            : base(RsColourWheel.DragStartedEvent, source)
        {
        }
    }

    public class ColourWheelDragFinishedEventArgs : ColourSelectorDragControlDragFinishedEventArgs
    {
        public ColourWheelDragFinishedEventArgs(RsColourWheel source)
            : base(RsColourWheel.DragFinishedEvent, source)
        {
        }
    }

    public class ColourWheelSelectedColourChangedEventArgs : ColourSelectorControlColourChangedEventArgs
    {
        /// <summary>
        /// Carries the colour before and after the change, and the routed event is fixed to the
        /// wheel's SelectedColourChangedEvent.
        /// </summary>
        public ColourWheelSelectedColourChangedEventArgs(RsColourWheel source, Color oldColour, Color newColour)
            : base(RsColourWheel.SelectedColourChangedEvent, source, oldColour, newColour)
        {
        }
    }
}
