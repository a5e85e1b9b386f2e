using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a panel used to layout chrome button items.
    /// </summary>
    public class RsChromeButtonPanel : Control
    {
        #region Fields
        /// <summary>
        /// Defines the <see cref="CloseButtonVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CloseButtonVisibilityProperty;

        /// <summary>
        /// Defines the <see cref="HelpButtonVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HelpButtonVisibilityProperty;

        /// <summary>
        /// Defines the <see cref="MaximizeButtonVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximizeButtonVisibilityProperty;

        /// <summary>
        /// Defines the <see cref="MinimizeButtonVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimizeButtonVisibilityProperty;

        /// <summary>
        /// The private reference to the handle of the <see cref="CloseButtonVisibility"/>
        /// dependency property object.
        /// </summary>
        private static readonly DependencyProperty<RsChromeButtonPanel, Visibility>
            _closeButtonVisibility;

        /// <summary>
        /// The private reference to the handle of the <see cref="HelpButtonVisibility"/>
        /// dependency property object.
        /// </summary>
        private static readonly DependencyProperty<RsChromeButtonPanel, Visibility>
            _helpButtonVisibility;

        /// <summary>
        /// The private reference to the handle of the <see cref="MaximizeButtonVisibility"/>
        /// dependency property object.
        /// </summary>
        private static readonly DependencyProperty<RsChromeButtonPanel, Visibility>
            _maximizeButtonVisibility;

        /// <summary>
        /// The private reference to the handle of the <see cref="MinimizeButtonVisibility"/>
        /// dependency property object.
        /// </summary>
        private static readonly DependencyProperty<RsChromeButtonPanel, Visibility>
            _minimizeButtonVisibility;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsChromeButtonPanel"/> class.
        /// </summary>
        static RsChromeButtonPanel()
        {
            // All four buttons are visible by default, and the template chooses which ones to show
            // by binding to these properties.
            _closeButtonVisibility.Initialise("CloseButtonVisibility", VisibilityBoxes.Visible);
            CloseButtonVisibilityProperty = _closeButtonVisibility.Property;

            _helpButtonVisibility.Initialise("HelpButtonVisibility", VisibilityBoxes.Visible);
            HelpButtonVisibilityProperty = _helpButtonVisibility.Property;

            _maximizeButtonVisibility.Initialise(
                "MaximizeButtonVisibility", VisibilityBoxes.Visible);
            MaximizeButtonVisibilityProperty = _maximizeButtonVisibility.Property;

            _minimizeButtonVisibility.Initialise(
                "MinimizeButtonVisibility", VisibilityBoxes.Visible);
            MinimizeButtonVisibilityProperty = _minimizeButtonVisibility.Property;

            // The default style key is overridden so that the panel picks up its own template in
            // place of the plain Control style.
            DefaultStyleKeyProperty.OverrideDefaultValue<RsChromeButtonPanel>();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the close window button should now be shown.
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            // The accessors go through typed handles, so no cast from object is needed. These
            // properties decide only visibility; the actions of the buttons are not defined here.
            get { return _closeButtonVisibility.GetValue(this); }
            set { _closeButtonVisibility.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the help button should now be shown.
        /// </summary>
        public Visibility HelpButtonVisibility
        {
            get { return _helpButtonVisibility.GetValue(this); }
            set { _helpButtonVisibility.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the maximize window button should now be shown.
        /// </summary>
        public Visibility MaximizeButtonVisibility
        {
            get { return _maximizeButtonVisibility.GetValue(this); }
            set { _maximizeButtonVisibility.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the minimize window button should now be shown.
        /// </summary>
        public Visibility MinimizeButtonVisibility
        {
            get { return _minimizeButtonVisibility.GetValue(this); }
            set { _minimizeButtonVisibility.SetValue(this, value); }
        }
        #endregion Properties
    }
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
