using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;
using LORVIVIO.Editor.UI.Shell.Theming;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a base class for the different icon controls available.
    /// </summary>
    [TypeConverter(typeof(IconElementConverter))]
    public abstract class RsIconElement : FrameworkElement
    {
        /// <summary>
        /// Identifies the
        /// <see cref="RsIconElement.EmbeddedIconPlacementProperty"/>
        /// dependency property.
        /// </summary>
        
        public static readonly DependencyProperty EmbeddedIconPlacementProperty;

        /// <summary>
        /// Identifies the <see cref="RsIconElement.EmbeddedIconProperty"/> dependency
        /// property.
        /// </summary>
        
        public static readonly DependencyProperty EmbeddedIconProperty;

        /// <summary>
        /// Identifies the <see cref="RsIconElement.EmbeddedIconSizeProperty"/>
        /// dependency property.
        /// </summary>
        
        public static readonly DependencyProperty EmbeddedIconSizeProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="RsIconElement.EmbeddedIconTemplateProperty"/>
        /// dependency property.
        /// </summary>
        
        public static readonly DependencyProperty EmbeddedIconTemplateProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="RsIconElement.EmbeddedIconTemplateSelectorProperty"/>
        /// dependency property.
        /// </summary>
        
        public static readonly DependencyProperty EmbeddedIconTemplateSelectorProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="RsIconElement.OverlaysProperty"/> dependency property.
        /// </summary>
        
        public static readonly DependencyProperty OverlaysProperty;

        /// <summary>
        /// Identifies the <see cref="RsIconElement.SizeProperty"/> dependency
        /// property.
        /// </summary>
        
        public static readonly DependencyProperty SizeProperty;

        /// <summary>
        /// Identifies the <see cref="RsIconElement.EmbeddedIconProperty"/> dependency
        /// property.
        /// </summary>
        
        private static readonly DependencyProperty<
            FrameworkElement, RsIconElement> _embeddedIcon;

        /// <summary>
        /// Identifies the
        /// <see cref="RsIconElement.EmbeddedIconPlacementProperty"/>
        /// dependency property.
        /// </summary>
        
        private static readonly DependencyProperty<
            FrameworkElement, RsIconTemplatePlacement> _embeddedIconPlacement;

        /// <summary>
        /// Identifies the
        /// <see cref="RsIconElement.EmbeddedIconSizeProperty"/> dependency
        /// property.
        /// </summary>
        
        private static readonly DependencyProperty<FrameworkElement,
            int> _embeddedIconSize;

        /// <summary>
        /// Identifies the
        /// <see cref="RsIconElement.EmbeddedIconTemplateProperty"/>
        /// dependency property.
        /// </summary>
        
        private static readonly DependencyProperty<FrameworkElement,
            IconTemplate> _embeddedIconTemplate;

        /// <summary>
        /// Identifies the
        /// <see cref="RsIconElement.EmbeddedIconTemplateSelectorProperty"/>
        /// dependency property.
        /// </summary>
        
        private static readonly DependencyProperty<FrameworkElement,
            IconTemplateSelector> _embeddedIconTemplateSelector;

        /// <summary>
        /// Identifies the
        /// <see cref="RsIconElement.IconStore"/> property.
        /// </summary>
        private static readonly IconStore _iconStore;

        /// <summary>
        /// Identifies the <see cref="RsIconElement.OverlaysProperty"/> dependency
        /// property.
        /// </summary>
        
        private static readonly DependencyProperty<RsIconElement,
            IconOverlayCollection> _overlays;

        /// <summary>
        /// Identifies the <see cref="RsIconElement.SizeProperty"/> dependency
        /// property.
        /// </summary>
        
        private static readonly DependencyProperty<RsIconElement, int> _size;

        /// <summary>
        /// The current set of resources that have been found and are attempting to
        /// be loaded.
        /// </summary>
        
        private IconResource[] _currentResources;

        /// <summary>
        /// The currently loaded frames for this icon. This field is <c>null</c> if
        /// the loading task is currently running.
        /// </summary>
        
        private IconFrame[] _frames;

        /// <summary>
        /// The loading task for this icon.
        /// </summary>
        
        private IconLoadAsyncWrapper _loadingTask;

        /// <summary>
        /// A flag indicating whether we are resolving the render size.
        /// </summary>
        
        private bool _resolvingRenderSize;

        /// <summary>
        /// Initialises static members of the <see cref="RsIconElement"/> class.
        /// </summary>
        
        static RsIconElement()
        {
            // One store is shared by every icon element, so all instances load frames through the
            // same cache.
            _iconStore = new IconStore();
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _embeddedIcon,
                "Icon",
                PropertyOptions.AffectsRender | PropertyOptions.Attached);
            // Each public identifier is copied from its typed wrapper right after initialisation;
            // the wrapper and the public field must refer to the same registration.
            EmbeddedIconProperty = _embeddedIcon.Property;
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _embeddedIconPlacement,
                "IconPlacement",
                PropertyOptions.Attached);
            EmbeddedIconPlacementProperty = _embeddedIconPlacement.Property;
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _embeddedIconSize,
                "IconSize",
                16,
                PropertyOptions.Attached);
            EmbeddedIconSizeProperty = _embeddedIconSize.Property;
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _embeddedIconTemplate,
                "IconTemplate",
                PropertyOptions.Attached);
            EmbeddedIconTemplateProperty = _embeddedIconTemplate.Property;
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _embeddedIconTemplateSelector,
                "IconTemplateSelector",
                PropertyOptions.Attached);
            EmbeddedIconTemplateSelectorProperty =
                _embeddedIconTemplateSelector.Property;
            // Overlays has no default collection; each instance supplies its own in the
            // constructor, so a shared mutable default is never created.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _overlays,
                "Overlays",
                null,
                new PropertyChangedDelegate<IconOverlayCollection>(
                    OnOverlaysCollectionChanged));
            OverlaysProperty = _overlays.Property;
            // Size defaults to 16, matching the Width and Height defaults below, so a fresh
            // element starts consistent without any change callback firing.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _size,
                "Size",
                16,
                new PropertyChangedDelegate<int>(OnSizeChanged),
                PropertyOptions.AffectsMeasure);
            SizeProperty = _size.Property;
            // Width and Height are coerced to whole numbers and pushed into Size, which keeps the
            // square icon, its layout box and the loaded frame size in step.
            FrameworkElement.WidthProperty
                            .OverrideMetadata<RsIconElement, double>(
                                16.0,
                                OnDimensionChanged,
                                CoerceDimension);
            FrameworkElement.HeightProperty
                            .OverrideMetadata<RsIconElement, double>(
                                16.0,
                                OnDimensionChanged,
                                CoerceDimension);
            // Clipping keeps drawn frames and overlays inside the icon's square even if a frame is
            // larger than the box.
            UIElement.ClipToBoundsProperty.OverrideMetadata<RsIconElement, bool>(
                true);
            UIElement.IsEnabledProperty.OverrideMetadata<RsIconElement, bool>(
                OnIsEnabledChanged);
            // The theme background decides the light or dark resource and, when inversion is
            // allowed, the colour the frames are adapted to, so changes must reload.
            AttachedThemeProperties.ThemeBackgroundProperty
                                   .OverrideMetadata<RsIconElement, Color>(
                                       OnThemeBackgroundChanged);
            // Tooltip coercion replaces a null tooltip, so the element always has tooltip content.
            FrameworkElement.ToolTipProperty.OverrideMetadata<RsIconElement, object>(
                CoerceToolTip);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsIconElement"/> class.
        /// </summary>
        
        public RsIconElement()
        {
            // The default collection is subscribed by hand because SetCurrentValue below may not
            // raise the Overlays change callback for the initial value.
            IconOverlayCollection overlays = new IconOverlayCollection();
            overlays.Invalidated += OnOverlaysInvalidated;
            this.SetCurrentValue(OverlaysProperty, overlays);

            // Render requests are routed through this event so OnRender can start an async load
            // without being async itself.
            this.RenderRequested += this.OnRenderRequested;

            // Tooltips still show while the icon is disabled, where the greyed frames are in use.
            ToolTipService.SetShowOnDisabled(this, true);
        }

        /// <summary>
        /// An attached event that has been raised as a result of one of the attached
        /// properties being changed, specifying that the icon needs rendering again.
        /// </summary>
        private event EventHandler RenderRequested;

        /// <summary>
        /// Gets the store that this icon is loading from.
        /// </summary>
        
        public IconStore IconStore => _iconStore;

        /// <summary>
        /// Gets or sets the overlays that have been applied to this icon.
        /// </summary>
        
        public IconOverlayCollection Overlays
        {
            get { return _overlays.GetValue(this); }
            set { _overlays.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the size that this icon is being displayed in.
        /// </summary>
        
        public int Size
        {
            get { return _size.GetValue(this); }
            set { _size.SetValue(this, value); }
        }

        /// <summary>
        /// Returns the resolved icon element for the <see cref="EmbeddedIconProperty"/>.
        /// </summary>
        public static RsIconElement CoerceEmbeddedIcon(
            FrameworkElement owner,
            RsIconElement baseValue)
        {
            // An explicitly set icon wins; templates are only consulted when no icon is set.
            if (baseValue != null)
            {
                return baseValue;
            }

            IconTemplate template = GetEmbeddedIconTemplate(owner);
            if (template == null)
            {
                IconTemplateSelector selector =
                    GetEmbeddedIconTemplateSelector(owner);
                // The selector is a fallback used only when no template is set; a null selector
                // leaves the template null.
                template = selector?.SelectTemplate(owner);
            }

            if (template == null)
            {
                // No template means no icon, so null is returned unchanged.
                return baseValue;
            }

            // The template content must be an RsIconElement; any other root type throws here.
            return (RsIconElement)template.LoadContent();
        }

        /// <summary>
        /// Called when the <see cref="EmbeddedIconProperty"/> changes.
        /// </summary>
        public static void OnEmbeddedIconChanged(
            FrameworkElement owner,
            RsIconElement icon)
        {
            // The size is only pushed when the owner set one explicitly; otherwise the icon keeps
            // its own Size, which defaults to 16.
            if (icon != null &&
                !EmbeddedIconSizeProperty.HasDefaultSource(owner))
            {
                icon.SetValue(SizeProperty, GetEmbeddedIconSize(owner));
            }

            RsIconTemplatePlacement attachedPlacement =
                GetAttachedPlacement(owner);
            if (attachedPlacement != null)
            {
                // Re-reading the property rather than using the argument gives the placement the
                // coerced value.
                attachedPlacement.Icon = GetEmbeddedIcon(owner);
            }
        }

        /// <summary>
        /// Called when the <see cref="EmbeddedIconSizeProperty"/> changes.
        /// </summary>
        public static void OnEmbeddedIconSizeChanged(
            FrameworkElement owner,
            int size)
        {
            RsIconElement icon = GetEmbeddedIcon(owner);
            if (icon != null)
            {
                // Returning to the default clears the icon's local Size instead of forcing 16, so
                // the icon's own default or inherited value applies again.
                if (EmbeddedIconSizeProperty.HasDefaultSource(owner))
                {
                    icon.ClearValue(SizeProperty);
                    return;
                }

                icon.SetValue(SizeProperty, size);
            }
        }

        /// <summary>
        /// Resolves the container object to the target container placement and sets
        /// it. Assumed to be a <see cref="RsIconTemplatePlacement"/> object.
        /// </summary>
        /// <param name="container">
        /// The container object to the resolved.
        /// </param>
        /// <param name="placement">
        /// The object to return.
        /// </param>
        public static void ResolvePlacementForEmbeddedIcon(
            FrameworkElement container,
            object placement)
        {
            // Non-placement objects are ignored after the old placement is detached, leaving the
            // previous placement in the property.
            SetAttachedPlacement(container, placement);
        }

        /// <summary>
        /// Gets the icon resource for this icon based on the specified theme and size.
        /// </summary>
        /// <param name="theme">
        /// The theme for which to get the icon resource.
        /// </param>
        /// <param name="size">
        /// The size for which to get the icon resource.
        /// </param>
        /// <returns>
        /// The icon resource for the specified parameters.
        /// </returns>
        protected abstract IconResource GetResource(BaseTheme theme, int size);

        /// <summary>
        /// Returns a value indicating whether theme inversion is allowed for this icon.
        /// </summary>
        /// <returns>
        /// A value indicating whether theme inversion is allowed.
        /// </returns>
        protected abstract bool IsThemeInversionAllowed();

        /// <summary>
        /// Returns a processed version of <paramref name="baseValue"/>.
        /// This default implementation rounds the value of the size if its not NaN.
        /// </summary>
        /// <param name="baseValue">
        /// The unprocessed value. This value can be NaN.
        /// </param>
        /// <returns>
        /// A processed version of <paramref name="baseValue"/>.
        /// </returns>
        
        protected virtual double CoerceDimension(double baseValue)
        {
            // NaN (Auto) becomes the 16 pixel default, so the icon never sizes to content.
            if (DoubleUtil.IsNaN(baseValue))
            {
                return 16.0;
            }

            // Floors to whole pixels, for example 23.7 becomes 23, so Size set from the dimension
            // is an integer with no rounding surprise.
            return (int)Math.Floor(baseValue);
        }

        /// <summary>
        /// Invalidates the current set of icon resources resolving a new set if anything
        /// such as the icon variables have changed.
        /// </summary>
        protected void InvalidateIconResources()
        {
            // Frames are only thrown away when the resolved resource set actually differs,
            // avoiding needless reloads.
            if (this.ResolveIconResources())
            {
                this.InvalidateResources();
            }
        }

        /// <summary>
        /// Called when a property on an ancestor element that might change the DPI
        /// used by this element is changed.
        /// </summary>
        /// <param name="oldDpi">
        /// The DPI value for this element before the change.
        /// </param>
        /// <param name="newDpi">
        /// The DPI value for this element after the change.
        /// </param>
        
        protected sealed override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            // Sealed so the DPI-driven size notification always runs; the size itself is unchanged
            // but the loaded pixel size depends on DPI scale.
            this.OnSizeChanged(this.Size, newDpi.DpiScaleX, true);
            this.InvalidateResources();
            base.OnDpiChanged(oldDpi, newDpi);
        }

        /// <summary>
        /// Responds to the <see cref="FrameworkElement.Render(DrawingContext)"/>
        /// method being called on this object during the Pre-Render phase.
        /// </summary>
        /// <param name="dc">
        /// The drawing context to which this request to render is being dispatched.
        /// </param>
        
        protected override void OnRender(DrawingContext dc)
        {
            // With no resources there is nothing to draw and no load is started.
            if (_currentResources == null || _currentResources.Length == 0)
            {
                return;
            }

            // Null frames mean either a load is running or none has started; only a non-null array
            // is ready to draw.
            if (_frames != null)
            {
                // No work to do, simply render.
                this.Render(dc);
                return;
            }

            // If we don't have a loading task we need to start it.
            if (_loadingTask == null)
            {
                // By calling this we will either submit a new task to the icon
                // store to load the loading task.
                this.RenderRequested.Invoke(this, EventArgs.Empty);

                // If the loading task was resolved immediately above the icon store
                // will have returned the value right away. Check if this has happened
                // by checking for null before we render.
                if (_frames != null)
                {
                    this.Render(dc);
                }
            }
        }

        /// <summary>
        /// Responds to changes to the <see cref="SizeProperty"/>.
        /// </summary>
        /// <param name="size">
        /// The new icon size.
        /// </param>
        /// <param name="dpiScale">
        /// The DPI scale to use when rendering.
        /// </param>
        /// <param name="dpiChanged">
        /// If the DPI scale has changed.
        /// </param>
        protected virtual void OnSizeChanged(int size, double dpiScale, bool dpiChanged)
        {
        }

        /// <summary>
        /// Responds to the variables that specify if the icon should be allowed to
        /// invert itself when rendered using a green screen.
        /// </summary>
        
        protected void OnThemeInversionAllowedChanged()
        {
            this.OnParameterVariableChanged();
        }

        /// <summary>
        /// Returns a processed version of the dimension (for example width and height by
        /// calling the <see cref="CoerceDimension(double)"/> method.
        /// </summary>
        /// <param name="source">
        /// Dependency object for which the value should be processed. This is the
        /// <see cref="RsIconElement"/> instance.
        /// </param>
        /// <param name="baseValue">
        /// The unprocessed value. This value can be NaN.
        /// </param>
        /// <returns>
        /// A processed version of <paramref name="baseValue"/>.
        /// </returns>
        
        private static double CoerceDimension(DependencyObject source, double baseValue)
        {
            RsIconElement icon = (RsIconElement)source;
            return icon.CoerceDimension(baseValue);
        }

        /// <summary>
        /// Returns a processed version of the
        /// <see cref="FrameworkElement.ToolTipProperty"/>.
        /// </summary>
        /// <param name="source">
        /// Dependency object for which the value should be processed. This is the
        /// <see cref="RsIconElement"/> instance.
        /// </param>
        /// <param name="baseValue">
        /// The unprocessed value.
        /// </param>
        /// <returns>
        /// A processed version of <paramref name="baseValue"/>.
        /// </returns>
        
        private static object CoerceToolTip(DependencyObject source, object baseValue)
        {
            RsIconElement icon = (RsIconElement)source;
            return icon.CoerceToolTip(baseValue);
        }

        /// <summary>
        /// Returns the
        /// <see cref="RsIconElement.EmbeddedIconPlacementProperty"/>
        /// attached property from
        /// <paramref name="element"/>.
        /// </summary>
        /// <param name="element">
        /// The element from which to get the
        /// <see cref="RsIconElement.EmbeddedIconPlacementProperty"/>
        /// attached property.
        /// </param>
        /// <returns>
        /// The <see cref="RsIconElement.EmbeddedIconPlacementProperty"/>
        /// </returns>
        
        private static RsIconTemplatePlacement GetAttachedPlacement(
            FrameworkElement element)
        {
            return _embeddedIconPlacement.GetValue(element);
        }

        /// <summary>
        /// Returns the theme for a given colour based on its luminance.
        /// </summary>
        /// <param name="colour">
        /// The colour to return the theme for.
        /// </param>
        /// <returns>
        /// If the colour is dark [or black] it returns <see cref="BaseTheme.Dark"/>
        /// else it returns <see cref="BaseTheme.Light"/>.
        /// </returns>
        
        private static BaseTheme GetBaseTheme(Color colour)
        {
            // Squared channels weighted by perceived brightness; the square root compares against
            // mid-grey 127.5. White gives 255, black 0.
            double luminance =
                (0.299 * colour.R * colour.R) + (0.587 * colour.G * colour.G) +
                (0.114 * colour.B * colour.B);
            // Exactly mid-grey counts as light because the test is strictly less than.
            if (Math.Sqrt(luminance) < 127.5)
            {
                return BaseTheme.Dark;
            }

            return BaseTheme.Light;
        }

        /// <summary>
        /// Returns the <see cref="EmbeddedIconProperty"/> attached property from
        /// <paramref name="element"/>.
        /// </summary>
        /// <param name="element">
        /// The element from which to get the
        /// <see cref="EmbeddedIconProperty"/> attached property.
        /// </param>
        /// <returns>
        /// The <see cref="EmbeddedIconProperty"/>
        /// </returns>
        
        private static RsIconElement GetEmbeddedIcon(FrameworkElement element)
        {
            return _embeddedIcon.GetValue(element);
        }

        /// <summary>
        /// Returns the <see cref="EmbeddedIconSizeProperty"/> attached property from
        /// <paramref name="element"/>.
        /// </summary>
        /// <param name="element">
        /// The element from which to get the <see cref="EmbeddedIconSizeProperty"/>
        /// attached property.
        /// </param>
        /// <returns>
        /// The <see cref="RsIconElement.EmbeddedIconSizeProperty"/>.
        /// </returns>
        
        private static int GetEmbeddedIconSize(FrameworkElement element)
        {
            return _embeddedIconSize.GetValue(element);
        }

        /// <summary>
        /// Returns the
        /// <see cref="RsIconElement.EmbeddedIconTemplateProperty"/> attached
        /// property from <paramref name="element"/>.
        /// </summary>
        /// <param name="element">
        /// The element from which to get the
        /// <see cref="RsIconElement.EmbeddedIconTemplateProperty"/> attached
        /// property.
        /// </param>
        /// <returns>
        /// The
        /// <see cref="RsIconElement.EmbeddedIconTemplateProperty"/>.
        /// </returns>
        
        private static IconTemplate GetEmbeddedIconTemplate(FrameworkElement element)
        {
            return _embeddedIconTemplate.GetValue(element);
        }

        /// <summary>
        /// Returns the
        /// <see cref="RsIconElement.EmbeddedIconTemplateSelectorProperty"/>
        /// attached property from <paramref name="element"/>.
        /// </summary>
        /// <param name="element">
        /// The element from which to get the
        /// <see cref="RsIconElement.EmbeddedIconTemplateSelectorProperty"/>
        /// attached property.
        /// </param>
        /// <returns>
        /// The
        /// <see cref="RsIconElement.EmbeddedIconTemplateSelectorProperty"/>.
        /// </returns>
        
        private static IconTemplateSelector GetEmbeddedIconTemplateSelector(
            FrameworkElement element)
        {
            return _embeddedIconTemplateSelector.GetValue(element);
        }

        /// <summary>
        /// Called when the icon changes and the associated size is invalid. Resolves
        /// the new
        /// size for the associated icon.
        /// </summary>
        /// <param name="source">
        /// The object on which the property was changed.
        /// </param>
        /// <param name="oldValue">
        /// The property's old value.
        /// </param>
        /// <param name="newValue">
        /// The property's new value.
        /// </param>
        private static void OnDimensionChanged(
            DependencyObject source,
            double oldValue,
            double newValue)
        {
            RsIconElement control = (RsIconElement)source;
            // When Size itself drives Width and Height, the flag stops the change echoing back
            // into Size.
            if (!control._resolvingRenderSize)
            {
                // Truncation is safe because coercion has already floored the value.
                control.Size = (int)newValue;
            }
        }

        /// <summary>
        /// Called when the <see cref="UIElement.IsEnabledProperty"/> changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the property was changed.
        /// </param>
        /// <param name="oldValue">
        /// The property's old value.
        /// </param>
        /// <param name="newValue">
        /// The property's new value.
        /// </param>
        private static void OnIsEnabledChanged(
            DependencyObject source,
            bool oldValue,
            bool newValue)
        {
            RsIconElement control = (RsIconElement)source;
            control.OnParameterVariableChanged();
        }

        /// <summary>
        /// Called when the <see cref="OverlaysProperty"/> changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the property was changed.
        /// </param>
        /// <param name="oldValue">
        /// The property's old value.
        /// </param>
        /// <param name="newValue">
        /// The property's new value.
        /// </param>
        private static void OnOverlaysCollectionChanged(
            DependencyObject source,
            IconOverlayCollection oldValue,
            IconOverlayCollection newValue)
        {
            RsIconElement image = (RsIconElement)source;
            image.OnOverlaysCollectionChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the <see cref="SizeProperty"/> changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the property was changed.
        /// </param>
        /// <param name="oldValue">
        /// The property's old value.
        /// </param>
        /// <param name="newValue">
        /// The property's new value.
        /// </param>
        private static void OnSizeChanged(
            DependencyObject source,
            int oldValue,
            int newValue)
        {
            RsIconElement control = (RsIconElement)source;
            // Width and Height are set before reloading so the layout box matches the new size.
            control.ResolveRenderSize(newValue);
            control.OnParameterVariableChanged();
            // Derived classes are told after the reload has been queued, with dpiChanged false to
            // distinguish from the DPI path.
            control.OnSizeChanged(newValue, control.GetDpiScale(), false);
        }

        /// <summary>
        /// Called when the <see cref="AttachedThemeProperties.ThemeBackgroundProperty"/>
        /// changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the property was changed.
        /// </param>
        /// <param name="oldValue">
        /// The property's old value.
        /// </param>
        /// <param name="newValue">
        /// The property's new value.
        /// </param>
        private static void OnThemeBackgroundChanged(
            DependencyObject source,
            Color oldValue,
            Color newValue)
        {
            RsIconElement control = (RsIconElement)source;
            control.OnThemeBackgroundChanged(oldValue, newValue);
        }

        /// <summary>
        /// Sets the
        /// <see cref="RsIconElement.EmbeddedIconPlacementProperty"/>
        /// attached property to <paramref name="placement"/>.
        /// </summary>
        /// <param name="element">
        /// The element on which to set the
        /// <see cref="RsIconElement.EmbeddedIconPlacementProperty"/>
        /// attached property.
        /// </param>
        /// <param name="placement">
        /// The value to set.
        /// </param>
        
        private static void SetAttachedPlacement(
            FrameworkElement element,
            object placement)
        {
            RsIconTemplatePlacement oldPlace = GetAttachedPlacement(element);
            if (oldPlace != null)
            {
                // The old placement is detached first so an icon is never shown in two placements
                // at once.
                oldPlace.Icon = null;
            }

            if (placement is RsIconTemplatePlacement newPlace)
            {
                _embeddedIconPlacement.SetValue(element, newPlace);
                // The new placement receives the current icon immediately rather than waiting for
                // the next icon change.
                newPlace.Icon = GetEmbeddedIcon(element);
            }
        }

        /// <summary>
        /// Returns a processed version of the <see cref="FrameworkElement.ToolTipProperty"/>
        /// property.
        /// </summary>
        /// <param name="baseValue">
        /// The unprocessed value.
        /// </param>
        /// <returns>
        /// A processed version of <paramref name="baseValue"/>.
        /// </returns>
        
        private object CoerceToolTip(object baseValue)
        {
            if (baseValue == null)
            {
                return "The icon has loaded successfully";
            }

            return baseValue;
        }

        /// <summary>
        /// Creates the icon parameters based on the current state of this icon.
        /// </summary>
        /// <returns>
        /// The created icon parameters.
        /// </returns>
        
        private IconParameters CreateIconParameters()
        {
            int size = CreateIconParameterSize();
            bool enabled = this.IsEnabled;
            IconThemeBackground themeBackground = IconThemeBackground.Transparent;
            // Without inversion the background is reported as transparent, so frames are not
            // adapted to the background colour.
            if (this.IsThemeInversionAllowed())
            {
                themeBackground = this.GetThemeBackground();
            }

            return new IconParameters(size, themeBackground, enabled);
        }

        /// <summary>
        /// Creates the size that is to be used when creating the icon parameters.
        /// </summary>
        /// <returns>
        /// The dpi scaled size that this icon should be loaded in.
        /// </returns>
        
        private int CreateIconParameterSize()
        {
            double dpiScale = this.GetDpiScale();
            // Loads at physical pixels: Size 16 at 150% scale gives 24; the fraction is truncated,
            // so 16 at 125% gives 20.
            return (int)(this.Size * dpiScale);
        }

        /// <summary>
        /// Gets all resources to load for this icon based on the specified theme and
        /// size.
        /// </summary>
        /// <param name="theme">
        /// The theme in which to get the resources.
        /// </param>
        /// <param name="size">
        /// The size for which to get the resources.
        /// </param>
        /// <returns>
        /// An array of resources to load for this icon.
        /// </returns>
        
        private IconResource[] GetAllResources(BaseTheme theme, int size)
        {
            IconResource resource = this.GetResource(theme, size);
            if (resource != null)
            {
                // The base resource is always first, so overlays draw on top of it in collection
                // order.
                if (this.Overlays != null && this.Overlays.Count > 0)
                {
                    return GetAllResources(resource, theme, size);
                }

                return new[] {resource};
            }

            // A missing base resource yields an empty array, which means nothing is drawn even if
            // overlays exist.
            return Array.Empty<IconResource>();
        }

        /// <summary>
        /// Gets all resources using the specified resource as the parent and applying
        /// this objects overlay to load a set of resources for this image in a specific
        /// theme and size.
        /// </summary>
        /// <param name="resource">
        /// The resource to gets the child resources for.
        /// </param>
        /// <param name="theme">
        /// The theme in which to get the resources.
        /// </param>
        /// <param name="size">
        /// The size for which to get the resources.
        /// </param>
        /// <returns>
        /// An array of resources to load for this icon.
        /// </returns>
        
        private IconResource[] GetAllResources(
            IconResource resource,
            BaseTheme theme,
            int size)
        {
            IconOverlayCollection overlays = this.Overlays;
            List<IconResource> resources =
                new List<IconResource>(overlays.Count + 1) {resource};
            for (int i = 0; i < overlays.Count; i++)
            {
                // Hidden overlays are skipped entirely, so toggling visibility changes the
                // resource set and triggers a reload.
                if (!overlays[i].IsVisible)
                {
                    continue;
                }

                IconResource current = overlays[i].GetIconResource(theme, size);
                if (current != null)
                {
                    resources.Add(current);
                }
            }

            return resources.ToArray();
        }

        /// <summary>
        /// Resolves an <see cref="BaseTheme"/> instance based on the background
        /// colour of this icon.
        /// </summary>
        /// <returns>
        /// An <see cref="BaseTheme"/> instance representing the theme.
        /// </returns>
        
        private BaseTheme GetBaseThemeFromBackground()
        {
            Color background = AttachedThemeProperties.GetThemeBackground(this);
            double luminance = (0.299 * background.R * background.R) +
                (0.587 * background.G * background.G) +
                (0.114 * background.B * background.B);
            if (Math.Sqrt(luminance) < 127.5)
            {
                return BaseTheme.Dark;
            }

            return BaseTheme.Light;
        }

        /// <summary>
        /// Gets the currently set background for this icon.
        /// </summary>
        
        private IconThemeBackground GetThemeBackground()
        {
            Color background = AttachedThemeProperties.GetThemeBackground(this);
            // A fully transparent background is treated as no background, whatever its RGB
            // channels hold.
            if (background.A == 0)
            {
                return IconThemeBackground.Transparent;
            }

            return IconThemeBackground.FromRGB(
                background.R,
                background.G,
                background.B);
        }

        /// <summary>
        /// Invalidates the send resources.
        /// </summary>
        private void InvalidateResources()
        {
            // This clears the stored frames so it has to re-resolve them.
            if (_loadingTask != null)
            {
                // If we get here we are currently loading the resources. We need to
                // cancel the current loading process as it's about to be invalid.
                _loadingTask.Cancel();
            }

            // Clearing frames forces OnRender to start a fresh load on the next pass.
            _frames = null;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Called when the icon loading task has finished running.
        /// </summary>
        private void OnIconLoadingFinished()
        {
            // The loading wrapper owns its cancellation source and is disposed once its load ends,
            // whether it completed, was cancelled or failed.
            _loadingTask?.Dispose();
            _loadingTask = null;
            this.InvalidateVisual();
        }

        /// <summary>
        /// A private member function used to resolve the frames to display when the
        /// <see cref="IconOverlayCollection"/> is changed.
        /// </summary>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        private void OnOverlaysCollectionChanged(
            IconOverlayCollection oldValue,
            IconOverlayCollection newValue)
        {
            if (oldValue != null)
            {
                oldValue.Invalidated -= this.OnOverlaysInvalidated;
            }

            if (newValue != null)
            {
                newValue.Invalidated += this.OnOverlaysInvalidated;
            }
        }

        /// <summary>
        /// A private member function used to resolve the frames to display when the
        /// <see cref="IconOverlayCollection"/> signals that it has invalidated.
        /// </summary>
        /// <param name="sender">
        /// The object that is sending this event.
        /// </param>
        /// <param name="e">
        /// The arguments for this event.
        /// </param>
        private void OnOverlaysInvalidated(object sender, EventArgs e)
        {
            // Overlay changes always reload, even when the reference comparison finds the same
            // resources, because overlay state may have changed inside them.
            this.ResolveIconResources();
            this.InvalidateResources();
        }

        /// <summary>
        /// Responds to changes to any of the parameters that change how the icon gets
        /// loaded.
        /// </summary>
        private void OnParameterVariableChanged()
        {
            // If we are currently running we need to cancel the task.
            this.ResolveIconResources();
            this.InvalidateResources();
        }

        /// <summary>
        /// Responds to the icon render requests.
        /// </summary>
        /// <param name="sender">
        /// The object that is sending the event.
        /// </param>
        /// <param name="e">
        /// The arguments for the event.
        /// </param>
        private async void OnRenderRequested(object sender, EventArgs e)
        {
            try
            {
                // The wrapper is stored before the first await so OnRender sees a running load and
                // does not start a second one.
                _loadingTask = new IconLoadAsyncWrapper(this.IconStore);
                // The resources are captured now; a later change cancels this load instead of
                // altering it.
                IconResource[] resources = _currentResources;
                IconParameters parameters = this.CreateIconParameters();
                _frames = await _loadingTask.GetFramesAsync(resources, parameters);
            }
            catch (OperationCanceledException)
            {
                // A cancelled load leaves frames null so the next render starts a load for the new
                // resources.
                _frames = null;
            }
            finally
            {
                // Runs even on cancellation so the next OnRender can start a new load.
                this.OnIconLoadingFinished();
            }
        }

        /// <summary>
        /// Responds to when the theme background is changed.
        /// </summary>
        /// <param name="oldValue">
        /// The old value to use for the theme background.
        /// </param>
        /// <param name="newValue">
        /// The new value to use for the theme background.
        /// </param>
        private void OnThemeBackgroundChanged(Color oldValue, Color newValue)
        {
            // With inversion the exact colour matters, so every background change reloads.
            if (this.IsThemeInversionAllowed())
            {
                this.OnParameterVariableChanged();
                return;
            }

            BaseTheme oldTheme = GetBaseTheme(oldValue);
            BaseTheme newTheme = GetBaseTheme(newValue);

            // Without inversion only a switch between light and dark changes which resource is
            // chosen.
            if (oldTheme != newTheme)
            {
                this.OnParameterVariableChanged();
            }
        }

        /// <summary>
        /// Renders the icon onto the given drawing context.
        /// </summary>
        /// <param name="dc">
        /// The drawing context to draw onto.
        /// </param>
        private void Render(DrawingContext dc)
        {
            if (_frames.Length == 0)
            {
                return;
            }

            foreach (IconFrame frame in _frames)
            {
                this.Render(dc, frame);
            }
        }

        /// <summary>
        /// Renders the icon frame onto the given drawing context.
        /// </summary>
        /// <param name="dc">
        /// The drawing context to draw onto.
        /// </param>
        private void Render(DrawingContext dc, IconFrame frame)
        {
            if (!frame.IsEmpty)
            {
                // Each frame is stretched to the logical Size square; loading at DPI-scaled size
                // keeps it sharp.
                dc.DrawImage(frame.AsBitmapSource(), new Rect(0, 0, Size, Size));
            }
            else if (frame.HasFailed)
            {
                this.RenderFailure(dc);
            }
        }

        /// <summary>
        /// Renders the failure state to the icon representing that the icon failed to
        /// load correctly.
        /// </summary>
        /// <param name="dc">
        /// The drawing context that is being rendered to.
        /// </param>
        private void RenderFailure(DrawingContext dc)
        {
            BitmapFailedRendererArgs args = new BitmapFailedRendererArgs
            {
                InverseDpiScale = this.GetInverseDpiScale(),
                Size = this.CreateIconParameterSize(),
                ThemeBackground = this.GetThemeBackground()
            };
            BitmapFailedRenderer.Render(dc, args);
        }

        /// <summary>
        /// Resolves the <see cref="BaseTheme"/> instance for the current theme and
        /// gets the current set of resources that we should load from the derived
        /// class.
        /// </summary>
        /// <returns>
        /// A boolean value indicating whether the resources are different to the
        /// previous ones.
        /// </returns>
        
        private bool ResolveIconResources()
        {
            BaseTheme theme = this.GetBaseThemeFromBackground();
            IconResource[] newResources = this.GetAllResources(theme, this.Size);
            return this.ResolveIconResources(newResources);
        }

        /// <summary>
        /// Resolves the icon resources using the specified ones.
        /// </summary>
        /// <param name="resources">
        /// The new resources array to use.
        /// </param>
        /// <returns>
        /// A boolean value indicating whether the resources are different to the
        /// previous ones.
        /// </returns>
        
        private bool ResolveIconResources(IconResource[] resources)
        {
            // Returns whether the set changed and stores the new set when it did; callers reload
            // only on true.
            if (resources == null && _currentResources == null)
            {
                // Same, no resources.
                return false;
            }

            if (resources == null || _currentResources == null)
            {
                _currentResources = resources;
                return true;
            }

            if (resources.Length != _currentResources.Length)
            {
                _currentResources = resources;
                return true;
            }

            for (int i = 0; i < resources.Length; i++)
            {
                // Resources are compared by reference, so an equal but newly created resource
                // counts as a change.
                if (!ReferenceEquals(resources[i], _currentResources[i]))
                {
                    _currentResources = resources;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Forces the element to update its width and height to the given
        /// <paramref name="size"/>.
        /// </summary>
        /// <param name="size">
        /// The size to update to.
        /// </param>
        private void ResolveRenderSize(double size)
        {
            try
            {
                _resolvingRenderSize = true;
                this.SetCurrentValue(FrameworkElement.WidthProperty, size);
                this.SetCurrentValue(FrameworkElement.HeightProperty, size);
            }
            finally
            {
                // Cleared in finally so an exception while setting dimensions cannot leave Size
                // updates suppressed.
                _resolvingRenderSize = false;
            }
        }

        #region IconLoadAsyncWrapper Class

        private class IconLoadAsyncWrapper
        {
            private readonly CancellationTokenSource _cancellationTokenSource;
            private readonly IconStore _store;

            public IconLoadAsyncWrapper(IconStore store)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                _store = store;
            }

            /// <summary>
            /// Gets the token that is used to indicate this load task has been cancelled.
            /// </summary>
            public CancellationToken Token => _cancellationTokenSource.Token;

            /// <summary>
            /// Cancels the load task.
            /// </summary>
            public void Cancel()
            {
                _cancellationTokenSource.Cancel();
            }

            /// <summary>
            /// Disposes of the task.
            /// </summary>
            public void Dispose()
            {
                _cancellationTokenSource.Dispose();
            }

            /// <summary>
            /// Gets the icon frames asynchronously using the interaction of the specified
            /// resources and parameters.
            /// </summary>
            /// <param name="resources">
            /// The resources that specify the icon frames to load from the store.
            /// </param>
            /// <param name="parameters">
            /// The parameters that describe the state of the frames we should retrieve.
            /// </param>
            /// <returns>
            /// The task that is used to return the requested icon frames.
            /// </returns>
            public async Task<IconFrame[]> GetFramesAsync(
                IconResource[] resources,
                IconParameters parameters)
            {
                Task<IconFrame>[] tasks = new Task<IconFrame>[resources.Length];
                for (int i = 0; i < resources.Length; i++)
                {
                    // All frames are requested at once and awaited together, so results keep the
                    // resource order.
                    tasks[i] = resources[i].GetIconFrame(_store, parameters);
                }

                Task<IconFrame[]> loadTask = Task.WhenAll(tasks);
                TaskCompletionSource<object> canceller = new TaskCompletionSource<object>();
                // Cancellation completes a separate task, letting the wait end without waiting on
                // store work that cannot itself be cancelled.
                this.Token.Register(() => canceller.TrySetCanceled());
                if (await Task.WhenAny(loadTask, canceller.Task) != loadTask)
                {
                    // Throws OperationCanceledException, which the caller turns into null frames.
                    this.Token.ThrowIfCancellationRequested();
                }

                // The load task has finished here, so Result does not block; a fault in any frame
                // load rethrows wrapped in an AggregateException.
                return loadTask.Result;
            }
        }

        #endregion // IconLoadAsyncWrapper Class
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsIconElement {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
