using System;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// Checks on method arguments.
    /// </summary>
    public static class VerificationExtensions
    {
        #region Public Static Methods
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> when the value is null.
        /// </summary>
        /// <param name="value">
        /// The argument to check.
        /// </param>
        /// <param name="parameterName">
        /// The name of the argument.
        /// </param>
        public static void VerifyNotNull<T>(this T value, String parameterName) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }
        #endregion // Public Static Methods
    } // LORVIVIO.Base.Extensions.VerificationExtensions
} // LORVIVIO.Base.Extensions
