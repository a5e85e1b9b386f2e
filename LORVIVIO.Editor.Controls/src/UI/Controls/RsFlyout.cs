namespace LORVIVIO.Editor.UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using LORVIVIO.Editor.UI.Controls;
    using LORVIVIO.Editor.UI.Data;

    /// <summary>
    /// Represents a flyout control.
    /// </summary>
    [ContentProperty("Content")]
    public class RsFlyout : RsFlyoutBase
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="Content"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsFlyout, UIElement> _content;

        /// <summary>
        /// The private field used for the <see cref="FlyoutPresenterStyle"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsFlyout, Style> _flyoutPresenterStyle;
        #endregion //Fields

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="Content"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty;

        /// <summary>
        /// Identifies the <see cref="FlyoutPresenterStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FlyoutPresenterStyleProperty;
        #endregion //Dependency Properties

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsFlyout"/> class.
        /// </summary>
        static RsFlyout()
        {
            // The literal matches the ContentProperty attribute on the class, which lets XAML
            // child elements set Content.
            _content.Initialise("Content");
            ContentProperty = _content.Property;
            _flyoutPresenterStyle.Initialise(nameof(FlyoutPresenterStyle));
            FlyoutPresenterStyleProperty = _flyoutPresenterStyle.Property;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsFlyout"/> class.
        /// </summary>
        public RsFlyout()
            : base()
        {
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the content of the flyout.
        /// </summary>
        public UIElement Content
        {
            get { return _content.GetValue(this); }
            set { _content.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the style used when building the flyout presenter.
        /// </summary>
        public Style FlyoutPresenterStyle
        {
            get { return _flyoutPresenterStyle.GetValue(this); }
            set { _flyoutPresenterStyle.SetValue(this, value); }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        /// Returns the visual that should be used as the root of the popup.
        /// </summary>
        /// <returns>
        /// The visual that should be used as the root of the popup.
        /// </returns>
        protected override UIElement GetPopupRootVisual()
        {
            // A new presenter is built on every call, so each opening of the popup gets a fresh
            // root that shares the same Content element.
            return new RsFlyoutPresenter()
            {
                Content = this.Content,
                ContentTemplate = null,
                ContentTemplateSelector = null,
                Style = this.FlyoutPresenterStyle
            };
        }
        #endregion //Methods
    }
}
