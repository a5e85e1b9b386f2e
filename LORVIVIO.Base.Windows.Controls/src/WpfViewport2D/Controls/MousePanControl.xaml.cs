using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Base.Windows.Controls.WpfViewport2D.Actions;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D.Controls
{
    /// <summary>
    /// Interaction logic for MousePanControl.xaml
    /// </summary>
    public partial class MousePanControl : ViewportUserControl
    {
        #region Properties and associated member data
        /// <summary>
        /// World position under the cursor when the middle button went down; each move pans by the
        /// offset from this point, so the grabbed spot stays under the cursor.
        /// </summary>
        private Point StartDragWorldPosition { get; set; }
        /// <summary>
        /// Set only by a middle-button press and cleared by its release; moves are ignored while it
        /// is false.
        /// </summary>
        private bool Dragging { get; set; }
        #endregion

        #region Constructor(s)
        public MousePanControl()
            : base()
        {
            InitializeComponent();
            Dragging = false;
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// ON MOUSE DOWN - default behaviour activates drag/pan mode
        /// </summary>
        public override void OnManagerMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Check the sender is right (never passes on to other controllers)
            if (sender is Viewport2D)
            {
                // Only the middle button starts a pan, so left and right clicks are left for other
                // controls registered with the manager.
                if (e.MiddleButton == MouseButtonState.Pressed)
                {
                    e.MouseDevice.OverrideCursor = Cursors.Hand;
                    // Capturing keeps move and up events coming to the viewport even when the
                    // cursor leaves it, so the pan does not stall and the release is still seen.
                    e.MouseDevice.Capture(sender as Viewport2D, CaptureMode.Element);

                    Point viewPosition = e.MouseDevice.GetPosition(sender as Viewport2D);
                    Point worldPosition = (sender as Viewport2D).ViewToWorld(viewPosition);
                    // Stored in world space, not view space, so the anchor stays fixed while the
                    // view moves under it.
                    StartDragWorldPosition = worldPosition;

                    Dragging = true;
                }
            }
        }

        /// <summary>
        /// ON MOUSE UP - default behaviour disables drag/pan mode
        /// </summary>
        public override void OnManagerMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Check the sender is right (never passes on to other controllers)
            if (sender is Viewport2D)
            {
                // An up event for another button while the middle button is held leaves the pan
                // running.
                if (e.MiddleButton == MouseButtonState.Released)
                {
                    e.MouseDevice.OverrideCursor = null;
                    // CaptureMode.None releases the capture taken on mouse down.
                    e.MouseDevice.Capture(sender as Viewport2D, CaptureMode.None);

                    Dragging = false;
                }
            }
        }

        /// <summary>
        /// ON MOUSE MOVE - default behaviour will perform a pan if Dragging is true
        /// </summary>
        public override void OnManagerMouseMove(object sender, MouseEventArgs e)
        {
            // Check the sender is right (never passes on to other controllers)
            if (sender is Viewport2D)
            {
                if (Dragging == true)
                {
                    Point currentViewPosition = e.MouseDevice.GetPosition(sender as Viewport2D);
                    Point currentWorldPosition = (sender as Viewport2D).ViewToWorld(currentViewPosition);
                    // Anchor minus current: if the anchor is at world (10,5) and the cursor now
                    // maps to (8,5), the delta (2,0) pans the view so the anchor returns under the
                    // cursor.
                    Vector delta = StartDragWorldPosition - currentWorldPosition;

                    (sender as Viewport2D).Pan(delta);
                }
            }
        }
        #endregion // Controller Methods

        #region Action event registration
        /// <summary>
        /// Register the actions this user control supports with the MouseCommandManager
        /// Each controller derived from ViewportUserControl will implement this to register their supported events with the manager.
        /// </summary>
        public override void RegisterActionsWithManager(ActionManager manager)
        {
            // This is the default behaviour for the MousePanControl
            manager.RegisterMouseCommand(this, MouseEvents.Mouse_Down | MouseEvents.Mouse_Up | MouseEvents.Mouse_Move);
        }
        #endregion // Action event registration
    }
}
