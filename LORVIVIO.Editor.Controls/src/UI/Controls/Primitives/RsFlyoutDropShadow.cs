using System;
using System.Collections.Generic;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Native;
using WinInterop = System.Runtime.InteropServices;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents a set of methods that handle the creation, destruction and updating of the shadow form for a flyout
    /// target.
    /// </summary>
    public class RsFlyoutDropShadow
    {
        #region Private Classes
        /// <summary>
        /// A class that represents the shadow window for any flyout target.
        /// </summary>
        private class ShadowHwnd : HwndWrapper
        {
            /// <summary>
            /// The list of shadow bitmaps that have been drawn for the current system dpi.
            /// </summary>
            private readonly NativeBitmap[] _bitmaps;

            /// <summary>
            /// The value of the handle to the window that owns the shadow window.
            /// </summary>
            private readonly IntPtr _parent;

            /// <summary>
            /// The value that defines all the settings for the drop shadow.
            /// </summary>
            private readonly DropShadowSettings _settings;

            /// <summary>
            /// A value indicating whether the update of the layered window has been deferred.
            /// </summary>
            private bool _pendingDelayRender;

            #region Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="ShadowHwnd"/> class.
            /// </summary>
            /// <param name="settings">
            /// The settings that define how the shadow should be drawn.
            /// </param>
            /// <param name="parent">
            /// The handle of the parent relative to the shadow window.
            /// </param>
            public ShadowHwnd(DropShadowSettings settings, IntPtr parent)
                : base()
            {
                // The array holds one cached bitmap per DropShadowBitmap.Part, indexed by the
                // part's integer value, so its length must cover the highest part value in use.
                this._bitmaps = new NativeBitmap[21];
                this._settings = settings;
                this._parent = parent;
            }
            #endregion

            #region Properties
            /// <summary>
            /// Gets or sets the height of the window.
            /// </summary>
            public override int Height { get; set; }

            /// <summary>
            /// Gets or sets the x coordinate of the upper-left corner of the window.
            /// </summary>
            public override int Left { get; set; }

            /// <summary>
            /// Gets or sets the location of the target which this shadow represents.
            /// </summary>
            public RECT TargetBounds { get; set; }

            /// <summary>
            /// Gets or sets the y coordinate of the upper-left corner of the window.
            /// </summary>
            public override int Top { get; set; }

            /// <summary>
            /// Gets or sets the width of the window.
            /// </summary>
            public override int Width { get; set; }
            #endregion

            #region Methods
            /// <summary>
            /// Defers the update of the layered window until the next rendering pass.
            /// </summary>
            public void BeginDelayedRender()
            {
                // Guards against subscribing to Rendering twice, which would render the window
                // more than once per frame and leave a stray handler after a single cancel.
                if (this._pendingDelayRender)
                {
                    return;
                }

                this._pendingDelayRender = true;
                CompositionTarget.Rendering += this.CommitDelayedRender;
            }

            /// <summary>
            /// Cancels a deferred update of the layered window if one is pending.
            /// </summary>
            public void CancelDelayedRender()
            {
                // Unsubscribing only when a render is pending keeps the flag and the Rendering
                // subscription in step.
                if (!this._pendingDelayRender)
                {
                    return;
                }

                this._pendingDelayRender = false;
                CompositionTarget.Rendering -= this.CommitDelayedRender;
            }

            /// <summary>
            /// Updates the layered window with the drop shadow bitmaps that should be drawn for the target belonging to
            /// this shadow window.
            /// </summary>
            public void RenderLayeredWindow()
            {
                // A layered window cannot be drawn into a zero-sized surface, so an empty target
                // leaves the last image in place instead of creating a drawing context.
                if (this.Width == 0 || this.Height == 0)
                {
                    return;
                }

                using (NativeBitmapDrawingContext dc =
                           new NativeBitmapDrawingContext(this.Width, this.Height))
                {
                    this.RenderLayeredWindow(dc);
                }
            }

            /// <summary>
            /// Processes the messages sent to the shadow window so that it never becomes activated.
            /// </summary>
            /// <param name="hWnd">The handle to the window that is being activated.</param>
            /// <param name="msg">The message ID.</param>
            /// <param name="wParam">The message's wParam value.</param>
            /// <param name="lParam">The message's lParam value.</param>
            /// <returns>
            /// The appropriate return value depends on the message code; for details, see the message topics.
            /// </returns>
            protected override IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
            {
                switch ((HandledWindowMessage)msg)
                {
                    // Swallowing activation keeps focus on the flyout target rather than moving it
                    // to the shadow behind it.
                    case HandledWindowMessage.WM_ACTIVATE:
                        return IntPtr.Zero;
                    case HandledWindowMessage.WM_WINDOWPOSCHANGING:
                        // SWP_NOACTIVATE is added to every position change before the default
                        // procedure sees it, so no move or resize of the shadow can activate it.
                        WINDOWPOS windowPos = (WINDOWPOS)WinInterop.Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                        windowPos.Flags |= WindowPosFlags.SWP_NOACTIVATE;
                        WinInterop.Marshal.StructureToPtr(windowPos, lParam, true);
                        return base.WndProc(hWnd, msg, wParam, lParam);
                }
                return base.WndProc(hWnd, msg, wParam, lParam);
            }

            /// <summary>
            /// When overridden in a derived class, creates the window.
            /// </summary>
            /// <returns>
            /// The handle to the newly created window.
            /// </returns>
            protected override IntPtr CreateWindowCore()
            {
                // The class atom is passed in place of a class name pointer, as CreateWindow
                // accepts an atom in the low word of that argument.
                IntPtr wndClass = new IntPtr((int)this.WindowClassAtom);

                // Layered allows per-pixel alpha through UpdateLayeredWindow, tool window keeps
                // the shadow off the taskbar, and transparent lets mouse input pass through to
                // windows beneath.
                return NativeMethods.CreateWindow(
                    WindowExStyles.WS_EX_LAYERED | WindowExStyles.WS_EX_TOOLWINDOW |
                    WindowExStyles.WS_EX_TRANSPARENT,
                    wndClass,
                    WindowStyles.WS_CLIPCHILDREN | WindowStyles.WS_CLIPSIBLINGS | WindowStyles.WS_POPUP,
                    this._parent);
            }

            /// <summary>
            /// When overridden in a derived class, destroys the window class.
            /// </summary>
            protected override void DestroyWindowClassCore()
            {
                // Intentionally empty, so disposing one shadow never unregisters the window class.
                return;
            }

            /// <summary>
            /// When overridden in a derived class, performs application-defined tasks associated with freeing,
            /// releasing, or resetting managed resources.
            /// </summary>
            protected override void DisposeManagedResources()
            {
                // Each cached bitmap is released and its slot cleared, so a later GetShadowBitmap
                // call would create a fresh one instead of using a disposed handle.
                for (int i = 0; i < this._bitmaps.Length; i++)
                {
                    this._bitmaps[i]?.Dispose();
                    this._bitmaps[i] = null;
                }
            }

            /// <summary>
            /// Commits the delayed render when the system is not busy applying layt pass, etc.
            /// </summary>
            private void CommitDelayedRender(Object sender, EventArgs e)
            {
                // Cancelling first unsubscribes from Rendering, so this runs once per
                // BeginDelayedRender rather than on every frame.
                this.CancelDelayedRender();
                this.RenderLayeredWindow();
            }

            /// <summary>
            /// Creates the highlight block that is used to draw the highlight element for this window when
            /// the menu drop shadow type is set to be a menu bar item.
            /// </summary>
            /// <param name="dc">
            /// The device context that the created bitmap will be compatible with.
            /// </param>
            /// <returns>
            /// The newly created bitmap that contains the highlight block.
            /// </returns>
            private NativeBitmap CreateHighlightBlock(NativeBitmapDrawingContext dc)
            {
                int width = (int)this._settings.PlacementTargetSize.Width;
                Color color = this._settings.Background;
                // Alpha is forced to 255 so the one-pixel highlight line is opaque even when the
                // background colour is translucent.
                color = Color.FromArgb(255, color.R, color.G, color.B);
                return DropShadowBitmap.Create(dc.ScreenDeviceContext, width, 1, color);
            }

            /// <summary>
            /// Draws the shadow that belongs to the bottom-center bit of the shadow.
            /// </summary>
            /// <param name="dc">
            /// The device context to the layered window that is being updated.
            /// </param>
            private void DrawBottomShadow(NativeBitmapDrawingContext dc)
            {
                DropShadowBitmap.Part p1Part = DropShadowBitmap.Part.BottomLeft;
                NativeBitmap shadowP1 = this.GetShadowBitmap(dc, p1Part);
                DropShadowBitmap.Part p2Part = DropShadowBitmap.Part.Bottom;
                NativeBitmap shadowP2 = this.GetShadowBitmap(dc, p2Part);
                DropShadowBitmap.Part p3Part = DropShadowBitmap.Part.BottomRight;
                NativeBitmap shadowP3 = this.GetShadowBitmap(dc, p3Part);

                // The straight top and bottom pieces only stretch across the target width less 4;
                // for a 200 wide target with 10 wide end pieces the gap is 196 - 20 = 176.
                int availableWidth = this.TargetBounds.Width - 4;
                int gap = 0;
                if (availableWidth > (shadowP1.Width + shadowP3.Width))
                {
                    gap = availableWidth - (shadowP1.Width + shadowP3.Width);
                }

                // Starts 16 in from the left edge of the shadow window, which itself begins 14
                // left of the target.
                int xOrigin = 16;
                // The bottom row sits 18 above the bottom edge, matching the 18 added below the
                // target in UpdateShadowWindowPosition.
                int yOrigin = this.Height - 18;
                // Each DrawBitmap return value advances the origin, so the end pieces and the
                // stretched middle sit edge to edge.
                xOrigin += dc.DrawBitmap(shadowP1, new POINT(xOrigin, yOrigin)).X;
                // A zero gap means the target is narrower than the two end pieces together, so the
                // middle is skipped and the ends abut.
                if (gap > 0)
                {
                    xOrigin += dc.DrawBitmap(shadowP2, new RECT(xOrigin, yOrigin, gap, shadowP2.Height)).X;
                }

                dc.DrawBitmap(shadowP3, new POINT(xOrigin, yOrigin));
            }

            /// <summary>
            /// Draws the shadow that belongs to the entire left hand side of the shadow.
            /// </summary>
            /// <param name="dc">
            /// The device context to the layered window that is being updated.
            /// </param>
            private void DrawLeftShadow(NativeBitmapDrawingContext dc)
            {
                DropShadowBitmap.Part topPart = DropShadowBitmap.Part.CornerTopLeft;
                NativeBitmap cornerTopLeftShadow = this.GetShadowBitmap(dc, topPart);

                DropShadowBitmap.Part p2Part = DropShadowBitmap.Part.LeftTop;
                NativeBitmap shadowP2 = this.GetShadowBitmap(dc, p2Part);
                DropShadowBitmap.Part p3Part = DropShadowBitmap.Part.Left;
                NativeBitmap shadowP3 = this.GetShadowBitmap(dc, p3Part);
                DropShadowBitmap.Part p4Part = DropShadowBitmap.Part.LeftBottom;
                NativeBitmap shadowP4 = this.GetShadowBitmap(dc, p4Part);

                DropShadowBitmap.Part bottomPart = DropShadowBitmap.Part.CornerBottomLeft;
                NativeBitmap cornerBottomLeftShadow = this.GetShadowBitmap(dc, bottomPart);

                int availableHeight = this.TargetBounds.Height;
                int gap = 0;
                if (availableHeight > (shadowP2.Height + shadowP4.Height))
                {
                    gap = availableHeight - (shadowP2.Height + shadowP4.Height);
                }

                int yOrigin = 0;

                // The top-left corner is drawn one pixel further left than the rest of the column.
                yOrigin += dc.DrawBitmap(cornerTopLeftShadow, new POINT(-1, yOrigin)).Y;

                yOrigin += dc.DrawBitmap(shadowP2, new POINT(0, yOrigin)).Y;
                if (gap > 0)
                {
                    yOrigin += dc.DrawBitmap(shadowP3, new RECT(0, yOrigin, shadowP3.Width, gap)).Y;
                }

                yOrigin += dc.DrawBitmap(shadowP4, new POINT(0, yOrigin)).Y;

                dc.DrawBitmap(cornerBottomLeftShadow, new POINT(0, yOrigin));
            }

            /// <summary>
            /// Draws the shadow that belongs to the entire right hand side of the shadow.
            /// </summary>
            /// <param name="dc">
            /// The device context to the layered window that is being updated.
            /// </param>
            private void DrawRightShadow(NativeBitmapDrawingContext dc)
            {
                DropShadowBitmap.Part topPart = DropShadowBitmap.Part.CornerTopRight;
                NativeBitmap cornerTopRightShadow = this.GetShadowBitmap(dc, topPart);

                DropShadowBitmap.Part p2Part = DropShadowBitmap.Part.RightTop;
                NativeBitmap shadowP2 = this.GetShadowBitmap(dc, p2Part);
                DropShadowBitmap.Part p3Part = DropShadowBitmap.Part.Right;
                NativeBitmap shadowP3 = this.GetShadowBitmap(dc, p3Part);
                DropShadowBitmap.Part p4Part = DropShadowBitmap.Part.RightBottom;
                NativeBitmap shadowP4 = this.GetShadowBitmap(dc, p4Part);

                DropShadowBitmap.Part bottomPart = DropShadowBitmap.Part.CornerBottomRight;
                NativeBitmap cornerBottomRightShadow = this.GetShadowBitmap(dc, bottomPart);

                int availableHeight = this.TargetBounds.Height;
                int gap = 0;
                if (availableHeight > (shadowP2.Height + shadowP4.Height))
                {
                    gap = availableHeight - (shadowP2.Height + shadowP4.Height);
                }

                // The right column sits 14 in from the right edge, matching the 14 added on each
                // side of the target width.
                int xOrigin = this.Width - 14;
                int yOrigin = 0;

                // Both right corners are drawn two pixels left of the column so they overlap the
                // top and bottom rows.
                yOrigin += dc.DrawBitmap(cornerTopRightShadow, new POINT(xOrigin - 2, yOrigin)).Y;

                yOrigin += dc.DrawBitmap(shadowP2, new POINT(xOrigin, yOrigin)).Y;
                if (gap > 0)
                {
                    yOrigin += dc.DrawBitmap(shadowP3, new RECT(xOrigin, yOrigin, shadowP3.Width, gap)).Y;
                }

                yOrigin += dc.DrawBitmap(shadowP4, new POINT(xOrigin, yOrigin)).Y;

                dc.DrawBitmap(cornerBottomRightShadow, new POINT(xOrigin - 2, yOrigin));
            }

            /// <summary>
            /// Draws the shadow that belongs to the top center-bit of the shadow.
            /// </summary>
            /// <param name="dc">
            /// The device context to the layered window that is being updated.
            /// </param>
            private void DrawTopShadow(NativeBitmapDrawingContext dc)
            {
                DropShadowBitmap.Part p1Part = DropShadowBitmap.Part.TopLeft;
                NativeBitmap shadowP1 = this.GetShadowBitmap(dc, p1Part);
                DropShadowBitmap.Part p2Part = DropShadowBitmap.Part.Top;
                NativeBitmap shadowP2 = this.GetShadowBitmap(dc, p2Part);
                DropShadowBitmap.Part p3Part = DropShadowBitmap.Part.TopRight;
                NativeBitmap shadowP3 = this.GetShadowBitmap(dc, p3Part);

                int availableWidth = this.TargetBounds.Width - 4;
                int gap = 0;
                if (availableWidth > (shadowP1.Width + shadowP3.Width))
                {
                    gap = availableWidth - (shadowP1.Width + shadowP3.Width);
                }

                int xOrigin = 16;
                int yOrigin = 0;
                xOrigin += dc.DrawBitmap(shadowP1, new POINT(xOrigin, yOrigin)).X;
                if (gap > 0)
                {
                    xOrigin += dc.DrawBitmap(shadowP2, new RECT(xOrigin, yOrigin, gap, shadowP2.Height)).X;
                }

                dc.DrawBitmap(shadowP3, new POINT(xOrigin, yOrigin));
            }

            /// <summary>
            /// Gets the location of the highlight block in relation to the top corner of the layered window.
            /// </summary>
            /// <returns>
            /// The point that describes the location of the highlight block.
            /// </returns>
            private POINT GetHighlightBlockLocation()
            {
                // Slot 18 must already hold a bitmap; this runs after DrawTopShadow, which fills
                // the top no-shadow slots used in MenuBarItem mode.
                NativeBitmap shadow = this._bitmaps[18];
                // The highlight block is placed 14 across and one pixel above the bottom of that
                // cached bitmap.
                return new POINT(14, shadow.Height - 1);
            }

            /// <summary>
            /// Gets the shadow drop bitmap that correspond to the specified bitmap part.
            /// </summary>
            /// <param name="dc">
            /// The device context to the layered window that is being updated.
            /// </param>
            /// <param name="bitmapPart">
            /// The part of the drop shadow that is being drawn.
            /// </param>
            /// <returns>
            /// The bitmap that corresponds to the specified part.
            /// </returns>
            private NativeBitmap GetShadowBitmap(
                NativeBitmapDrawingContext dc,
                DropShadowBitmap.Part bitmapPart)
            {
                DropShadowBitmap.Part actualPart = bitmapPart;
                // In TopExcluded and MenuBarItem modes every top piece is swapped for its
                // no-shadow variant, leaving the top edge unshaded.
                if (this.UseTopExclude())
                {
                    switch (bitmapPart)
                    {
                        case DropShadowBitmap.Part.Top:
                            actualPart = DropShadowBitmap.Part.TopNoShadow;
                            break;
                        case DropShadowBitmap.Part.TopLeft:
                            actualPart = DropShadowBitmap.Part.TopLeftNoShadow;
                            break;
                        case DropShadowBitmap.Part.TopRight:
                            actualPart = DropShadowBitmap.Part.TopRightNoShadow;
                            break;
                        case DropShadowBitmap.Part.CornerTopLeft:
                            actualPart = DropShadowBitmap.Part.CornerTopLeftNoShadow;
                            break;
                        case DropShadowBitmap.Part.CornerTopRight:
                            actualPart = DropShadowBitmap.Part.CornerTopRightNoShadow;
                            break;
                    }
                }

                // Bitmaps are created lazily on first use and reused for every later render until
                // the window is disposed.
                NativeBitmap bitmap = this._bitmaps[(int)actualPart];
                if (bitmap == null)
                {
                    bitmap = DropShadowBitmap.Create(dc.ScreenDeviceContext, actualPart, this._settings);
                    this._bitmaps[(int)actualPart] = bitmap;
                }

                return bitmap;
            }

            /// <summary>
            /// Updates the layered window with the drop shadow bitmaps that should be drawn for the target belonging to
            /// this shadow window.
            /// </summary>
            /// <param name="dc">
            /// The device context to the layered window that is being updated.
            /// </param>
            private void RenderLayeredWindow(NativeBitmapDrawingContext dc)
            {
                // The four sides are drawn before the highlight block, so the block is painted
                // over the shadow rather than under it.
                this.DrawBottomShadow(dc);
                this.DrawLeftShadow(dc);
                this.DrawRightShadow(dc);
                this.DrawTopShadow(dc);

                if (this._settings.Type == FlyoutDropShadowType.MenuBarItem)
                {
                    using (NativeBitmap highlightBlock = this.CreateHighlightBlock(dc))
                    {
                        dc.DrawBitmap(highlightBlock, this.GetHighlightBlockLocation());
                    }
                }

                // The composed bitmap is pushed to the screen in one call; nothing drawn above
                // reaches the window until this runs.
                NativeMethods.UpdateLayeredWindow(this, dc.ScreenDeviceContext, dc.WindowDeviceContext, dc.Blend);
            }

            /// <summary>
            /// Gets a value indicating whether the drop shadows should exclude the top area of the form.
            /// </summary>
            /// <returns>
            ///  True if the top area should be excluded from the drop shadow; otherwise, false.
            /// </returns>
            private bool UseTopExclude()
            {
                return this._settings.Type == FlyoutDropShadowType.TopExcluded ||
                       this._settings.Type == FlyoutDropShadowType.MenuBarItem;
            }
            #endregion

            #region Enumerations
            /// <summary>
            /// Describes the different windows messages that can be handled.
            /// </summary>
            private enum HandledWindowMessage : uint
            {
                WM_ACTIVATE  = 0x0006,
                WM_WINDOWPOSCHANGING = 0x46
            }
            #endregion
        }

        /// <summary>
        /// Batches size and position changes; nested scopes only commit once the outermost one is
        /// disposed and the count returns to zero.
        /// </summary>
        private class DeferShadowChangesScope : IDisposable
        {
            #region Fields
            private readonly RsFlyoutDropShadow _shadow;
            #endregion

            #region Constructors
            public DeferShadowChangesScope(RsFlyoutDropShadow shadow)
            {
                this._shadow = shadow;

                this._shadow._deferChangesCount++;
            }
            #endregion

            #region Methods
            public void Dispose()
            {
                this._shadow._deferChangesCount--;
                if (this._shadow._deferChangesCount == 0)
                {
                    this._shadow.CommitChanges();
                }
            }
            #endregion
        }

        /// <summary>
        /// Describes the different windows messages that can be handled.
        /// </summary>
        private enum HandledWindowMessage : uint
        {
            WM_DESTROY = 0x0002,
            WM_WINDOWPOSCHANGED = 0x0047
        }

        /// <summary>
        /// Location and Size drive SetWindowPos flags, while Render marks that the layered bitmap
        /// must be redrawn.
        /// </summary>
        [Flags]
        private enum InvalidFields
        {
            None     = 0,
            Location = 1,
            Size     = 1 << 1,

            Render   = 1 << 4
        }
        #endregion

        #region Fields
        /// <summary>
        /// A collection of all the attached drop shadows, indexed by the target window handle.
        /// </summary>
        private static readonly Dictionary<IntPtr, RsFlyoutDropShadow> _attached;

        /// <summary>
        /// The handle to the target window which this shadow window represents.
        /// </summary>
        private readonly IntPtr _targetHandle;

        /// <summary>
        /// Held in a field so the delegate passed to AddHook stays referenced for as long as the
        /// hook is installed, and the same instance can be removed later.
        /// </summary>
        private readonly WindowProcHook _windowProcedureHook;

        private int _deferChangesCount;

        private InvalidFields _invalidFields;

        /// <summary>
        /// The shadow window that this instance represents.
        /// </summary>
        private ShadowHwnd _window;
        #endregion

        static RsFlyoutDropShadow()
        {
            _attached = new Dictionary<IntPtr, RsFlyoutDropShadow>();
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RsFlyoutDropShadow"/> class.
        /// </summary>
        /// <param name="handle">
        /// The handle to the parent window that this drop shadow belongs to.
        /// </param>
        /// <param name="settings">
        /// The settings that define how the shadow should be drawn.
        /// </param>
        private RsFlyoutDropShadow(IntPtr handle, DropShadowSettings settings)
        {
            this._targetHandle = handle;
            // The shadow is owned by the target's owner, so it shares the target's owner-based
            // z-order and lifetime.
            IntPtr parent = NativeMethods.GetOwner(this._targetHandle);
            this._window = new ShadowHwnd(settings, parent);
            this._windowProcedureHook = this.WindowProcedure;
            // Position is set before the depth order, so the window is sized and shown before
            // being placed behind the target.
            this.UpdateShadowWindowPosition();
            this.UpdateDepthOrderOfShadowWindow();

            NativeMethods.AddHook(this._targetHandle, this._windowProcedureHook);
        }
        #endregion

        #region Properties
        /// <summary>
        /// True only when neither the location nor the size changed since the last commit.
        /// </summary>
        private bool IsPositionValid => (this._invalidFields & (InvalidFields.Location | InvalidFields.Size)) == 0;
        #endregion

        #region Methods
        /// <summary>
        /// Creates and attaches the drop shadow to the specified target.
        /// </summary>
        /// <param name="handle">
        /// The handle of the target that the drop shadow window is currently attached to.
        /// </param>
        /// <param name="settings">
        /// The settings that define how the shadow should be drawn.
        /// </param>
        public static void CreateAndAttach(IntPtr handle, DropShadowSettings settings)
        {
            RsFlyoutDropShadow shadow;
            // A target keeps at most one shadow; repeated calls for the same handle leave the
            // existing one and its settings untouched.
            if (_attached.TryGetValue(handle, out shadow))
            {
                return;
            }

            shadow = new RsFlyoutDropShadow(handle, settings);
            _attached.Add(handle, shadow);
        }

        /// <summary>
        /// Destroys the drop shadow associated with the specified target window.
        /// </summary>
        /// <param name="handle">
        /// The handle of the target window that its shadow in being detached and destroyed.
        /// </param>
        public static void Detach(IntPtr handle)
        {
            if (_attached.TryGetValue(handle, out RsFlyoutDropShadow shadow))
            {
                shadow.DestroyShadow();
                // The hook is removed after the shadow is destroyed so no further messages reach
                // an instance whose window is gone.
                NativeMethods.RemoveHook(shadow._targetHandle, shadow._windowProcedureHook);
                _attached.Remove(handle);
            }
        }

        private void CommitChanges()
        {
            this.UpdateWindowPosCore();
            this.UpdateLayeredWindowCore();

            // All flags are cleared only after both updates have read them.
            this._invalidFields = InvalidFields.None;
        }

        private IDisposable DeferShadowChanges()
        {
            return new DeferShadowChangesScope(this);
        }

        /// <summary>
        /// Tears down the shadow window that is associated with this drop shadow.
        /// </summary>
        private void DestroyShadow()
        {
            this._window?.Dispose();
            this._window = null;
        }

        private IntPtr HandleWindowDestroyEvent(IntPtr hWnd)
        {
            // The target is being destroyed, so the shadow window, the hook and the registry entry
            // are all released together.
            this.DestroyShadow();
            NativeMethods.RemoveHook(this._targetHandle, this._windowProcedureHook);
            _attached.Remove(hWnd);

            return IntPtr.Zero;
        }

        private IntPtr HandleWindowPosChangedEvent()
        {
            this.UpdateShadowWindowPosition();
            this.UpdateDepthOrderOfShadowWindow();

            return IntPtr.Zero;
        }

        /// <summary>
        /// Updates the depth order of the shadow window so that it is always before the target window which means
        /// the target window will always be rendered on top of the shadow window.
        /// </summary>
        private void UpdateDepthOrderOfShadowWindow()
        {
            if (this._window == null)
            {
                return;
            }

            IntPtr handle = this._targetHandle;
            // SetWindowPos is skipped when the shadow already sits directly behind the target,
            // avoiding a z-order change on every move.
            if (NativeMethods.GetPreviousWindow(this._window.Handle) != handle)
            {
                NativeMethods.SetWindowPos(this._window.Handle, handle, WindowPosFlags.SWP_NOACTION);
            }
        }

        private void UpdateHeight(int height)
        {
            if (this._window.Height == height)
            {
                return;
            }

            this._invalidFields |= InvalidFields.Size | InvalidFields.Render;
            this._window.Height = height;
        }

        /// <summary>
        /// Updates the drop shadow bitmaps that are drawn with the layered window.
        /// </summary>
        private void UpdateLayeredWindowCore()
        {
            if ((this._invalidFields & InvalidFields.Render) != InvalidFields.Render)
            {
                return;
            }

            // A pure repaint waits for the next rendering pass, while a move or resize renders at
            // once so the new bounds are never shown with the old image.
            if (this.IsPositionValid)
            {
                this._window.BeginDelayedRender();
            }
            else
            {
                this._window.CancelDelayedRender();
                this._window.RenderLayeredWindow();
            }
        }

        private void UpdateLeft(int left)
        {
            if (this._window.Left == left)
            {
                return;
            }

            this._invalidFields |= InvalidFields.Location | InvalidFields.Render;
            this._window.Left = left;
        }

        /// <summary>
        /// Updates the left, top, width and height position of the shadow window based on the target's current
        /// position.
        /// </summary>
        private void UpdateShadowWindowPosition()
        {
            using (this.DeferShadowChanges())
            {
                RECT bounds = this._window.TargetBounds = NativeMethods.GetWindowRect(this._targetHandle);
                // An empty or collapsed target hides the shadow by collapsing it to zero size; the
                // early return still runs the scope's commit.
                if (bounds.Width <= 0 || bounds.Height <= 0)
                {
                    this.UpdateWidth(0);
                    this.UpdateHeight(0);
                    return;
                }

                // The shadow grows 14 on the left and right, 16 on top and 18 on the bottom; a 100
                // x 50 target at (200, 300) gives a 128 x 84 shadow at (186, 284).
                this.UpdateLeft(bounds.Left - 14);
                this.UpdateTop(bounds.Top - 16);
                this.UpdateWidth(bounds.Width + 14 + 14);
                this.UpdateHeight(bounds.Height + 18 + 16);
            }
        }

        private void UpdateTop(int top)
        {
            if (this._window.Top == top)
            {
                return;
            }

            this._invalidFields |= InvalidFields.Location | InvalidFields.Render;
            this._window.Top = top;
        }

        private void UpdateWidth(int width)
        {
            if (this._window.Width == width)
            {
                return;
            }

            this._invalidFields |= InvalidFields.Size | InvalidFields.Render;
            this._window.Width = width;
        }

        private void UpdateWindowPosCore()
        {
            WindowPosFlags flags = WindowPosFlags.SWP_NOACTIVATE;
            flags |= WindowPosFlags.SWP_NOOWNERZORDER;
            // SWP_NOZORDER leaves the z-order set by UpdateDepthOrderOfShadowWindow untouched when
            // moving or resizing.
            flags |= WindowPosFlags.SWP_NOZORDER;
            flags |= WindowPosFlags.SWP_SHOWWINDOW;

            bool setWindowPos = false;
            if (!this._invalidFields.HasFlag(InvalidFields.Location))
            {
                flags |= WindowPosFlags.SWP_NOMOVE;
            }
            else
            {
                setWindowPos = true;
            }

            if (!this._invalidFields.HasFlag(InvalidFields.Size))
            {
                flags |= WindowPosFlags.SWP_NOSIZE;
            }
            else
            {
                setWindowPos = true;
            }

            // SetWindowPos is only called when the location or the size actually changed.
            if (setWindowPos)
            {
                NativeMethods.SetWindowPos(this._window, flags);
            }
        }

        private IntPtr WindowProcedure(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // Both messages are left for the target's own procedure as well, since the handled
            // flag is never set.
            switch ((HandledWindowMessage)msg)
            {
                case HandledWindowMessage.WM_WINDOWPOSCHANGED:
                    return this.HandleWindowPosChangedEvent();
                case HandledWindowMessage.WM_DESTROY:
                    return this.HandleWindowDestroyEvent(hWnd);
            }

            return IntPtr.Zero;
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsFlyoutDropShadow {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
