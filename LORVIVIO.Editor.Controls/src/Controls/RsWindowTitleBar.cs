using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the control that acts as the title-bar for any custom window.
    /// </summary>
    public class RsWindowTitleBar : Control, INonClientArea
    {
        #region Fields
        /// <summary>
        /// Defines the <see cref="EnableCloseButton"/> property.
        /// </summary>
        public static readonly DependencyProperty EnableCloseButtonProperty;

        /// <summary>
        /// Defines the <see cref="Icon"/> property.
        /// </summary>
        public static readonly DependencyProperty IconProperty;

        /// <summary>
        /// Defines the <see cref="ShowHelpButton"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowHelpButtonProperty;

        /// <summary>
        /// Defines the <see cref="ShowMaximiseButton"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowMaximiseButtonProperty;

        /// <summary>
        /// Defines the <see cref="ShowMinimiseButton"/> property.
        /// </summary>
        public static readonly DependencyProperty ShowMinimiseButtonProperty;

        /// <summary>
        /// Defines the <see cref="Title"/> property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty;

        /// <summary>
        /// Defines the <see cref="CustomTitleBarContent"/> property.
        /// </summary>
        public static readonly DependencyProperty CustomTitleBarContentProperty;

        /// <summary>
        /// Defines the <see cref="CustomTitleBarContentTemplate"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty CustomTitleBarContentTemplateProperty;

        /// <summary>
        /// Defines the <see cref="CustomTitleBarContentTemplateSelector"/>
        /// property.
        /// </summary>
        public static readonly DependencyProperty CustomTitleBarContentTemplateSelectorProperty;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises the static members of the <see cref="RsWindowTitleBar"/> class.
        /// </summary>
        static RsWindowTitleBar()
        {
            // Reuses the Title property of Window, so the title bar shares its metadata and a
            // binding path such as Window.Title resolves against it.
            TitleProperty =
                Window.TitleProperty.AddOwner(typeof(RsWindowTitleBar));

            IconProperty = DependencyProperty.Register(
                "Icon",
                typeof(ImageSource),
                typeof(RsWindowTitleBar),
                new PropertyMetadata(null));

            // The close button is enabled and the minimise and maximise buttons are shown by
            // default, while help is hidden by default.
            EnableCloseButtonProperty = DependencyProperty.Register(
                "EnableCloseButton",
                typeof(bool),
                typeof(RsWindowTitleBar),
                new PropertyMetadata(true));

            ShowHelpButtonProperty = DependencyProperty.Register(
                "ShowHelpButton",
                typeof(bool),
                typeof(RsWindowTitleBar),
                new PropertyMetadata(false));

            ShowMinimiseButtonProperty = DependencyProperty.Register(
                "ShowMinimiseButton",
                typeof(bool),
                typeof(RsWindowTitleBar),
                new PropertyMetadata(true));

            ShowMaximiseButtonProperty = DependencyProperty.Register(
                "ShowMaximiseButton",
                typeof(bool),
                typeof(RsWindowTitleBar),
                new PropertyMetadata(true));

            CustomTitleBarContentProperty = DependencyProperty.Register(
                "CustomTitleBarContent",
                typeof(object),
                typeof(RsWindowTitleBar),
                new PropertyMetadata(null));

            CustomTitleBarContentTemplateProperty = DependencyProperty.Register(
                "CustomTitleBarContentTemplate",
                typeof(DataTemplate),
                typeof(RsWindowTitleBar),
                new PropertyMetadata(null));

            CustomTitleBarContentTemplateSelectorProperty = DependencyProperty.Register(
                "CustomTitleBarContentTemplateSelector",
                typeof(DataTemplateSelector),
                typeof(RsWindowTitleBar),
                new PropertyMetadata(null));

            // Needed so the control picks up its theme style instead of the style for Control.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsWindowTitleBar),
                new FrameworkPropertyMetadata(typeof(RsWindowTitleBar)));
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsWindowTitleBar"/> class.
        /// </summary>
        public RsWindowTitleBar()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the close button should be enabled.
        /// </summary>
        public bool EnableCloseButton
        {
            get { return (bool)this.GetValue(EnableCloseButtonProperty); }
            set { this.SetValue(EnableCloseButtonProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon that ids displayed at the top-left of
        /// the title bar.
        /// </summary>
        public ImageSource Icon
        {
            get { return (ImageSource)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the object that will be used as the main content for the title
        /// bar that is shared between hostable and non-hostable windows.
        /// </summary>
        public object CustomTitleBarContent
        {
            get { return this.GetValue(CustomTitleBarContentProperty); }
            set { this.SetValue(CustomTitleBarContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template that is used to display the title bar content.
        /// </summary>
        public DataTemplate CustomTitleBarContentTemplate
        {
            get { return (DataTemplate)this.GetValue(CustomTitleBarContentTemplateProperty); }
            set { this.SetValue(CustomTitleBarContentTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template selector that is used to select the appropriate
        /// data template from the <see cref="CustomTitleBarContent"/> property.
        /// </summary>
        public DataTemplateSelector CustomTitleBarContentTemplateSelector
        {
            get { return (DataTemplateSelector)this.GetValue(CustomTitleBarContentTemplateSelectorProperty); }
            set { this.SetValue(CustomTitleBarContentTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the help button is showing.
        /// </summary>
        public bool ShowHelpButton
        {
            get { return (bool)this.GetValue(ShowHelpButtonProperty); }
            set { this.SetValue(ShowHelpButtonProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the maximise button is showing.
        /// </summary>
        public bool ShowMaximiseButton
        {
            get { return (bool)this.GetValue(ShowMaximiseButtonProperty); }
            set { this.SetValue(ShowMaximiseButtonProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the minimise button is showing.
        /// </summary>
        public bool ShowMinimiseButton
        {
            get { return (bool)this.GetValue(ShowMinimiseButtonProperty); }
            set { this.SetValue(ShowMinimiseButtonProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title that is displayed for this window title bar.
        /// </summary>
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Identifies this part of the <see cref="RsWindow"/> as a caption when the
        /// <see cref="RsWindow"/> feature is enabled.
        /// </summary>
        /// <param name="point">
        /// The hit test location.
        /// </param>
        /// <returns>
        /// One of the enumeration values.
        /// </returns>
        NcHitTestResult INonClientArea.HitTest(Point point)
        {
            // The whole bar reports Caption for any point, which lets it drag the window; buttons
            // in the template must claim their own non-client area to stay clickable.
            return NcHitTestResult.Caption;
        }

        /// <summary>
        /// Gets a <see cref="System.Windows.Media.HitTestResult"/> for the specified
        /// <see cref="PointHitTestParameters"/>.
        /// </summary>
        /// <param name="hitTestParameters">
        /// Input value for geometric ("point") hit testing the visual tree.
        /// </param>
        /// <returns>
        /// Test results from hit testing the visual tree using the hit test parameters.
        /// </returns>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (hitTestParameters == null)
            {
                throw new SmartArgumentNullException(() => hitTestParameters);
            }

            // Returning a hit for any point inside the bounds makes transparent regions respond
            // too, so right-clicks and dragging work across the whole bar.
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        /// <summary>
        /// Invoked when an unhandled MouseRightButtonUp routed event is raised on
        /// this element.
        /// </summary>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                throw new SmartArgumentNullException(() => e);
            }

            // Outside an RsWindow the event is left unhandled, so normal routing continues.
            RsWindow window = this.GetVisualAncestor<RsWindow>();
            if (window == null)
            {
                return;
            }

            // The position is relative to the bar, and the bar's render size is passed along so
            // the menu can be placed against it.
            Point displayPoint = e.GetPosition(this);
            window.ShowWindowMenu(this, displayPoint, this.RenderSize);
            // Marking the event handled stops ancestors from showing another context menu as well.
            e.Handled = true;
        }
        #endregion
    }
} // LORVIVIO.Editor.Controls
