using System;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents an icon source that has a specified value that is used to determine the
    /// appropriate resource to display.
    /// </summary>
    /// <typeparam name="T">
    /// The type of enumeration to display the icon for.
    /// </typeparam>
    public abstract class SetIconSource<T> : IconSource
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
        private static readonly DependencyProperty<SetIconSource<T>, T> _value;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="SetIconSource{T}"/> class.
        /// </summary>
        static SetIconSource()
        {
            // The change callback is registered with the property so any new Value drops the
            // cached icon resources.
            _value.Initialise(nameof(Value), OnValueChanged);
            ValueProperty = _value.Property;
            // One resource table is shared by every source of the same closed generic type,
            // because static fields exist once per T.
            _resources = new EnumIconResources<T>();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SetIconSource{T}"/> class.
        /// </summary>
        protected SetIconSource()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SetIconSource{T}"/> class.
        /// </summary>
        /// <param name="value">
        /// The value to initialise the <see cref="Value"/> property with.
        /// </param>
        protected SetIconSource(T value)
        {
            // A value given to the constructor is a local value, so IsIconSet is true even when it
            // equals the enum default.
            this.Value = value;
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
        /// Gets the image source to use with respect to the specified theme.
        /// </summary>
        /// <param name="theme">
        /// The theme to get the icon source in respect to.
        /// </param>
        /// <param name="size">
        /// The width and height of the image/icon that to get the source for.
        /// </param>
        /// <returns>
        /// The image source to use for the specified theme.
        /// </returns>
        public override IconResource GetIconResource(BaseTheme theme, int size)
        {
            // An unset Value still reads as the enum's default member, so this check stops an
            // unset source from resolving that member's icon.
            if (IsIconSet())
            {
                return _resources.GetResource(this.Value, theme, size);
            }

            // Null means no icon is available.
            return null;
        }

        /// <summary>
        /// Determines whether the theme of the icon resource needs to be inverted.
        /// </summary>
        /// <returns>
        /// True if the theme of the icon resource needs to be inverted.
        /// </returns>
        public override bool IsThemeInversionAllowed()
        {
            // Inversion is never allowed while no value has been set.
            return IsIconSet() && _resources.IsThemeInversionAllowed(this.Value);
        }

        /// <summary>
        /// Called when the <see cref="Value"/> property has changed.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="System.Windows.DependencyObject"/> whose
        /// <see cref="Value"/> property changed.
        /// </param>
        private static void OnValueChanged(System.Windows.DependencyObject source)
        {
            ((SetIconSource<T>)source).InvalidateIconResources();
        }

        /// <summary>
        /// Determines whether the value of the <see cref="Value"/> property
        /// has been set for this icon.
        /// </summary>
        /// <returns>
        /// True if the value has been set; otherwise, false.
        /// </returns>
        private bool IsIconSet()
        {
            // The value counts as set when anything other than the metadata default supplies it,
            // including setting it explicitly to the default member.
            return
                System.Windows.DependencyPropertyHelper.GetValueSource(this, ValueProperty).BaseValueSource !=
                System.Windows.BaseValueSource.Default;
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.SetIconSource{T} {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
