using System.Windows.Media;
using LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives;

namespace LORVIVIO.Editor.UI.ColourPicker.Controls
{
    /// <summary>
    /// Provides event data for the <see cref="RsColourPicker.SelectedColourChangedEvent"/>
    /// routed event.
    /// </summary>
    public class ColourPickerSelectedColourChangedEventArgs : ColourSelectorControlColourChangedEventArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ColourPickerSelectedColourChangedEventArgs"/> class.
        /// </summary>
        /// <param name="source">The colour picker whose selected colour changed.</param>
        /// <param name="oldColour">The previous colour.</param>
        /// <param name="newColour">The new colour.</param>
        public ColourPickerSelectedColourChangedEventArgs(RsColourPicker source, Color oldColour, Color newColour)
            : base(RsColourPicker.SelectedColourChangedEvent, source, oldColour, newColour)
        {
        }
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.ColourPickerSelectedColourChangedEventArgs {Class}

    /// <summary>
    /// Provides event data for the <see cref="RsColourPicker.PaletteSelectedColourChangedEvent"/>
    /// routed event.
    /// </summary>
    public class ColourPickerPaletteSelectedColourChangedEventArgs : ColourSelectorControlColourChangedEventArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ColourPickerPaletteSelectedColourChangedEventArgs"/> class.
        /// </summary>
        /// <param name="source">The colour picker whose palette colour changed.</param>
        /// <param name="oldColour">The previous palette colour.</param>
        /// <param name="newColour">The new palette colour.</param>
        public ColourPickerPaletteSelectedColourChangedEventArgs(RsColourPicker source, Color oldColour, Color newColour)
            : base(RsColourPicker.PaletteSelectedColourChangedEvent, source, oldColour, newColour)
        {
        }
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.ColourPickerPaletteSelectedColourChangedEventArgs {Class}

    /// <summary>
    /// Provides event data for the <see cref="RsColourPicker.BatchOperationStartedEvent"/>
    /// routed event.
    /// </summary>
    public class ColourPickerBatchOperationStartedEventArgs : UIRoutedEventArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ColourPickerBatchOperationStartedEventArgs"/> class.
        /// </summary>
        /// <param name="source">The colour picker that started a batch operation.</param>
        public ColourPickerBatchOperationStartedEventArgs(RsColourPicker source)
            : base(RsColourPicker.BatchOperationStartedEvent, source)
        {
        }
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.ColourPickerBatchOperationStartedEventArgs {Class}

    /// <summary>
    /// Provides event data for the <see cref="RsColourPicker.BatchOperationFinishedEvent"/>
    /// routed event.
    /// </summary>
    public class ColourPickerBatchOperationFinishedEventArgs : UIRoutedEventArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ColourPickerBatchOperationFinishedEventArgs"/> class.
        /// </summary>
        /// <param name="source">The colour picker that finished a batch operation.</param>
        public ColourPickerBatchOperationFinishedEventArgs(RsColourPicker source)
            : base(RsColourPicker.BatchOperationFinishedEvent, source)
        {
        }
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.ColourPickerBatchOperationFinishedEventArgs {Class}
} // LORVIVIO.Editor.UI.ColourPicker.Controls {Namespace}
