using System;
using System.ComponentModel;
using System.Reflection;
using LORVIVIO.Base.Attributes;

namespace LORVIVIO.Editor.Controls.Customisation
{
    /// <summary>
    /// Represents the command item display style in a format designed for data
    /// binding.
    /// </summary>
    public class CustomCommandStyle
    {
        #region Fields
        /// <summary>
        /// The private display name for the target command display style.
        /// </summary>
        private String _displayName;

        /// <summary>
        /// The private command item display style object this object wraps.
        /// </summary>
        private CommandItemDisplayStyle _style;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomCommandStyle"/>
        /// class.
        /// </summary>
        /// <param name="style">
        /// The command item display style this object wraps.
        /// </param>
        public CustomCommandStyle(CommandItemDisplayStyle style)
        {
            _style = style;
            Type type = typeof(CommandItemDisplayStyle);
            // This looks up the enum member by name to read its attributes. A value that is not a
            // named member (for example a cast integer or a combination of flags) gives a null
            // name, and GetField then throws.
            FieldInfo info = type.GetField(Enum.GetName(type, style));
            Type displayAttType = typeof(FieldDisplayNameAttribute);
            // The lookup asks for FieldDisplayNameAttribute but the cast below is to
            // DisplayNameAttribute, so this only works while the first derives from the second.
            Attribute attribute = Attribute.GetCustomAttribute(info, displayAttType);
            // A member without the attribute makes the cast yield null, and reading DisplayName
            // from it throws a NullReferenceException. Every style member therefore needs a
            // display name.
            _displayName = ((DisplayNameAttribute)attribute).DisplayName;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the display name for the target command display style.
        /// </summary>
        public String DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// Gets the command item display style object this object wraps.
        /// </summary>
        public CommandItemDisplayStyle Style
        {
            get { return _style; }
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Customisation.CustomCommandStyle {Class}
}
