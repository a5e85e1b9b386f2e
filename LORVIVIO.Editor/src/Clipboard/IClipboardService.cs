namespace LORVIVIO.Editor.Clipboard
{
    /// <summary>
    /// When implemented defines a clipboard service that gives access to the currently
    /// stored clipboard text content.
    /// </summary>
    public interface IClipboardService
    {
        #region Methods
        /// <summary>
        /// Retrieves the text stored currently in the clipboard content.
        /// </summary>
        string GetText();

        /// <summary>
        /// Sets the text that's contained within the clipboard content. This will replace
        /// anything else that is contained within the clipboard.
        /// </summary>
        /// <param name="text">
        /// The new text that's going to be stored within the clipboard content.
        /// </param>
        void SetText(string text);
        #endregion
    } // LORVIVIO.Editor.Clipboard.IClipboardService {Interface}
} // LORVIVIO.Editor.Clipboard {Namespace}
