/*
 * A small tag control with a bindable brush and text. It turns its delete-button click and
 * mouse-enter handling into plain .NET events that carry this control as the sender and no event
 * data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LORVIVIO.TechArt.UI.Views
{
    public partial class Tag : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Default brush is the theme's DockingItemTextBrush resource; Color has no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register(
            nameof(Color),
            typeof(Brush),
            typeof(Tag),
            new PropertyMetadata(ThemeBrushResources.DockingItemTextBrush));

        public Brush Color
        {
            get => (Brush)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(Tag));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        #endregion

        #region Constructors
        public Tag() : base()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised by the delete button; listeners remove the tag themselves.
        /// </summary>
        public event EventHandler Delete;
        private void ButtonDelete_OnClick(object sender, RoutedEventArgs e)
            => Delete?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The new keyword hides UIElement.MouseEnter for callers using a Tag reference. Through a
        /// UIElement reference, the routed MouseEnter event is still reached.
        /// </summary>
        public new event EventHandler MouseEnter;
        private void OnMouseEnter(object sender, MouseEventArgs e)
            => MouseEnter?.Invoke(this, EventArgs.Empty);
        #endregion
    }
}
