using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LORVIVIO.Editor.Controls.MapViewport.Annotations;

namespace LORVIVIO.Editor.Controls.MapViewport
{
    /// <summary>
    /// The map view: a zoom canvas holding the map layers, with the annotations drawn on a layer
    /// of their own above them at their map positions.
    /// </summary>
    public class MapViewport : UserControl
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="Annotations"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationsProperty =
            DependencyProperty.Register(
                "Annotations",
                typeof(AnnotationCollection),
                typeof(MapViewport),
                new PropertyMetadata(null, OnAnnotationsChanged));

        /// <summary>
        /// Private field for the <see cref="ZoomCanvas"/> property.
        /// </summary>
        private readonly ZoomCanvas.ZoomCanvas _zoomCanvas;

        /// <summary>
        /// The layer the annotations are shown on.
        /// </summary>
        private readonly MapLayer _annotationLayer;

        /// <summary>
        /// Private field for the <see cref="Layers"/> property.
        /// </summary>
        private readonly ObservableCollection<MapLayer> _layers;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="MapViewport"/> class with an empty
        /// annotation collection.
        /// </summary>
        public MapViewport()
        {
            this._zoomCanvas = new ZoomCanvas.ZoomCanvas();
            this._layers = new ObservableCollection<MapLayer>();
            this._layers.CollectionChanged += (s, e) => this.RebuildLayers();

            // Each annotation is shown by an AnnotationControl placed at its Position.
            this._annotationLayer = new MapLayer();
            FrameworkElementFactory control = new FrameworkElementFactory(typeof(AnnotationControl));
            this._annotationLayer.ItemTemplate = new DataTemplate() { VisualTree = control };
            Style containerStyle = new Style(typeof(ContentPresenter));
            containerStyle.Setters.Add(new Setter(Canvas.LeftProperty, new Binding("Position.X")));
            containerStyle.Setters.Add(new Setter(Canvas.TopProperty, new Binding("Position.Y")));
            this._annotationLayer.ItemContainerStyle = containerStyle;

            this.RebuildLayers();
            this.Content = this._zoomCanvas;
            this.Annotations = new AnnotationCollection();
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the annotations shown on the map.
        /// </summary>
        public AnnotationCollection Annotations
        {
            get { return (AnnotationCollection)this.GetValue(AnnotationsProperty); }
            set { this.SetValue(AnnotationsProperty, value); }
        }

        /// <summary>
        /// Gets the map layers, bottom first; the annotation layer always stays on top.
        /// </summary>
        public ObservableCollection<MapLayer> Layers
        {
            get { return this._layers; }
        }

        /// <summary>
        /// Gets the zoom canvas that scales and pans the layers.
        /// </summary>
        public ZoomCanvas.ZoomCanvas ZoomCanvas
        {
            get { return this._zoomCanvas; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Shows the new annotation collection on the annotation layer.
        /// </summary>
        private static void OnAnnotationsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapViewport)d)._annotationLayer.ItemsSource = e.NewValue as AnnotationCollection;
        }

        /// <summary>
        /// Puts the layers on the zoom canvas in order, with the annotation layer last.
        /// </summary>
        private void RebuildLayers()
        {
            this._zoomCanvas.Children.Clear();
            foreach (MapLayer layer in this._layers)
            {
                this._zoomCanvas.Children.Add(layer);
            }

            this._zoomCanvas.Children.Add(this._annotationLayer);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.MapViewport {Class}
} // LORVIVIO.Editor.Controls.MapViewport {Namespace}
