using System.CodeDom;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents a component that can be used as the header for a view group item.
    /// </summary>
    public class RsViewGroupHeaderControl : Control
    {
        /// <summary>
        /// Identifies the <see cref="TextureFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextureFillProperty;

        /// <summary>
        /// Identifies the <see cref="Texture"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextureProperty;

        /// <summary>
        /// Identifies the <see cref="Torn"/> routed event.
        /// </summary>
        internal static readonly RoutedEvent TornEvent;

        /// <summary>
        /// Identifies the <see cref="Texture"/> property data.
        /// </summary>
        private static readonly DependencyProperty<RsViewGroupHeaderControl, Brush> _texture;

        /// <summary>
        /// Identifies the <see cref="TextureFill"/> property data.
        /// </summary>
        private static readonly DependencyProperty<RsViewGroupHeaderControl, Brush> _textureFill;

        /// <summary>
        /// Identifies the <see cref="Torn"/> routed event.
        /// </summary>
        private static readonly RoutedEvent<RsViewGroupHeaderControl, ViewGroupHeaderTornEventArgs>
            _tornEvent;

        /// <summary>
        /// The private field used to control the dragging operations.
        /// </summary>
        private readonly DragController _dragController;

        /// <summary>
        /// Initializes static members of the <see cref="RsViewGroupHeaderControl"/> class.
        /// </summary>
        static RsViewGroupHeaderControl()
        {
            // Texture is read-only and is derived from TextureFill through its change callback, so
            // it is only set through the private setter.
            _texture.Initialise("Texture", PropertyOptions.ReadOnly);
            TextureProperty = _texture.Property;
            _textureFill.Initialise("TextureFill", OnTextureFillChanged);
            TextureFillProperty = _textureFill.Property;
            _tornEvent.InitialiseBubbleEvent("Torn");
            TornEvent = _tornEvent.Event;
            // Makes the control look up its default style keyed on its own type instead of the
            // base Control style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsViewGroupHeaderControl>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsViewGroupHeaderControl"/> class.
        /// </summary>
        public RsViewGroupHeaderControl()
        {
            _dragController = new DragController(this);
        }

        /// <summary>
        /// Occurs when the view group header control is torn. This is a routed event.
        /// </summary>
        internal event UIEventHandler<RsViewGroupHeaderControl, ViewGroupHeaderTornEventArgs> Torn
        {
            add { _tornEvent.Add(this, value); }
            remove { _tornEvent.Remove(this, value); }
        }

        /// <summary>
        /// Gets or sets the texture fill of the background.
        /// </summary>
        public Brush TextureFill
        {
            get { return _textureFill.GetValue(this); }
            set { _textureFill.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the brush to use for the texturing the background.
        /// </summary>
        public Brush Texture
        {
            get { return _texture.GetValue(this); }
            private set { _texture.SetValue(this, value); }
        }

        /// <summary>
        /// Adds a torn handler to the specified element.
        /// </summary>
        /// <param name="target">
        /// The element to add the handler to.
        /// </param>
        /// <param name="handler">
        /// The handler to add.
        /// </param>
        internal static void AddTornEventHandler(
            UIElement target,
            UIEventHandler<RsViewGroupHeaderControl, ViewGroupHeaderTornEventArgs> handler)
        {
            target.AddHandler(TornEvent, handler);
        }

        /// <summary>
        /// Called whenever the <see cref="UIElement.LostMouseCapture"/> is called on this
        /// instance.
        /// </summary>
        /// <param name="e">
        /// The event data associated with this event.
        /// </param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // Losing capture to another element ends the drag, so the dragging flag cannot stay
            // set without capture.
            _dragController.FinishDragOperation();
        }

        /// <summary>
        /// Called before the <see cref="UIElement.MouseLeftButtonDown"/> event occurs.
        /// </summary>
        /// <param name="e">
        /// A <see cref="MouseButtonEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            DependencyObject source = e.OriginalSource as DependencyObject;
            if (source != null)
            {
                // Only presses that start on the header itself or one of its descendants begin a
                // drag, not presses routed from elsewhere.
                if (this == source || source.HasVisualOrLogicalAncestor(this))
                {
                    _dragController.StartDragOperation(e);
                }
            }
        }

        /// <summary>
        /// Called before the <see cref="UIElement.MouseLeftButtonUp"/> event occurs.
        /// </summary>
        /// <param name="e">
        /// A <see cref="MouseButtonEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            _dragController.FinishDragOperation();
        }

        /// <summary>
        /// Called before the <see cref="UIElement.MouseMove"/> event occurs.
        /// </summary>
        /// <param name="e">
        /// A <see cref="MouseEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // A move without the left button held means the button-up was missed, so any stale
            // drag is ended here.
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                _dragController.UpdateDragOperation(e);
            }
            else
            {
                _dragController.FinishDragOperation();
            }
        }

        /// <summary>
        /// Indicates whether the specified brush is set and contains visible color information.
        /// </summary>
        /// <param name="brush">
        /// The brush to check.
        /// </param>
        /// <returns>
        /// True if the specified brush can be converted into texturemap; otherwise, false.
        /// </returns>
        private static bool HasTexture(Brush brush)
        {
            SolidColorBrush solid = brush as SolidColorBrush;
            if (solid == null)
            {
                // Any brush that is not a solid colour counts as visible; a null brush does not.
                return brush != null;
            }

            // A fully transparent solid colour gives no texture, so no drawing brush is built for
            // it.
            return solid.Color.A != 0;
        }

        /// <summary>
        /// Called whenever the value of the <see cref="TextureFill"/> property has been changed.
        /// </summary>
        /// <param name="source">
        /// The object in which the value has been changed.
        /// </param>
        /// <param name="oldValue">
        /// The old value that was assigned to the property.
        /// </param>
        /// <param name="newValue">
        /// The new value that was assigned to the property.
        /// </param>
        private static void OnTextureFillChanged(
            DependencyObject source, Brush oldValue, Brush newValue)
        {
            RsViewGroupHeaderControl header = (RsViewGroupHeaderControl)source;
            header.UpdateTexture(newValue);
        }

        /// <summary>
        /// Called whenever the user has torn the header away from it's parent.
        /// </summary>
        /// <param name="relativePoint">
        /// The point that was clicked relative to this header control.
        /// </param>
        private void OnTorn(Point relativePoint)
        {
            // Bubbles from this header, so ancestors that registered through AddTornEventHandler
            // receive the press point relative to this header.
            RaiseEvent(
                new ViewGroupHeaderTornEventArgs(relativePoint, this));
        }

        /// <summary>
        /// Updates the texture using the specified brush.
        /// </summary>
        /// <param name="brush">
        /// The brush to fill the texture with.
        /// </param>
        private void UpdateTexture(Brush brush)
        {
            if (!HasTexture(brush))
            {
                // Clearing the texture rather than building an invisible one leaves the background
                // untextured for null or transparent fills.
                Texture = null;
                return;
            }

            // Tiles a 4 by 5 unit cell in absolute units, so the dots keep a fixed size whatever
            // the header size. Each cell holds three 1 by 1 dots at (0,0), (0,4) and (2,2), making
            // a staggered dotted pattern.
            Texture = new DrawingBrush
            {
                TileMode = TileMode.Tile,
                Viewbox = new Rect(0.0, 0.0, 4.0, 5.0),
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(0.0, 0.0, 4.0, 5.0),
                ViewportUnits = BrushMappingMode.Absolute,
                Drawing = new GeometryDrawing
                {
                    Brush = brush,
                    Geometry = new GeometryGroup
                    {
                        Children = new GeometryCollection
                        {
                            new RectangleGeometry(new Rect(0.0, 0.0, 1.0, 1.0)),
                            new RectangleGeometry(new Rect(0.0, 4.0, 1.0, 1.0)),
                            new RectangleGeometry(new Rect(2.0, 2.0, 1.0, 1.0))
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Represents the object used to control the dragging operation.
        /// </summary>
        private class DragController
        {
            /// <summary>
            /// The header control object that this drag controller manages dragging for.
            /// </summary>
            private readonly RsViewGroupHeaderControl _element;

            /// <summary>
            /// A value indicating whether the dragging is currently happening in response to
            /// the mouse dragging.
            /// </summary>
            private bool _dragging;

            /// <summary>
            /// The screen coordinates of the origin point of the drag operation.
            /// </summary>
            private Point _originScreenPosition;

            /// <summary>
            /// The screen coordinates of this element the last time we've moved mouse.
            /// </summary>
            private Point _previousScreenPosition;

            /// <summary>
            /// The starting point of the dragging relative to the header control.
            /// </summary>
            private Point _startingRelativePoint;

            /// <summary>
            /// Initializes a new instance of the <see cref="DragController"/> class.
            /// </summary>
            /// <param name="element">
            /// The element to control.
            /// </param>
            public DragController(RsViewGroupHeaderControl element)
            {
                _element = element;
            }

            /// <summary>
            /// Finalizes the currently active dragging operation for this element.
            /// </summary>
            public void FinishDragOperation()
            {
                // Safe to call repeatedly, because the lost capture, button up and move handlers
                // can all call it for the same drag.
                if (_dragging)
                {
                    _dragging = false;
                    // Capture may already be gone, for example when this runs from
                    // OnLostMouseCapture, so it is only released when still held.
                    if (_element.IsMouseCaptured)
                    {
                        _element.ReleaseMouseCapture();
                    }
                }
            }

            /// <summary>
            /// Starts a new dragging operation off the back of the specified event args.
            /// </summary>
            /// <param name="e">
            /// The event data used to start the dragging operation.
            /// </param>
            public void StartDragOperation(MouseButtonEventArgs e)
            {
                if (!_dragging)
                {
                    // The drag only begins if capture succeeds, so move events keep arriving after
                    // the pointer leaves the header; without capture no tear could be detected.
                    if (_element.CaptureMouse())
                    {
                        _dragging = true;

                        Point p = e.GetPosition(_element);
                        _startingRelativePoint = p;

                        // Both the origin and the previous position start at the press point, so a
                        // move event reporting the same screen point cannot raise a tear.
                        _originScreenPosition = _element.PointToScreen(p);
                        _previousScreenPosition = _originScreenPosition;
                    }
                }
            }

            /// <summary>
            /// Updates the current dragging operation with the information contained within the
            /// specified event args.
            /// </summary>
            /// <param name="e">
            /// The event data associated with the most recent mouse event.
            /// </param>
            public void UpdateDragOperation(MouseEventArgs e)
            {
                if (_dragging)
                {
                    Point q = e.GetPosition(_element);
                    Point p = _element.PointToScreen(q);
                    // A tear needs both a real change in screen position and the pointer outside
                    // the header bounds; moves inside the header never tear.
                    if (p != _previousScreenPosition && this.IsOutsideOfContainer(e))
                    {
                        this.OnTorn();
                    }

                    // Updated after the tear check, so the comparison on the next move is against
                    // this event's position, not the origin.
                    _previousScreenPosition = p;
                }
            }

            /// <summary>
            /// Determines whether the view group item is outside of its dragging container.
            /// </summary>
            /// <param name="e">
            /// The event data for the mouse event that was last captured.
            /// </param>
            /// <returns>
            /// True if the mouse is currently outside of a this elements allowed container area.
            /// </returns>
            private bool IsOutsideOfContainer(MouseEventArgs e)
            {
                Point rPosition = e.GetPosition(_element);
                Size size = _element.RenderSize;
                // The bounds are inclusive: a point exactly on an edge, such as X equal to the
                // width, still counts as inside.
                if (rPosition.X < 0.0 || rPosition.X > size.Width ||
                    rPosition.Y < 0.0 || rPosition.Y > size.Height)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Called whenever the user is trying to tear a view away from it's parent.
            /// </summary>
            private void OnTorn()
            {
                // The drag is finished before the event is raised, releasing capture first, so
                // handlers that start their own drag or capture do not conflict with this
                // controller, and the tear fires only once per press.
                FinishDragOperation();
                _element.OnTorn(_startingRelativePoint);
            }
        }
    }
}
