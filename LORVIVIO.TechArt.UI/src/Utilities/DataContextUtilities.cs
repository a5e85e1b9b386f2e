using System;
using System.Windows;

namespace LORVIVIO.TechArt.UI.Utilities
{
    /// <summary>
    /// Contains common utility methods for extracting information from a sender data context.
    /// </summary>
    public static class DataContextUtilities
    {
        #region Methods

        /// <summary>
        /// Extracts the given type from the senders data context.
        /// </summary>
        /// <typeparam name="T">
        /// The type to find in the senders data context.
        /// </typeparam>
        /// <param name="targetObject">
        /// The sender, in this case expected to be a FrameworkElement.
        /// </param>
        /// <returns>
        /// The given type from the senders data context.
        /// </returns>
        /// <exception cref="InvalidCastException">
        /// A exception that is thrown when the sender or its data context does not contain an object
        /// with the given type.
        /// </exception>
        public static T Extract<T>(object targetObject)
            where T : class
        {
            if (targetObject is FrameworkElement element)
            {
                if (element.DataContext is T context)
                {
                    // Returns the same object as the pattern variable. A null DataContext fails
                    // the pattern and goes to the throw.
                    return element.DataContext as T;
                }
                else
                {
                    string message = string.Format(
                        "DataContext is null or not of the requested type. Got {0}, expected {1}",
                        element.DataContext,
                        typeof(T));
                    throw new InvalidCastException(message);
                }
            }
            else
            {
                throw new InvalidCastException("Passed object is not a FrameworkElement so the DataContext cannot be extracted");
            }
        }
        #endregion Methods
    }
}
