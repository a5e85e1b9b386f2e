using System;
using System.Windows;

namespace LORVIVIO.Editor.Dialog
{
    /// <summary>
    /// Provides a implementation of the <see cref="IDialogFactory"/> that uses the <see cref="Activator"/>
    /// class to create the dialogs.
    /// </summary>
    public class ActivatorBasedDialogFactory : IDialogFactory
    {
        /// <summary>
        /// Create an instance of the given <see cref="Window"/> type.
        /// </summary>
        /// <param name="dialogType"></param>
        /// <returns></returns>
        public Window Create(Type dialogType)
        {
            // The type must be a Window with a public parameterless constructor, or creation or
            // the cast throws.
            return (Window)Activator.CreateInstance(dialogType);
        }
    }
}
