using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Converts a <see cref="KeyGesture"/> object to its string representation.
    /// </summary>
    internal static class KeyGestureToStringConverter
    {
        /// <summary>
        /// A collection of modifier keys and their display equivalent.
        /// </summary>
        private static KeyValuePair<ModifierKeys, String>[] Modifiers =
        {
            new KeyValuePair<ModifierKeys, String>(ModifierKeys.Control, "Ctrl + "),
            new KeyValuePair<ModifierKeys, String>(ModifierKeys.Alt, "Alt + "),
            new KeyValuePair<ModifierKeys, String>(ModifierKeys.Windows, "Windows Key + "),
            new KeyValuePair<ModifierKeys, String>(ModifierKeys.Shift, "Shift + ")
        };

        /// <summary>
        /// Returns the UI string representation of a keyboard shortcut.
        /// </summary>
        /// <param name="gesture">
        /// The source keyboard shortcut.
        /// </param>
        /// <returns>
        /// The UI string representation of a keyboard shortcut.
        /// </returns>
        public static string Convert(KeyGesture gesture)
        {
            if (gesture == null)
            {
                return String.Empty;
            }

            // A display string set on the gesture wins over anything built from the key and
            // modifiers.
            if (!String.IsNullOrWhiteSpace(gesture.DisplayString))
            {
                return gesture.DisplayString;
            }

            String displayText = GetDisplayText(gesture.Key);
            // A key with no display text yields an empty result even when modifiers are set, so a
            // modifier-only string is never returned.
            if (displayText != String.Empty)
            {
                return Convert(gesture.Modifiers) + displayText;
            }

            return String.Empty;
        }

        /// <summary>
        /// Converts the specified modifier keys into its display equivalent.
        /// </summary>
        /// <param name="modifierKeys">
        /// The modifier keys to convert.
        /// </param>
        /// <returns>
        /// The string representation of the specified modifier keys.
        /// </returns>
        private static string Convert(ModifierKeys modifierKeys)
        {
            string tempText = String.Empty;
            // Output order follows the Modifiers array, not the order keys were pressed: Control |
            // Shift with Key.S gives "Ctrl + Shift + S".
            for (int i = 0; i < Modifiers.Length; i++)
            {
                ModifierKeys currKey = Modifiers[i].Key;
                // Each listed flag is tested on its own, so any combination of the four is spelled
                // out.
                if ((modifierKeys & currKey) == currKey)
                {
                    tempText += Modifiers[i].Value;
                }
            }

            return tempText;
        }

        /// <summary>
        /// Gets the display text value for the specified key.
        /// </summary>
        /// <param name="key">
        /// The key to get the display text for.
        /// </param>
        /// <returns>
        /// The display text for the specified key.
        /// </returns>
        private static string GetDisplayText(Key key)
        {
            if (key == Key.None)
            {
                return String.Empty;
            }

            if (key >= Key.D0 && key <= Key.D9)
            {
                // D0 to D9 are consecutive enum values, so the offset from D0 gives the digit:
                // Key.D7 is 7 past D0 and shows "7".
                return Char.ToString((char)('0' + (key - Key.D0)));
            }

            if (key >= Key.A && key <= Key.Z)
            {
                // Letters work the same way from Key.A, so Key.C shows "C".
                return Char.ToString((char)('A' + (key - Key.A)));
            }

            if (key == Key.Back)
            {
                return "Backspace";
            }

            if (key == Key.Escape)
            {
                return "Esc";
            }

            if (key == Key.Delete)
            {
                return "Del";
            }

            if (key == Key.LineFeed)
            {
                return "Clear";
            }

            // DeadCharProcessed is the last defined key, so any defined key without a special case
            // shows its enum name, e.g. Key.F5 shows "F5"; undefined values give an empty string.
            if (key >= Key.None && key <= Key.DeadCharProcessed)
            {
                return key.ToString();
            }

            return String.Empty;
        }
    }
}
