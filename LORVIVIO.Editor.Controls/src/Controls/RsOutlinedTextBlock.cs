/*
 * Draws text as vector geometry so that it can be both stroked with an outline pen and filled with
 * a brush, instead of rendering glyphs directly. Three caches work together: a FormattedText built
 * from the text and font settings, a Geometry built from it on demand, and a Pen rebuilt when
 * Stroke or StrokeThickness changes. Changing Text discards the FormattedText, while other
 * typographic changes patch it in place; either way the geometry is dropped and measure and render
 * are invalidated. Measure and arrange push the available size into the FormattedText as width and
 * height limits before the geometry is built at render time.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace LORVIVIO.Editor.Controls
{
    [ContentProperty("Text")]
    public class RsOutlinedTextBlock : FrameworkElement
    {
        /// <summary>
        /// Null until the first measure or render, and set back to null when Text changes, because
        /// the string of an existing FormattedText cannot be altered.
        /// </summary>
        private FormattedText _FormattedText;

        /// <summary>
        /// Derived from _FormattedText; any change to formatting or layout bounds nulls it so that
        /// EnsureGeometry rebuilds it in the next OnRender.
        /// </summary>
        private Geometry _TextGeometry;

        /// <summary>
        /// Replaced only by UpdatePen, which the constructor and the stroke properties' change
        /// callback call.
        /// </summary>
        private Pen _Pen;

        /// <summary>
        /// Fill only affects rendering: it is the brush passed to the second DrawGeometry call in
        /// OnRender and is not baked into the geometry, so changing it needs no geometry rebuild.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender, null, null));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender, StrokePropertyChangedCallback, null));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, StrokePropertyChangedCallback, null));

        public static readonly DependencyProperty FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner(typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public static readonly DependencyProperty FontSizeProperty = TextElement.FontSizeProperty.AddOwner(typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public static readonly DependencyProperty FontStretchProperty = TextElement.FontStretchProperty.AddOwner(typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public static readonly DependencyProperty FontStyleProperty = TextElement.FontStyleProperty.AddOwner(typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public static readonly DependencyProperty FontWeightProperty = TextElement.FontWeightProperty.AddOwner(typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        /// <summary>
        /// Text uses the invalidating callback rather than the updating one, since the text of an
        /// existing FormattedText cannot be replaced.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(OnFormattedTextInvalidated));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public static readonly DependencyProperty TextEffectsProperty = TextElement.TextEffectsProperty.AddOwner(typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(OnFormattedTextUpdated));

        /// <summary>
        /// Defaults to NoWrap, which UpdateFormattedText turns into a single-line limit.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(RsOutlinedTextBlock), new FrameworkPropertyMetadata(TextWrapping.NoWrap, OnFormattedTextUpdated));

        private void UpdatePen()
        {
            // Round caps and joins keep the outline smooth at sharp glyph corners, where a mitered
            // join would extend outward as a spike.
            this._Pen = new Pen(Stroke, StrokeThickness) { DashCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round, StartLineCap = PenLineCap.Round, };
            InvalidateVisual();
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public TextEffectCollection TextEffects
        {
            get { return (TextEffectCollection)GetValue(TextEffectsProperty); }
            set { SetValue(TextEffectsProperty, value); }
        }

        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        #region Constructors

        public RsOutlinedTextBlock()
        {
            // Runs once: it unsubscribes itself first, so later Loaded events, such as after the
            // element is attached to a new parent, do not bind again.
            void OnFirstLoad(object sender, RoutedEventArgs e)
            {
                Loaded -= OnFirstLoad;
                
                // Fill follows the TextElement.Foreground value this element inherits from its
                // ancestors, so the text takes on the surrounding foreground unless Fill was given
                // its own value.
                MatchSetBinding(FillProperty, TextElement.ForegroundProperty);
                MatchSetBinding(FontFamilyProperty, TextElement.FontFamilyProperty);
                MatchSetBinding(FontStyleProperty, TextElement.FontStyleProperty);
                MatchSetBinding(FontStretchProperty, TextElement.FontStretchProperty);
                MatchSetBinding(FontSizeProperty, TextElement.FontSizeProperty);
                MatchSetBinding(TextEffectsProperty, TextElement.FontSizeProperty);
            }

            void MatchSetBinding(DependencyProperty source, DependencyProperty target)
            {
                // Returns early when the current value is not the same object as the default
                // metadata value, since the comparison is between boxed objects; only properties
                // still holding that default object get bound.
                if (GetValue(source) != source.DefaultMetadata.DefaultValue)
                {
                    return;
                }

                // The binding reads the TextElement property on this same element, which carries
                // values inherited from ancestors, and flows one way into the element's own
                // property.
                var binding = new System.Windows.Data.Binding
                {
                    Source = this,
                    Path = new PropertyPath(target),
                    Mode = System.Windows.Data.BindingMode.OneWay,
                };
                SetBinding(source, binding);
            }

            // Starts with an empty, locally set decoration collection; its change callback fires
            // but finds no FormattedText yet, so it only invalidates measure and render.
            TextDecorations = new TextDecorationCollection();
            Loaded += OnFirstLoad;
            // Builds the initial pen from the default Stroke and StrokeThickness, because the
            // stroke callback only runs on later changes; with a null pen OnRender would draw no
            // outline.
            UpdatePen();
        }
        #endregion Constructors

        #region Overridden Methods
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Rebuilds the geometry here if arrange or a property change discarded it.
            EnsureGeometry();

            // The outline is drawn first and the fill painted over it, so the fill hides the inner
            // half of the stroke and only the outer half shows; with StrokeThickness 4, about 2
            // units of outline appear around each glyph.
            drawingContext.DrawGeometry(null, _Pen, _TextGeometry);
            drawingContext.DrawGeometry(Fill, null, _TextGeometry);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            EnsureFormattedText();

            var desiredWidth = availableSize.Width;
            var maxTextHeight = availableSize.Height;

            // An infinite available width, as inside a horizontal StackPanel, is capped by
            // Math.Min to a finite limit before it reaches the FormattedText.
            _FormattedText.MaxTextWidth = Math.Min(3579139, desiredWidth);
            // Keeps the height limit strictly positive: an available height of 0 becomes 0.0001.
            _FormattedText.MaxTextHeight = Math.Max(0.0001, maxTextHeight);

            // Rounds the text extent up to whole units, so 42.3 by 15.96 becomes 43 by 16 and the
            // element never asks for less room than the text uses.
            return new Size(Math.Ceiling(_FormattedText.Width), Math.Ceiling(_FormattedText.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            EnsureFormattedText();
            // Re-applies the final width so wrapping, alignment and trimming are laid out within
            // the arranged box, which can differ from the size offered at measure.
            _FormattedText.MaxTextWidth = finalSize.Width;
            _FormattedText.MaxTextHeight = Math.Max(0.0001, finalSize.Height);

            // Do not cache geometry from previous render pass; it will be incorrect if the FormattedText was reconstructed.
            _TextGeometry = null;

            // Takes all the space it is given rather than the measured text size.
            return finalSize;
        }
        #endregion

        #region Private Static Methods
        private static void OnFormattedTextInvalidated(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var source = (RsOutlinedTextBlock)dependencyObject;

            // The FormattedText is dropped rather than patched, because its string is fixed at
            // construction; EnsureFormattedText recreates it on the next measure or render.
            source._FormattedText = null;
            source._TextGeometry = null;

            // Measure must be invalidated as well as render, since new text can change the desired
            // size.
            source.InvalidateMeasure();
            source.InvalidateVisual();
        }

        private static void OnFormattedTextUpdated(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var source = (RsOutlinedTextBlock)dependencyObject;
            // Patches the existing FormattedText in place; before the first measure it is still
            // null, UpdateFormattedText returns at once, and the new values are picked up when the
            // text is created.
            source.UpdateFormattedText();

            // The cached geometry still reflects the old formatting, so it is discarded.
            source._TextGeometry = null;

            source.InvalidateMeasure();
            source.InvalidateVisual();
        }

        private static void StrokePropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as RsOutlinedTextBlock)?.UpdatePen();
        }
        #endregion

        #region Private Methods

        private void EnsureFormattedText()
        {
            // A cached FormattedText whose Height is 0 is treated as unusable and is rebuilt as
            // well.
            if (_FormattedText != null && _FormattedText.Height != 0)
            {
                return;
            }

            // Create a FormattedText
            _FormattedText = new FormattedText(
                textToFormat: Text ?? "",
                culture: CultureInfo.CurrentUICulture,
                flowDirection: FlowDirection,
                typeface: new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                emSize: FontSize,
                foreground: Fill,
                pixelsPerDip: 1.0);

            // A null Text is formatted as an empty string and pixelsPerDip is fixed at 1.0; the
            // constructor takes only font and brush settings, so wrapping, alignment, trimming and
            // decorations are applied here to bring a new instance to the same state as a patched
            // one.
            UpdateFormattedText();
        }

        private void UpdateFormattedText()
        {
            // Property callbacks can run before the first measure, when no FormattedText exists
            // yet; their values are applied once it is created.
            if (_FormattedText == null)
            {
                return;
            }

            // Set TextWrapping.NoWrap via MaxLineCount
            _FormattedText.MaxLineCount = TextWrapping == TextWrapping.NoWrap ? 1 : int.MaxValue;

            // With MaxLineCount set just above, Wrap and WrapWithOverflow both allow unlimited
            // lines and behave alike here.
            _FormattedText.TextAlignment = TextAlignment;
            _FormattedText.Trimming = TextTrimming;

            // These setters apply to the whole text range, overriding the values that were given
            // to the constructor.
            _FormattedText.SetFontSize(FontSize);
            _FormattedText.SetFontStyle(FontStyle);
            _FormattedText.SetFontWeight(FontWeight);
            _FormattedText.SetFontFamily(FontFamily);
            _FormattedText.SetFontStretch(FontStretch);
            _FormattedText.SetTextDecorations(TextDecorations);
        }

        private void EnsureGeometry()
        {
            // The geometry is built once per invalidation and then reused across renders.
            if (_TextGeometry != null)
            {
                return;
            }

            EnsureFormattedText();
            // The geometry is anchored at the element's top-left corner; horizontal placement
            // within the width comes from the FormattedText's TextAlignment and MaxTextWidth.
            _TextGeometry = _FormattedText.BuildGeometry(new Point(0, 0));
        }

        #endregion
    }
}
