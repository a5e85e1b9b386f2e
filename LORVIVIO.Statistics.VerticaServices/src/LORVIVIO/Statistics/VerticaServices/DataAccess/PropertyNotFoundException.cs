using System;

using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.VerticaServices.DataAccess
{

    #region Report Exceptions

    /// <summary>
    /// Exception that represents a failure to find a property for a column
    /// in the result set of a query.
    /// </summary>
    internal class PropertyNotFoundException : Exception
    {
        #region Properties

        /// <summary>
        /// Type the property was searched for in.
        /// </summary>
        public Type TargetType
        {
            get { return c_targetType; }
        }
        /// <summary>
        /// Set once by the constructor; the exception exposes it so callers can see which type was
        /// searched without parsing the message text.
        /// </summary>
        private readonly Type c_targetType;

        /// <summary>
        /// Name of the property that could not be found.
        /// </summary>
        public string PropertyName
        {
            get { return c_propertyName; }
        }
        private readonly string c_propertyName;

        #endregion Properties

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="PropertyNotFoundException"/> class.
        /// </summary>
        /// <param name="targetType">Type the property was searched for in.</param>
        /// <param name="propertyName">Name of the missing property.</param>
        public PropertyNotFoundException(Type targetType, String propertyName)
            : base(String.Format("Could not find property '{0}' in class '{1}'", propertyName, targetType))
        {
            // Both values are also folded into the message by the base constructor, so the message
            // and these properties always agree.
            c_targetType = targetType;
            c_propertyName = propertyName;
        }

        #endregion Constructor(s)
    } // PropertyNotFoundException

    #endregion Report Exceptions
} // LORVIVIO.Statistics.VerticaServices.DataAccess
