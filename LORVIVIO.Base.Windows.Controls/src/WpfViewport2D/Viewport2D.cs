using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Windows.Controls.WpfViewport2D.Actions;
using LORVIVIO.Base.Windows.Controls.WpfViewport2D.Controls;
using LORVIVIO.Base.Windows.Controls.WpfViewport2D.Geometry;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D
{
    /// <summary>
    /// A 2D view onto a world of geometry: <see cref="Centre"/> is the world point at the middle
    /// of the view and <see cref="ZoomFactor"/> the world units one view pixel covers. Its mouse
    /// input goes through its <see cref="ActionManager"/> to the controls in
    /// <see cref="Controllers"/> (pan, zoom, selection).
    /// </summary>
    public class Viewport2D : FrameworkElement
    {
        #region Constants
        /// <summary>
        /// Smallest zoom factor (the furthest one can zoom in).
        /// </summary>
        public const float MinZoomFactor = 0.1f;
        #endregion // Constants

        #region Member Data
        private float m_zoomFactor = 1.0f;
        private Point m_centre;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// The geometry drawn, in drawing order (later shapes on top).
        /// </summary>
        public ObservableCollection<Viewport2DGeometry> GeometrySource { get; private set; }

        /// <summary>
        /// The controls acting on the viewport's mouse input; each registers with
        /// <see cref="ActionManager"/> when added.
        /// </summary>
        public ObservableCollection<ViewportUserControl> Controllers { get; private set; }

        public ActionManager ActionManager { get; private set; }

        /// <summary>
        /// World units per view pixel; never below <see cref="MinZoomFactor"/>.
        /// </summary>
        public float ZoomFactor
        {
            get { return m_zoomFactor; }
            set
            {
                m_zoomFactor = (value < MinZoomFactor) ? MinZoomFactor : value;
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// World point at the middle of the view.
        /// </summary>
        public Point Centre
        {
            get { return m_centre; }
            set
            {
                m_centre = value;
                this.InvalidateVisual();
            }
        }
        #endregion // Properties

        #region Constructor(s)
        public Viewport2D()
        {
            this.ActionManager = new ActionManager();
            this.GeometrySource = new ObservableCollection<Viewport2DGeometry>();
            this.GeometrySource.CollectionChanged += (s, e) => this.InvalidateVisual();
            this.Controllers = new ObservableCollection<ViewportUserControl>();
            this.Controllers.CollectionChanged += OnControllersChanged;
            this.Focusable = true;
        }
        #endregion // Constructor(s)

        #region Public Methods
        public Point ViewToWorld(Point viewPoint)
        {
            return (new Point(m_centre.X + (viewPoint.X - this.ActualWidth / 2) * m_zoomFactor,
                m_centre.Y + (viewPoint.Y - this.ActualHeight / 2) * m_zoomFactor));
        }

        public Point WorldToView(Point worldPoint)
        {
            return (new Point((worldPoint.X - m_centre.X) / m_zoomFactor + this.ActualWidth / 2,
                (worldPoint.Y - m_centre.Y) / m_zoomFactor + this.ActualHeight / 2));
        }

        /// <summary>
        /// Moves the view by a world offset.
        /// </summary>
        public void Pan(Vector worldDelta)
        {
            this.Centre = m_centre + worldDelta;
        }
        #endregion // Public Methods

        #region Overrides
        protected override void OnRender(DrawingContext drawingContext)
        {
            // A transparent background so the whole area takes mouse input.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
            foreach (Viewport2DGeometry geometry in this.GeometrySource)
                geometry.Render(drawingContext, this);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            this.ActionManager.OnMouseDown(this, e);
            this.InvalidateVisual();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            this.ActionManager.OnMouseUp(this, e);
            this.InvalidateVisual();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.ActionManager.OnMouseMove(this, e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            this.ActionManager.OnMouseWheel(this, e);
        }
        #endregion // Overrides

        #region Private Methods
        private void OnControllersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ViewportUserControl control in e.OldItems)
                    this.ActionManager.UnregisterMouseCommands(control);
            }
            if (e.NewItems != null)
            {
                foreach (ViewportUserControl control in e.NewItems)
                    control.RegisterActionsWithManager(this.ActionManager);
            }
        }
        #endregion // Private Methods
    } // Viewport2D
} // LORVIVIO.Base.Windows.Controls.WpfViewport2D namespace
