using System;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents an element that displays an icon based on a specified element.
    /// </summary>
    /// <typeparam name="T">
    /// The type of enumeration to display the icon for.
    /// </typeparam>
    public abstract class RsSetIcon<T> : RsIconElement
        where T : Enum
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty;

        /// <summary>
        /// The private reference to the <see cref="EnumIconResources{T}"/> instance that acts as
        /// the backing resource for the inheriting instances.
        /// </summary>
        private static readonly EnumIconResources<T> _resources;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="Value"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSetIcon<T>, T> _value;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsSetIcon{T}"/> class.
        /// </summary>
        static RsSetIcon()
        {
            // The change callback is registered with the property so any new Value, from binding,
            // style or code, drops the cached icon resources.
            _value.Initialise(nameof(Value), OnSetEnumValueChanged);
            ValueProperty = _value.Property;
            // One resource table is shared by every instance of the same closed generic type,
            // because static fields exist once per T.
            _resources = new EnumIconResources<T>();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsSetIcon{T}"/> class.
        /// </summary>
        protected RsSetIcon()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the value that is used to retrieve the appropriate icon from the
        /// collection.
        /// </summary>
        public T Value
        {
            get { return _value.GetValue(this); }
            set { _value.SetValue(this, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Gets the icon resource that this instance will display.
        /// </summary>
        /// <param name="theme">
        /// The currently active theme for the application. This value changes which image asset to
        /// display for applications that are dependent on a theme.
        /// </param>
        /// <param name="size">
        /// The width and height of the icon that to get the resource for.
        /// </param>
        /// <returns>
        /// The icon resource that this instance will display.
        /// </returns>
        protected sealed override IconResource GetResource(BaseTheme theme, int size)
        {
            // An unset Value still reads as the enum's default, usually its zero member, so
            // without this check an unset element would show that member's icon instead of none.
            if (IsIconSet())
            {
                // The lookup depends on the theme and size as well as Value, so a theme or size
                // change alone can pick a different asset.
                return _resources.GetResource(this.Value, theme, size);
            }

            // Null means no icon is shown.
            return null;
        }

        /// <summary>
        /// Determines whether the theme of the icon resource needs to be inverted.
        /// </summary>
        /// <returns>
        /// True if the theme of the icon resource needs to be inverted.
        /// </returns>
        protected sealed override bool IsThemeInversionAllowed()
        {
            // Inversion is only considered once a value has been set; an unset element never asks
            // to invert.
            return IsIconSet() && _resources.IsThemeInversionAllowed(this.Value);
        }

        /// <summary>
        /// Called when the <see cref="Value"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="System.Windows.DependencyObject"/> whose
        /// <see cref="Value"/> property changed.
        /// </param>
        private static void OnSetEnumValueChanged(System.Windows.DependencyObject source)
        {
            ((RsSetIcon<T>)source).InvalidateIconResources();
        }

        /// <summary>
        /// Determines whether the value of the <see cref="Value"/> property
        /// has been set for this instance.
        /// </summary>
        /// <returns>
        /// True if the value has been set; otherwise, false.
        /// </returns>
        private bool IsIconSet()
        {
            // The value counts as set when anything other than the metadata default supplies it,
            // including a style, binding or local value. Setting it explicitly to the default
            // member still counts as set.
            return
                System.Windows.DependencyPropertyHelper.GetValueSource(this, ValueProperty).BaseValueSource !=
                System.Windows.BaseValueSource.Default;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsSetIcon{T} {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
