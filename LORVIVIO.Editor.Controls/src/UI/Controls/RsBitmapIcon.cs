using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a image element that must live within a icon presenter.
    /// This element allows the image that is displayed to be specified through the
    /// <see cref="UriSource"/> property.
    /// See the <see cref="AllowThemeInversionProperty"/> property
    /// for more information about how theme inversion can be controlled.
    /// </summary>
    public class RsBitmapIcon : RsIconElement
    {
        #region Properties
        /// <summary>
        /// Define the <see cref="AllowThemeInversionProperty" /> field.
        /// </summary>
        public static readonly DependencyProperty AllowThemeInversionProperty;

        /// <summary>
        /// Define the <see cref="UriSource" /> field.
        /// </summary>
        public static readonly DependencyProperty UriSourceProperty;

        /// <summary>
        /// The private field containing the value controlling whether theme inversion is
        /// allowed or not.
        /// </summary>
        private static readonly DependencyProperty<RsBitmapIcon, bool> _allowThemeInversion;

        /// <summary>
        /// The private field used for the <see cref="UriSource" /> property.
        /// </summary>
        private static readonly DependencyProperty<RsBitmapIcon, Uri> _uriSource;
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsBitmapIcon"/> class.
        /// </summary>
        static RsBitmapIcon()
        {
            // Defaults to true, so inversion is allowed unless it is turned off.
            DependencyPropertyInitialiseExtensions.Initialise<RsBitmapIcon, bool>(
                ref _allowThemeInversion,
                "AllowThemeInversion",
                true,
                new PropertyChangedDelegate(OnAllowThemeInversionChanged));
            AllowThemeInversionProperty = _allowThemeInversion.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsBitmapIcon, Uri>(
                ref _uriSource,
                "UriSource",
                new PropertyChangedDelegate(OnUriSourceChanged));
            UriSourceProperty = _uriSource.Property;
        }

        public RsBitmapIcon()
        {
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether theme inversion is allowed for bitmap
        /// source that supports it.
        /// </summary>
        public bool AllowThemeInversion
        {
            get { return _allowThemeInversion.GetValue(this); }
            set { _allowThemeInversion.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="ImageSource" /> object to use when presenting, as
        /// a <see cref="Uri" /> object.
        /// </summary>
        public Uri UriSource
        {
            get { return _uriSource.GetValue(this); }
            set { _uriSource.SetValue(this, value); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Gets the appropriate icon resource for this icon element to display.
        /// </summary>
        /// <param name="theme">
        /// The current theme use by the application.
        /// </param>
        /// <param name="size">
        /// The currently preferred size the icon should be.
        /// </param>
        /// <returns>
        /// The icon resource that should present the icon element, or null if this
        /// element shouldn't be presented anymore.
        /// </returns>
        protected override IconResource GetResource(BaseTheme theme, int size)
        {
            // A null UriSource gives no resource, which the return documentation describes as the
            // element no longer being presented.
            if (UriSource != null)
            {
                // A new resource is built from the URI on every request. Changing UriSource
                // invalidates the resources so that they are requested again.
                return new UriIconResource(UriSource);
            }

            return null;
        }

        /// <summary>
        /// Determines whether theme inversion is allowed for this icon element.
        /// </summary>
        /// <returns>
        /// True if theme inversion is allowed for this icon element; otherwise, false.
        /// </returns>
        protected override bool IsThemeInversionAllowed()
        {
            return AllowThemeInversion;
        }

        /// <summary>
        /// Called whenever the <see cref="AllowThemeInversionProperty" /> dependency
        /// property changes.
        /// </summary>
        /// <param name="source">
        /// The dependency object whose value has changed.
        /// </param>
        private static void OnAllowThemeInversionChanged(DependencyObject source)
        {
            ((RsBitmapIcon)source).OnThemeInversionAllowedChanged();
        }

        /// <summary>
        /// Called whenever the <see cref="UriSource" /> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The dependency object whose value has changed.
        /// </param>
        private static void OnUriSourceChanged(DependencyObject source)
        {
            ((RsBitmapIcon)source).InvalidateIconResources();
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.RsBitmapIcon {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
