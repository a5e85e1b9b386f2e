using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.Controls.Extensions
{
    public class EnumMarkupExtension : MarkupExtension
    {
        #region Fields
        private readonly Type _enumType;
        #endregion Fields

        #region Constructor(s)
        public EnumMarkupExtension()
            : base()
        {
        }

        public EnumMarkupExtension(Type enumType) : base()
        {
            if (enumType == null)
            {
                throw new ArgumentNullException("enumType", "EnumMarkupExtension requires an enum type.");
            }

            if (!enumType.IsEnum)
            {
                throw new ArgumentException("Type used in EnumMarkupExtension is not an enum.");
            }

            this._enumType = enumType;
        }
        #endregion Constructor(s)

        #region Overridden Methods
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (this._enumType == null)
            {
                throw new InvalidOperationException("The enumType must be specified.");
            }

            // A nullable enum type is reduced to its underlying enum to list its values.
            Type actualEnumType = Nullable.GetUnderlyingType(this._enumType) ?? this._enumType;

            // Values marked Browsable(false) are left out; values with no attribute are kept.
            Array enumCases =
                Enum.GetValues(actualEnumType).Cast<Enum>().Where(
                    e => e.GetAttributeOfType<System.ComponentModel.BrowsableAttribute>()?.Browsable ?? true).ToArray();

            if (actualEnumType == this._enumType)
            {
                return enumCases;
            }

            // For a nullable enum, slot 0 is left null and the listed values follow from slot 1,
            // so the list is one longer.
            Array variations = Array.CreateInstance(typeof(object), enumCases.Length + 1);
            enumCases.CopyTo(variations, 1);

            return variations;
        }
        #endregion Overridden Methods
    }
}
