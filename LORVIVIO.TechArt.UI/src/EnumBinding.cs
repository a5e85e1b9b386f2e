using System;
using System.Windows.Markup;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Gives access to the available values for a given enum type.
    /// </summary>
    public class EnumBinding : MarkupExtension
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="EnumType"/> property.
        /// </summary>
        private Type _enumType;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the type of the enum that we want to access the values of.
        /// </summary>
        public Type EnumType
        {
            get { return _enumType; }

            set
            {
                // Setting the same type again does nothing, including null to null.
                if (value == _enumType)
                {
                    return;
                }

                // Null is accepted here but rejected later by ProvideValue.
                if (value != null)
                {
                    // A nullable enum such as MyEnum? is accepted by checking its underlying type.
                    Type type = Nullable.GetUnderlyingType(value) ?? value;
                    if (type.IsEnum == false)
                    {
                        throw new ArgumentException("Type must be for an Enum.");
                    }
                }

                _enumType = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumBinding"/>
        /// </summary>
        /// <param name="enumType">
        /// The type of the enum that we want to access the values of.
        /// </param>
        public EnumBinding(Type enumType)
        {
            this.EnumType = enumType;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates the return vale when this markup extension is applied.
        /// </summary>
        /// <param name="serviceProvider">
        /// A service provider helper that can provide services for the markup extension.
        /// </param>
        /// <returns>
        /// An object value that is set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (this._enumType == null)
            {
                throw new InvalidOperationException("The EnumType must be specified.");
            }

            Type actualEnumType = Nullable.GetUnderlyingType(this._enumType) ?? this._enumType;
            Array enumValues = Enum.GetValues(actualEnumType);
            // For a plain enum the values are returned as they are.
            if (actualEnumType == this._enumType)
            {
                return enumValues;
            }

            // For a nullable enum the array is one longer and starts with an empty slot; for three
            // members the result has length 4 and values at indexes 1 to 3. That first slot holds
            // null, because the array's element type is object.
            Array valuesWithNull = Array.CreateInstance(typeof(object), enumValues.Length + 1);
            enumValues.CopyTo(valuesWithNull, 1);
            return valuesWithNull;
        }
        #endregion
    } // EnumBinding
} // LORVIVIO.TechArt.UI
