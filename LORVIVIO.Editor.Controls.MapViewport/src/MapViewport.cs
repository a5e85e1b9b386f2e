using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using LORVIVIO.Editor.Controls.MapViewport.Annotations;

namespace LORVIVIO.Editor.Controls.MapViewport
{
    /// <summary>
    /// The map view: a zoom canvas holding the background image, the map layers and the overlay's
    /// layers (drawn by the templates of <see cref="MapViewportTemplates"/>), with the annotations
    /// drawn on a layer of their own above them at their map positions. Map positions have y up.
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
        /// Identifies the <see cref="ForegroundLayers"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ForegroundLayersProperty =
            DependencyProperty.Register(
                "ForegroundLayers",
                typeof(IEnumerable),
                typeof(MapViewport),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="BackgroundImage"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundImageProperty =
            DependencyProperty.Register(
                "BackgroundImage",
                typeof(ImageSource),
                typeof(MapViewport),
                new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="BackgroundBounds"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundBoundsProperty =
            DependencyProperty.Register(
                "BackgroundBounds",
                typeof(Rect),
                typeof(MapViewport),
                new PropertyMetadata(Rect.Empty, OnBackgroundBoundsChanged));

        /// <summary>
        /// Identifies the ScaleExponent attached property: the zoom canvas's scale as a power of
        /// two, inherited by the layers' components, which grow against the zoom by it.
        /// </summary>
        public static readonly DependencyProperty ScaleExponentProperty =
            DependencyProperty.RegisterAttached(
                "ScaleExponent",
                typeof(double),
                typeof(MapViewport),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// The background image, over the map area of <see cref="BackgroundBounds"/>.
        /// </summary>
        private readonly Image _backgroundLayer;

        /// <summary>
        /// The layer showing the <see cref="ForegroundLayers"/>.
        /// </summary>
        private readonly MapLayer _foregroundLayer;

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
            DependencyPropertyDescriptor.FromProperty(Editor.Controls.ZoomCanvas.ZoomCanvas.ScaleProperty, typeof(Editor.Controls.ZoomCanvas.ZoomCanvas))
                .AddValueChanged(this._zoomCanvas, (s, e) => SetScaleExponent(this, Math.Log(this._zoomCanvas.Scale.X, 2.0)));

            this._backgroundLayer = new Image { Stretch = Stretch.Fill };
            this._backgroundLayer.SetBinding(Image.SourceProperty, new Binding("BackgroundImage") { Source = this });

            // Each overlay layer is drawn by the template the selector gives it.
            MapViewportTemplates templates = new MapViewportTemplates();
            templates.InitializeComponent();
            this.Resources.MergedDictionaries.Add(templates);
            this._foregroundLayer = new MapLayer { ItemTemplateSelector = (DataTemplateSelector)templates["ForegroundLayerTemplateSelector"] };
            this._foregroundLayer.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ForegroundLayers") { Source = this });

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
        /// Gets or sets the overlay's layers, shown above the map layers.
        /// </summary>
        public IEnumerable ForegroundLayers
        {
            get { return (IEnumerable)this.GetValue(ForegroundLayersProperty); }
            set { this.SetValue(ForegroundLayersProperty, value); }
        }

        /// <summary>
        /// Gets or sets the image shown under all layers.
        /// </summary>
        public ImageSource BackgroundImage
        {
            get { return (ImageSource)this.GetValue(BackgroundImageProperty); }
            set { this.SetValue(BackgroundImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the map area the background image covers.
        /// </summary>
        public Rect BackgroundBounds
        {
            get { return (Rect)this.GetValue(BackgroundBoundsProperty); }
            set { this.SetValue(BackgroundBoundsProperty, value); }
        }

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
        /// Gets the scale exponent an element inherits from its map viewport.
        /// </summary>
        public static double GetScaleExponent(DependencyObject element)
        {
            return (double)element.GetValue(ScaleExponentProperty);
        }

        /// <summary>
        /// Sets the scale exponent of an element and the elements below it.
        /// </summary>
        public static void SetScaleExponent(DependencyObject element, double value)
        {
            element.SetValue(ScaleExponentProperty, value);
        }

        /// <summary>
        /// Places the background image over its map area (its top is the area's top, y negated).
        /// </summary>
        private static void OnBackgroundBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image image = ((MapViewport)d)._backgroundLayer;
            Rect bounds = (Rect)e.NewValue;
            if (bounds.IsEmpty)
            {
                return;
            }

            Canvas.SetLeft(image, bounds.Left);
            Canvas.SetTop(image, -bounds.Bottom);
            image.Width = bounds.Width;
            image.Height = bounds.Height;
        }

        /// <summary>
        /// Shows the new annotation collection on the annotation layer.
        /// </summary>
        private static void OnAnnotationsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapViewport)d)._annotationLayer.ItemsSource = e.NewValue as AnnotationCollection;
        }

        /// <summary>
        /// Puts the layers on the zoom canvas in order: the background image first, the overlay's
        /// layers after the map layers, the annotation layer last.
        /// </summary>
        private void RebuildLayers()
        {
            this._zoomCanvas.Children.Clear();
            this._zoomCanvas.Children.Add(this._backgroundLayer);
            foreach (MapLayer layer in this._layers)
            {
                this._zoomCanvas.Children.Add(layer);
            }

            this._zoomCanvas.Children.Add(this._foregroundLayer);
            this._zoomCanvas.Children.Add(this._annotationLayer);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.MapViewport {Class}
} // LORVIVIO.Editor.Controls.MapViewport {Namespace}
