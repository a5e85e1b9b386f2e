/*
 * Lazily builds the colour-pick mouse cursor from the image behind CommonIcons.ColorPick24 and
 * keeps it in a static field, so every later read returns that one instance.
 */
using LORVIVIO.TechArt.Utilities;
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.TechArt.UI
{
    public static class CommonCursors
    {
        #region Properties
        public static Cursor ColorPick
        {
            get
            {
                // If building the cursor throws, the field stays null and the next read tries
                // again.
                if (_colorPickCursor == null)
                {
                    var pickerImg = PathUtilities.ResolveResourcePath(CommonIcons.COLOR_PICK_RESOURCE_PATH);
                    _colorPickCursor = TechArt.Interop.Microsoft.Utilities.CursorUtilities.CreateCursor(new System.Drawing.Bitmap(Application.GetResourceStream(pickerImg).Stream), 4, 20);
                }
                return _colorPickCursor;
            }
        }
        #endregion

        #region Fields
        private static Cursor _colorPickCursor;
        #endregion
    }
}
