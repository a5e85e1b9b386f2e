using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents base implementation of an abstract class representing a glyph that is
    /// placed on the <see cref="RsChromeButton"/>.
    /// </summary>
    public abstract class RsChromeButtonGlyph : System.Windows.FrameworkElement
    {
        #region Fields
        /// <summary>
        /// The glyph size used to draw inside the chrome button.
        /// </summary>
        private const double GlyphSize = 10.0;

        /// <summary>
        /// The distance of the pen used to stroke lines with the glyph.
        /// </summary>
        private const double PenThickness = 1.0;

        /// <summary>
        /// The fixed width size of the chrome button.
        /// </summary>
        private const double SetWidth = 46.0;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsChromeButtonGlyph"/> class.
        /// </summary>
        static RsChromeButtonGlyph()
        {
            // Glyphs recompute their sizes when they are placed in a window or when that window's
            // maximized state changes.
            UIEnvironment.AddWindowChangedCallback<RsChromeButtonGlyph>(OnWindowChanged);
            UIEnvironment.AddInMaximizedWindowChangedCallback<RsChromeButtonGlyph>(OnInMaximizedWindowChanged);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the calculated size of the glyph in device independent pixels.
        /// </summary>
        protected Size CalculatedSize { get; private set; }

        /// <summary>
        /// Gets the size of the glyph scale in pixels.
        /// </summary>
        protected double ScaledGlyphSize { get; private set; }

        /// <summary>
        /// Gets the height of the chrome button scaled to the specified DPI.
        /// </summary>
        protected double ScaledHeight { get; private set; }

        /// <summary>
        /// Gets the pen thickness in pixels for the glyph.
        /// </summary>
        protected double ScaledThickness { get; private set; }

        /// <summary>
        /// Gets the width of the chrome button scaled to the specified DPI.
        /// </summary>
        protected double ScaledWidth { get; private set; }

        /// <summary>
        /// Gets the pen thickness for the glyph in device independent pixels.
        /// </summary>
        protected double Thickness { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Recalculates any render assets necessary when rendering the button glyph.
        /// </summary>
        /// <param name="scale">Scale factor for current dots per inch.</param>
        protected virtual void InvalidateRenderAssets(double scale)
        {
        }

        /// <summary>
        /// Defines the asked for glyph size.
        /// </summary>
        /// <param name="availableSize">The size asked for.</param>
        /// <returns>The desired size to respect when invoking the arrange layout.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // The desired size is always the calculated button size, whatever space is offered;
            // before the first refresh it is an empty size.
            return this.CalculatedSize;
        }

        /// <summary>
        /// Called when the value of the <see cref="UIElement.DpiScaleX"/> or
        /// <see cref="UIElement.DpiScaleY"/> property changes.
        /// </summary>
        /// <param name="oldDpi">The old <see cref="DpiScale"/> value.</param>
        /// <param name="newDpi">The new <see cref="DpiScale"/> value.</param>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            // A DPI change keeps the current maximized state and recomputes every pixel-snapped
            // value for the new scale.
            bool maximized = UIEnvironment.GetInMaximizedWindow(this);
            this.UpdateScaledValues(maximized, newDpi.DpiScaleX);
            // The render assets depend on the scaled values, so they are rebuilt only after
            // UpdateScaledValues has run.
            this.InvalidateRenderAssets(newDpi.DpiScaleX);
            base.OnDpiChanged(oldDpi, newDpi);
        }

        /// <summary>
        /// Called when the parent window has been maximized or restored - this is normally
        /// called before the <see cref="OnDpiChanged"/> method but when the user resizes
        /// the window is not.
        /// </summary>
        /// <param name="maximized">
        /// A value indicating whether the parent window is maximized.
        /// </param>
        protected virtual void OnParentWindowStateChangedOverride(bool maximized)
        {
        }

        /// <summary>
        /// Called when the in-maximized window state has changed - this can be when the
        /// element is added to a header.
        /// </summary>
        /// <param name="source">The object this property is being called on.</param>
        /// <param name="oldValue">The value of the old state.</param>
        /// <param name="newValue">The value of the new state.</param>
        private static void OnInMaximizedWindowChanged(
            DependencyObject source,
            bool oldValue,
            bool newValue)
        {
            RsChromeButtonGlyph @this = (RsChromeButtonGlyph)source;
            // The new maximized state is taken from the callback value rather than read from the
            // window.
            @this.Refresh(newValue);
        }

        /// <summary>
        /// Called when the parent window for the current template has changed.
        /// </summary>
        /// <param name="source">The object this property is being called on.</param>
        /// <param name="oldValue">The value of the old element.</param>
        /// <param name="newValue">The value of the new element.</param>
        private static void OnWindowChanged(
            DependencyObject source,
            WindowInfo oldValue,
            WindowInfo newValue)
        {
            // A null window, as when the glyph leaves a window, is ignored and the last computed
            // sizes are kept.
            if (newValue != null)
            {
                RsChromeButtonGlyph @this = (RsChromeButtonGlyph)source;
                @this.OnWindowChanged(newValue.Window);
            }
        }

        /// <summary>
        /// Called when the parent window for the current element has changed.
        /// </summary>
        /// <param name="window">The new value window value.</param>
        private void OnWindowChanged(Window window)
        {
            bool maximized = window.WindowState == WindowState.Maximized;
            this.Refresh(maximized);
        }

        /// <summary>
        /// Refreshes the caption button based on the specified maximized state.
        /// </summary>
        /// <param name="maximized">
        /// A value indicating whether the parent window is maximized or not.
        /// </param>
        private void Refresh(bool maximized)
        {
            // The order matters: the sizes come first, then derived classes see the new state,
            // then the assets are rebuilt from both.
            double scale = this.GetDpiScale();
            this.UpdateScaledValues(maximized, scale);
            this.OnParentWindowStateChangedOverride(maximized);
            this.InvalidateRenderAssets(scale);
            this.InvalidateMeasure();
            // Layout is forced at once so that the new desired size applies before the next
            // render.
            this.UpdateLayout();
        }

        /// <summary>
        /// Calculates the scaled values of these control based on the current window and
        /// display state.
        /// </summary>
        /// <param name="maximized">
        /// A value indicating whether the parent window is maximized or not.
        /// </param>
        /// <param name="scale">
        /// The scale factor for the current dots per inch.
        /// </param>
        private void UpdateScaledValues(bool maximized, double scale)
        {
            double dipsToBitmap = 1.0 / scale;

            // The glyph size is floored to whole device pixels; for example, at 1.25x, 10 becomes
            // 12.
            this.ScaledGlyphSize = Math.Floor(GlyphSize * scale);

            // We use a fixed value of 46 for the width of this control, which means we
            // shouldn't deviate by too much. If we don't do the calculation against the
            // exact number though a 1px boarder will potentially appears around the
            // close button and/or the glyph can be blurry in parts.
            this.ScaledWidth = Math.Ceiling(SetWidth * scale);
            // The width is made to differ from the glyph size by an even number, so the glyph is
            // centred on whole pixels. For example, at 1.25x, ceil(57.5) = 58 and 58 - 12 = 46 is
            // even; at 1.5x, 69 - 15 = 54 is even too.
            double rem = (this.ScaledWidth - this.ScaledGlyphSize) % 2;
            if (DoubleUtil.IsNotZero(rem))
            {
                this.ScaledWidth++;
            }

            // The button is shorter in a maximized window; for example, at 1.25x the height is 27
            // px maximized and 36 px restored.
            this.ScaledHeight = maximized ? 21.0 : 28.5;
            this.ScaledHeight = Math.Ceiling(this.ScaledHeight * scale);

            double width = this.ScaledWidth * dipsToBitmap;
            double height = this.ScaledHeight * dipsToBitmap;
            this.CalculatedSize = new Size(width, height);

            // The pen thickness is floored to whole pixels; for example, 1 px at 1.25x and 2 px at
            // 2x.
            this.ScaledThickness = Math.Floor(PenThickness * scale);
            this.Thickness = this.ScaledThickness * dipsToBitmap;
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Controls.Primitives
