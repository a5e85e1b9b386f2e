/*
 * A group box control that exposes a header, an on/off state and a flag for showing the toggle as
 * dependency properties. The XAML binds to these; the code only registers them and loads the
 * component.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.TechArt.UI.Views
{
    /// <summary>
    /// Interaction logic for ToggleGroupBox.xaml
    /// </summary>
    public partial class ToggleGroupBox : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Typed as object, so the header can be a string or any element.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register("Header", typeof(object), typeof(ToggleGroupBox));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Defaults to false, and bindings to it are two-way unless set otherwise, so the toggle
        /// writes the state back to the bound source without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsToggledOnProperty =
            DependencyProperty.Register("IsToggledOn", typeof(bool), typeof(ToggleGroupBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsToggledOn
        {
            get { return (bool)GetValue(IsToggledOnProperty); }
            set { SetValue(IsToggledOnProperty, value); }
        }

        /// <summary>
        /// Defaults to true; this is a plain PropertyMetadata, so bindings to it stay one-way by
        /// default.
        /// </summary>
        public static readonly DependencyProperty ShowToggleProperty =
            DependencyProperty.Register("ShowToggle", typeof(bool), typeof(ToggleGroupBox),
            new PropertyMetadata(true));

        public bool ShowToggle
        {
            get { return (bool)GetValue(ShowToggleProperty); }
            set { SetValue(ShowToggleProperty, value); }
        }
        #endregion

        #region Constructors
        public ToggleGroupBox() : base()
        {
            InitializeComponent();
        }
        #endregion
    }
}
