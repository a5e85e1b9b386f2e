namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// The main window of an application: an <see cref="RsAppWindow"/> that the user interface
    /// environment treats as the main window type, so it carries the main menu.
    /// </summary>
    public class RsMainAppWindow : RsAppWindow
    {
    } // LORVIVIO.Editor.UI.Controls.RsMainAppWindow {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
