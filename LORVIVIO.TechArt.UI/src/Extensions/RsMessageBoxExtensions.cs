using System;
using System.Media;
using LORVIVIO.Editor.Controls;

namespace LORVIVIO.TechArt.UI.Extensions
{
    /// <summary>
    /// Extension methods that build an <see cref="RsMessageBox"/>.
    /// </summary>
    public static class RsMessageBoxExtensions
    {
        /// <summary>
        /// Adds a button, naming whether it is the cancel and the default button.
        /// </summary>
        public static void AddButton(this RsMessageBox messageBox, string content, long value, bool isCancelButton, bool isDefaultButton)
        {
            messageBox.AddButton(content, value, isDefaultButton, isCancelButton);
        }

        /// <summary>
        /// Adds a button that the box presses itself once the timeout has passed: it must be the
        /// default button, which the box presses on timeout.
        /// </summary>
        public static void AddTimedButton(this RsMessageBox messageBox, string content, long value, bool isCancelButton, bool isDefaultButton, TimeSpan timeout)
        {
            if (!isDefaultButton)
            {
                throw new ArgumentException("A timed button must be the default button.", nameof(isDefaultButton));
            }
            messageBox.Timeout = timeout;
            messageBox.AddButton(content, value, isDefaultButton, isCancelButton);
        }

        /// <summary>
        /// Marks the message as a warning: the box has no icon of its own, so the warning
        /// (exclamation) sound that goes with that icon is played.
        /// </summary>
        public static void SetIconToExclamation(this RsMessageBox messageBox)
        {
            SystemSounds.Exclamation.Play();
        }
    }
}
