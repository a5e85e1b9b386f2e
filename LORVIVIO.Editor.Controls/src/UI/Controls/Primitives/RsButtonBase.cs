using System;
using System.Windows;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a base control that wraps the <see cref="System.Windows.Controls.Button"/>
    /// class, adding modern style elements, a flyout property and a contextual icon.
    /// </summary>
    [System.Windows.Markup.ContentProperty(nameof(Text))]
    [System.Windows.TemplatePart(Name = IconPlacementPartName, Type = typeof(RsIconTemplatePlacement))]
    public abstract class RsButtonBase : RsClickableElement
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="CornerRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty;

        /// <summary>
        /// Identifies the <see cref="HasText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasTextProperty;

        /// <summary>
        /// Identifies the <see cref="HideText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideTextProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="IconSelector"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconSelectorProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="IconSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty;

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty;

        /// <summary>
        /// Defines the name of the IconPlacement template part.
        /// </summary>
        private const string IconPlacementPartName = "PART_IconPlacement";

        /// <summary>
        /// Provides access to the <see cref="DependencyProperty"/> for the
        /// <see cref="CornerRadius"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsButtonBase, CornerRadius> _cornerRadius;

        /// <summary>
        /// Provides access to the <see cref="DependencyProperty"/> for the
        /// <see cref="HasText"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsButtonBase, bool> _hasText;

        /// <summary>
        /// Provides access to the <see cref="DependencyProperty"/> for the
        /// <see cref="HideText"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsButtonBase, bool> _hideText;

        /// <summary>
        /// Provides access to the <see cref="DependencyProperty"/> for the
        /// <see cref="Icon"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsButtonBase, RsIconElement> _icon;

        /// <summary>
        /// Provides access to the <see cref="DependencyProperty"/> for the
        /// <see cref="IconSelector"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsButtonBase, IconTemplateSelector> _iconSelector;

        /// <summary>
        /// Provides access to the <see cref="DependencyProperty"/> for the
        /// <see cref="IconSize"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsButtonBase, int> _iconSize;

        /// <summary>
        /// Provides access to the <see cref="DependencyProperty"/> for the
        /// <see cref="Text"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsButtonBase, string> _text;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsButtonBase"/> class.
        /// </summary>
        static RsButtonBase()
        {
            _cornerRadius.Initialise(nameof(CornerRadius));
            CornerRadiusProperty = _cornerRadius.Property;

            // HasText is read-only and derived from Text, so callers cannot make it disagree with
            // the text.
            _hasText.Initialise(nameof(HasText), PropertyOptions.ReadOnly);
            HasTextProperty = _hasText.Property;

            _hideText.Initialise(nameof(HideText));
            HideTextProperty = _hideText.Property;

            // Icon, IconSelector and IconSize add this class as an owner of the embedded-icon
            // properties on RsIconElement, so they share one property with other hosts instead of
            // defining separate ones.
            _icon.InitialiseAsOwner(RsIconElement.EmbeddedIconProperty, OnIconChanged, CoerceIcon);
            IconProperty = _icon.Property;

            // A selector change only coerces Icon again; the icon is worked out from the selector
            // during coercion.
            _iconSelector.InitialiseAsOwner(RsIconElement.EmbeddedIconTemplateSelectorProperty, OnIconSelectorChanged);
            IconSelectorProperty = _iconSelector.Property;

            _iconSize.InitialiseAsOwner(RsIconElement.EmbeddedIconSizeProperty, OnIconSizeChanged);
            IconSizeProperty = _iconSize.Property;

            // Text has no default, so HasText stays false until Text is first set to a non-empty
            // string.
            _text.Initialise(nameof(Text), OnTextChanged);
            TextProperty = _text.Property;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsButtonBase"/> class.
        /// </summary>
        protected RsButtonBase()
        {
            // The icon is coerced again when the data context changes, because the coerced icon
            // can depend on the data context.
            this.DataContextChanged += this.OnDataContextChanged;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the flyout associated with this <see cref="RsButtonBase"/>.
        /// </summary>
        public RsFlyoutBase ContextFlyout
        {
            // The flyout is kept in the attached UIContext property rather than on this class, so
            // code reading UIContext finds it there too.
            get { return UIContext.GetFlyout(this); }
            set { UIContext.SetFlyout(this, value); }
        }

        /// <summary>
        /// Gets or sets the radius for the corners of the button.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get
            {
                return _cornerRadius.GetValue(this);
            }

            set
            {
                _cornerRadius.SetValue(this, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has display text set.
        /// </summary>
        public bool HasText
        {
            get { return _hasText.GetValue(this); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the button should display the
        /// text for the command.
        /// </summary>
        public bool HideText
        {
            get { return _hideText.GetValue(this); }
            set { _hideText.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the icon that this instance uses to display the icon defined in the data
        /// context.
        /// </summary>
        public RsIconElement Icon
        {
            get { return _icon.GetValue(this); }
            set { _icon.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the template selector to use to resolve the custom icon source.
        /// </summary>
        public IconTemplateSelector IconSelector
        {
            get { return _iconSelector.GetValue(this); }
            set { _iconSelector.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the width and height of the icon that is displayed by this menu item.
        /// </summary>
        public int IconSize
        {
            get { return _iconSize.GetValue(this); }
            set { _iconSize.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the textual representation of this control.
        /// </summary>
        public string Text
        {
            get { return _text.GetValue(this); }
            set { _text.SetValue(this, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal
        /// processes (such as a rebuilding layout pass) call
        /// <see cref="System.Windows.Controls.Control.ApplyTemplate()"/>. In simplest terms, this
        /// means the method is called just before a UI element displays in an application. For
        /// more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The placement part may be missing from a custom template; a null is passed on
            // unchanged to the resolver.
            object iconPlacement = this.GetTemplateChild(IconPlacementPartName);
            RsIconElement.ResolvePlacementForEmbeddedIcon(this, iconPlacement);
        }

        /// <summary>
        /// Called whenever the coerce value is being invoked for the embedded icon.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="System.Windows.DependencyObject"/> whose
        /// <see cref="Icon"/> property is being coerced.
        /// </param>
        /// <param name="baseValue">
        /// The base value to use to coerce the value.
        /// </param>
        /// <returns>
        /// The accepted value for the embedded icon.
        /// </returns>
        private static RsIconElement CoerceIcon(DependencyObject source, RsIconElement baseValue)
        {
            return RsIconElement.CoerceEmbeddedIcon((RsButtonBase)source, baseValue);
        }

        /// <summary>
        /// Called whenever the <see cref="Icon"/> dependency property
        /// has been changed.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="DependencyObject"/> whose
        /// <see cref="Icon"/> property has changed.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        private static void OnIconChanged(
            DependencyObject source, RsIconElement oldValue, RsIconElement newValue)
        {
            RsIconElement.OnEmbeddedIconChanged((RsButtonBase)source, newValue);
        }

        /// <summary>
        /// Called whenever the icon template selector is changed on an-inheriting instance.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="System.Windows.DependencyObject"/> whose
        /// <see cref="IconSelector"/> property is being changed.
        /// </param>
        private static void OnIconSelectorChanged(DependencyObject source)
        {
            ((RsButtonBase)source).CoerceValue(IconProperty);
        }

        /// <summary>
        /// Called whenever the icon size is changed on an-inheriting instance.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="System.Windows.DependencyObject"/> whose
        /// <see cref="IconSize"/> property is being changed.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        private static void OnIconSizeChanged(DependencyObject source, int oldValue, int newValue)
        {
            RsIconElement.OnEmbeddedIconSizeChanged((RsButtonBase)source, newValue);
        }

        /// <summary>
        /// Called whenever the text is changed on an-inheriting instance.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="System.Windows.DependencyObject"/> whose
        /// <see cref="Text"/> property is being changed.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        private static void OnTextChanged(DependencyObject source, string oldValue, string newValue)
        {
            ((RsButtonBase)source).UpdateHasText();
        }

        /// <summary>
        /// Called whenever the current value of the
        /// <see cref="System.Windows.Controls.Control.DataContext"/> dependency property
        /// changes.
        /// </summary>
        /// <param name="sender">
        /// The source of this event.
        /// </param>
        /// <param name="e">
        /// The <see cref="DependencyPropertyChangedEventArgs"/> instance containing
        /// the event data.
        /// </param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This coerces the shared embedded-icon property, which is the same property as
            // IconProperty.
            this.CoerceValue(RsIconElement.EmbeddedIconProperty);
        }

        /// <summary>
        /// Updates the <see cref="HasText"/> dependency property, based on the current value of the
        /// <see cref="Text"/> dependency property.
        /// </summary>
        private void UpdateHasText()
        {
            // Null and empty text both give HasText false; whitespace-only text counts as text.
            _hasText.SetValue(this, !string.IsNullOrEmpty(this.Text));
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsButtonBase {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
