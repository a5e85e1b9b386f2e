using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Base.Windows.Controls.WpfViewport2D.Actions;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D.Controls
{
    /// <summary>
    /// Interaction logic for MouseZoomControl.xaml
    /// </summary>
    public partial class MouseZoomControl : ViewportUserControl
    {
        #region Members
        /// <summary>
        /// Wheel units that count as one zoom step; 120 matches one notch on a standard wheel.
        /// </summary>
        private float m_mouseDelta;
        private float m_zoomFactorIncrease;
        private float m_zoomFactorDecrease;
        #endregion
        #region Constructors
        public MouseZoomControl()
        {
            InitializeComponent();

            // Defaults give a change of 1.0 in ZoomFactor per 120 wheel units, e.g. a Delta of 240
            // lowers it by 2.0.
            MouseDelta = 120.0f;
            ZoomFactorIncrease = 1.0f;
            ZoomFactorDecrease = 1.0f;
        }
        #endregion
        #region Properties
        public float MouseDelta
        {
            get
            {
                return m_mouseDelta;
            }
            set
            {
                m_mouseDelta = value;
                OnPropertyChanged("MouseDelta");
            }
        }

        public float ZoomFactorIncrease
        {
            get
            {
                return m_zoomFactorIncrease;
            }
            set
            {
                m_zoomFactorIncrease = value;
                OnPropertyChanged("ZoomFactorIncrease");
            }
        }

        public float ZoomFactorDecrease
        {
            get
            {
                return m_zoomFactorDecrease;
            }
            set
            {
                m_zoomFactorDecrease = value;
                OnPropertyChanged("ZoomFactorDecrease");
            }
        }
        #endregion
        #region Override Functions
        /// <summary>
        /// Called whenever the mouse wheel is moved and this user control is open. The method
        /// detects whether user control is active and then updates the zoom factor provided
        /// the wheel is moved forwards or backwards.
        /// </summary>
        /// <param name="sender">Viewport that has fired the event</param>
        /// <param name="e">Arguments for the mouse move event</param>
        public override void OnManagerMouseWheelMove(object sender, MouseWheelEventArgs e)
        {
            // Events from any sender that is not a Viewport2D are ignored.
            if (sender is Viewport2D)
            {
                Viewport2D viewport = sender as Viewport2D;
                // Wheel forward subtracts from ZoomFactor and backward adds to it; Delta of zero
                // changes nothing. No lower bound is applied here, so the viewport receives
                // whatever value results.
                if (e.Delta > 0)
                {
                    // Delta is divided by the float MouseDelta, so partial steps keep their fraction,
                    // e.g. 60 / 120 * 1.0 = 0.5.
                    float factor = (e.Delta / MouseDelta) * ZoomFactorIncrease;
                    float newZoom = viewport.ZoomFactor - factor;
                    viewport.ZoomFactor = newZoom;
                }
                else if (e.Delta < 0)
                {
                    float factor = ((-e.Delta) / MouseDelta) * ZoomFactorDecrease;
                    float newZoom = viewport.ZoomFactor + factor;
                    viewport.ZoomFactor = newZoom;
                }
            }
        }
        public override void RegisterActionsWithManager(ActionManager manager)
        {
            // Only wheel moves are requested from the manager.
            manager.RegisterMouseCommand(this, MouseEvents.Wheel_Move);
        }
        #endregion
    }
}
