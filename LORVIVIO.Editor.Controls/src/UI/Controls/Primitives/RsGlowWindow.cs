using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// The layered window that draws the glow along one edge of a window with a
    /// <see cref="RsWindowChromeBorder"/>; when the window can be resized, pressing on the glow
    /// starts resizing the window from that edge. Changes made while the border defers them are
    /// applied together by <see cref="CommitChanges"/>.
    /// </summary>
    internal class RsGlowWindow : HwndWrapper
    {
        #region Fields
        /// <summary>
        /// The thickness of the glow in pixels.
        /// </summary>
        private const int GlowSize = 9;

        /// <summary>
        /// The border of the window the glow belongs to.
        /// </summary>
        private readonly RsWindowChromeBorder _border;

        /// <summary>
        /// The edge of the window the glow lies along.
        /// </summary>
        private readonly Dock _orientation;

        /// <summary>
        /// The glow bitmaps made for the current colour, indexed by part.
        /// </summary>
        private readonly GlowBitmap[] _bitmaps = new GlowBitmap[16];

        private Color _activeGlowColor;
        private Color _inactiveGlowColor;
        private bool _isActive;
        private bool _isVisible;
        private int _left;
        private int _top;
        private int _width;
        private int _height;
        private bool _positionChanged;
        private bool _renderChanged;
        private bool _visibilityChanged;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsGlowWindow"/> class.
        /// </summary>
        /// <param name="border">The border of the window the glow belongs to.</param>
        /// <param name="orientation">The edge the glow lies along.</param>
        /// <param name="resizable">A value indicating whether the glow resizes the window.</param>
        public RsGlowWindow(RsWindowChromeBorder border, Dock orientation, bool resizable)
        {
            this._border = border ?? throw new ArgumentNullException(nameof(border));
            this._orientation = orientation;
            this.CanBeUsedToResize = resizable;
            this._activeGlowColor = border.ActiveGlowColour;
            this._inactiveGlowColor = border.InactiveGlowColour;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the colour of the glow while the window is active.
        /// </summary>
        public Color ActiveGlowColor
        {
            get { return this._activeGlowColor; }
            set { this.UpdateRender(ref this._activeGlowColor, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether pressing on the glow resizes the window.
        /// </summary>
        public bool CanBeUsedToResize { get; set; }

        /// <summary>
        /// Gets a value indicating whether there are changes that <see cref="CommitChanges"/>
        /// has not applied yet.
        /// </summary>
        public bool HasChangesToCommit => this._positionChanged || this._renderChanged || this._visibilityChanged;

        /// <inheritdoc />
        public override int Height
        {
            get { return this._height; }
            set { this.UpdatePosition(ref this._height, value); }
        }

        /// <summary>
        /// Gets or sets the colour of the glow while the window is inactive.
        /// </summary>
        public Color InactiveGlowColor
        {
            get { return this._inactiveGlowColor; }
            set { this.UpdateRender(ref this._inactiveGlowColor, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window the glow belongs to is active.
        /// </summary>
        public bool IsActive
        {
            get { return this._isActive; }
            set
            {
                if (this._isActive != value)
                {
                    this._isActive = value;
                    this._renderChanged = true;
                    this.CommitIfNotDeferred();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the glow is shown.
        /// </summary>
        public bool IsVisible
        {
            get { return this._isVisible; }
            set
            {
                if (this._isVisible != value)
                {
                    this._isVisible = value;
                    this._visibilityChanged = true;
                    this._renderChanged |= value;
                    this.CommitIfNotDeferred();
                }
            }
        }

        /// <inheritdoc />
        public override int Left
        {
            get { return this._left; }
            set { this.UpdatePosition(ref this._left, value); }
        }

        /// <inheritdoc />
        public override int Top
        {
            get { return this._top; }
            set { this.UpdatePosition(ref this._top, value); }
        }

        /// <inheritdoc />
        public override int Width
        {
            get { return this._width; }
            set { this.UpdatePosition(ref this._width, value); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Applies the pending changes of position, visibility and colour to the window.
        /// </summary>
        public void CommitChanges()
        {
            if (this._positionChanged || this._visibilityChanged)
            {
                WindowPosFlags flags = WindowPosFlags.SWP_NOACTIVATE | WindowPosFlags.SWP_NOZORDER | WindowPosFlags.SWP_NOOWNERZORDER;
                if (this._visibilityChanged)
                {
                    flags |= this._isVisible ? WindowPosFlags.SWP_SHOWWINDOW : WindowPosFlags.SWP_HIDEWINDOW;
                }

                NativeMethods.SetWindowPos(this.Handle, new Point(this._left, this._top), new Size(this._width, this._height), flags);
                this._positionChanged = false;
                this._visibilityChanged = false;
            }

            if (this._renderChanged && this._isVisible)
            {
                this.RenderLayeredWindow();
                this._renderChanged = false;
            }
        }

        /// <summary>
        /// Places the glow along its edge of the window it belongs to.
        /// </summary>
        public void UpdateWindowPos()
        {
            RECT bounds = NativeMethods.GetWindowRect(this._border.Handle);
            switch (this._orientation)
            {
                case Dock.Left:
                    this.SetBounds(bounds.Left - GlowSize, bounds.Top - GlowSize, GlowSize, bounds.Height + (2 * GlowSize));
                    break;
                case Dock.Right:
                    this.SetBounds(bounds.Right, bounds.Top - GlowSize, GlowSize, bounds.Height + (2 * GlowSize));
                    break;
                case Dock.Top:
                    this.SetBounds(bounds.Left, bounds.Top - GlowSize, bounds.Width, GlowSize);
                    break;
                default:
                    this.SetBounds(bounds.Left, bounds.Bottom, bounds.Width, GlowSize);
                    break;
            }
        }

        /// <inheritdoc />
        protected override IntPtr CreateWindowCore()
        {
            IntPtr windowClass = new IntPtr((int)this.WindowClassAtom);
            return NativeMethods.CreateWindow(
                WindowExStyles.WS_EX_LAYERED | WindowExStyles.WS_EX_TOOLWINDOW,
                windowClass,
                WindowStyles.WS_CLIPCHILDREN | WindowStyles.WS_CLIPSIBLINGS | WindowStyles.WS_POPUP,
                this._border.Handle);
        }

        /// <inheritdoc />
        protected override void DisposeManagedResources()
        {
            this.ClearBitmaps();
        }

        /// <inheritdoc />
        protected override IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            switch (msg)
            {
                case 0x0021: // WM_MOUSEACTIVATE: the glow never takes activation.
                    return new IntPtr(3); // MA_NOACTIVATE
                case 0x0006: // WM_ACTIVATE
                    return IntPtr.Zero;
                case 0x0084: // WM_NCHITTEST
                    return new IntPtr(this.HitTest(lParam));
                case 0x00A1: // WM_NCLBUTTONDOWN
                case 0x00A3: // WM_NCLBUTTONDBLCLK
                    if (this.CanBeUsedToResize)
                    {
                        // The owner runs its own sizing loop from the edge the glow reports.
                        NativeMethods.SendMessage(this._border.Handle, msg, wParam, lParam);
                    }

                    return IntPtr.Zero;
            }

            return base.WndProc(hWnd, msg, wParam, lParam);
        }

        private static int SignedLow(IntPtr value)
        {
            return (short)(value.ToInt64() & 0xFFFF);
        }

        private static int SignedHigh(IntPtr value)
        {
            return (short)((value.ToInt64() >> 16) & 0xFFFF);
        }

        private void ClearBitmaps()
        {
            for (int i = 0; i < this._bitmaps.Length; i++)
            {
                this._bitmaps[i]?.Dispose();
                this._bitmaps[i] = null;
            }
        }

        private void CommitIfNotDeferred()
        {
            if (!this._border.ShouldDeferChanges)
            {
                this.CommitChanges();
            }
        }

        private void DrawPart(NativeBitmapDrawingContext dc, IntPtr screenDc, GlowBitmapPart part, int x, int y, int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return;
            }

            GlowBitmap bitmap = this._bitmaps[(int)part];
            if (bitmap == null)
            {
                bitmap = GlowBitmap.Create(screenDc, part, this._isActive ? this._activeGlowColor : this._inactiveGlowColor);
                this._bitmaps[(int)part] = bitmap;
            }

            dc.DrawBitmap(bitmap, new RECT(x, y, width, height));
        }

        private int HitTest(IntPtr lParam)
        {
            const int HTNOWHERE = 0;
            if (!this.CanBeUsedToResize)
            {
                return HTNOWHERE;
            }

            int x = SignedLow(lParam) - this._left;
            int y = SignedHigh(lParam) - this._top;
            switch (this._orientation)
            {
                case Dock.Left:
                    return y < 2 * GlowSize ? 13 : (y >= this._height - (2 * GlowSize) ? 16 : 10); // HTTOPLEFT, HTBOTTOMLEFT, HTLEFT
                case Dock.Right:
                    return y < 2 * GlowSize ? 14 : (y >= this._height - (2 * GlowSize) ? 17 : 11); // HTTOPRIGHT, HTBOTTOMRIGHT, HTRIGHT
                case Dock.Top:
                    return x < GlowSize ? 13 : (x >= this._width - GlowSize ? 14 : 12); // HTTOPLEFT, HTTOPRIGHT, HTTOP
                default:
                    return x < GlowSize ? 16 : (x >= this._width - GlowSize ? 17 : 15); // HTBOTTOMLEFT, HTBOTTOMRIGHT, HTBOTTOM
            }
        }

        private void RenderLayeredWindow()
        {
            if (this._width <= 0 || this._height <= 0)
            {
                return;
            }

            using (NativeBitmapDrawingContext dc = new NativeBitmapDrawingContext(this._width, this._height))
            {
                IntPtr screenDc = dc.ScreenDeviceContext;
                int w = this._width;
                int h = this._height;
                int g = GlowSize;
                switch (this._orientation)
                {
                    case Dock.Left:
                        this.DrawPart(dc, screenDc, GlowBitmapPart.CornerTopLeft, 0, 0, g, g);
                        this.DrawPart(dc, screenDc, GlowBitmapPart.LeftTop, 0, g, g, g);
                        this.DrawPart(dc, screenDc, GlowBitmapPart.Left, 0, 2 * g, g, h - (4 * g));
                        this.DrawPart(dc, screenDc, GlowBitmapPart.LeftBottom, 0, h - (2 * g), g, g);
                        this.DrawPart(dc, screenDc, GlowBitmapPart.CornerBottomLeft, 0, h - g, g, g);
                        break;
                    case Dock.Right:
                        this.DrawPart(dc, screenDc, GlowBitmapPart.CornerTopRight, 0, 0, g, g);
                        this.DrawPart(dc, screenDc, GlowBitmapPart.RightTop, 0, g, g, g);
                        this.DrawPart(dc, screenDc, GlowBitmapPart.Right, 0, 2 * g, g, h - (4 * g));
                        this.DrawPart(dc, screenDc, GlowBitmapPart.RightBottom, 0, h - (2 * g), g, g);
                        this.DrawPart(dc, screenDc, GlowBitmapPart.CornerBottomRight, 0, h - g, g, g);
                        break;
                    case Dock.Top:
                        this.DrawPart(dc, screenDc, GlowBitmapPart.TopLeft, 0, 0, g, g);
                        this.DrawPart(dc, screenDc, GlowBitmapPart.Top, g, 0, w - (2 * g), g);
                        this.DrawPart(dc, screenDc, GlowBitmapPart.TopRight, w - g, 0, g, g);
                        break;
                    default:
                        this.DrawPart(dc, screenDc, GlowBitmapPart.BottomLeft, 0, 0, g, g);
                        this.DrawPart(dc, screenDc, GlowBitmapPart.Bottom, g, 0, w - (2 * g), g);
                        this.DrawPart(dc, screenDc, GlowBitmapPart.BottomRight, w - g, 0, g, g);
                        break;
                }

                NativeMethods.UpdateLayeredWindow(this, dc.ScreenDeviceContext, dc.WindowDeviceContext, dc.Blend);
            }
        }

        private void SetBounds(int left, int top, int width, int height)
        {
            this.Left = left;
            this.Top = top;
            this.Width = width;
            this.Height = height;
        }

        private void UpdatePosition(ref int field, int value)
        {
            if (field != value)
            {
                field = value;
                this._positionChanged = true;
                this._renderChanged = true;
                this.CommitIfNotDeferred();
            }
        }

        private void UpdateRender(ref Color field, Color value)
        {
            if (field != value)
            {
                field = value;
                this.ClearBitmaps();
                this._renderChanged = true;
                this.CommitIfNotDeferred();
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsGlowWindow {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
