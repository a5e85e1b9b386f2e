using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace LORVIVIO.Base.Windows.Controls
{
    public partial class VirtualizingWrapPanel
    {
        #region Instance members
        bool m_canHScroll = false;
        bool m_canVScroll = false;
        ScrollViewer m_owner;
        #endregion

        /// <summary>
        /// Specifies the scroll amount when the user clicks on the bottom arrow button.
        /// </summary>
        public void LineDown()
        {
            // In vertical mode this does nothing, because the vertical axis is not the wrapping
            // axis.
            if (Orientation == Orientation.Horizontal)
            {
                SetVerticalOffset(VerticalOffset + 1);
            }
        }

        /// <summary>
        /// Specifies the scroll amount when the user clicks on the left arrow button.
        /// </summary>
        public void LineLeft()
        {
            // In horizontal mode the X offset is in pixels, so a line is 20 px; in vertical mode
            // it is one whole column.
            if (Orientation == Orientation.Horizontal)
                SetHorizontalOffset(HorizontalOffset - 20);
            else
                SetHorizontalOffset(HorizontalOffset - 1);
        }

        /// <summary>
        /// Specifies the scroll amount when the user clicks on the right arrow button.
        /// </summary>
        public void LineRight()
        {
            if (Orientation == Orientation.Horizontal)
                SetHorizontalOffset(HorizontalOffset + 20);
            else
                SetHorizontalOffset(HorizontalOffset + 1);
        }

        /// <summary>
        /// Specifies the scroll amount when the user clicks on the top arrow button.
        /// </summary>
        public void LineUp()
        {
            // In horizontal mode the Y offset is in sections, so a line is one row. In vertical
            // mode it is 20 px.
            if (Orientation == Orientation.Vertical) 
                SetVerticalOffset(VerticalOffset - 20);
            else
                SetVerticalOffset(VerticalOffset - 1);
        }

        /// <summary>
        /// Attempts to bring the specified visual object into view, and returns a
        /// Rect that represents the visual object's position after the operation.
        /// 
        /// By keeping this mapping at the class level, we can simplify some of the rects in
        /// the panel manager, its assumed if we need one of them we're probably going to want
        /// the other too.
        /// </summary>
        /// <param name="visual">
        /// The Visual object that you want to become visible.
        /// </param>
        /// <param name="rectangle">
        /// The region in the coordinate space of the visual object to show
        /// </param>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // The container lookup climbs from the visual to its item container. This assumes the
            // visual lies inside one.
            ItemContainerGenerator generator = this.Generator.GetItemContainerGeneratorForPanel(this);

            UIElement target = visual as UIElement;
            if (target != null)
            {
                int index = generator.IndexFromContainer(target);
                while(index == -1)
                {
                    target = VisualTreeHelper.GetParent(target) as UIElement;
                    index = generator.IndexFromContainer(target);
                }
                int sectionIndex = PanelManager[index].SectionIndex;

                // Throws when the container was not placed by the latest measure.
                Rect relativeRect = this.CalculatedChildAreas[target];
                if (Orientation == Orientation.Horizontal)
                {
                    // The view scrolls by at most one section per call, and the remeasure happens
                    // later. The rect returned is the position from before that scroll.
                    double testHeight = m_pixelMeasuredViewport.Height;
                    if (relativeRect.Bottom > testHeight)
                    {
                        m_scrollOffset.Y += 1;
                        InvalidateMeasure();
                    }
                    else if (relativeRect.Top < 0.0)
                    {
                        m_scrollOffset.Y -= 1;
                        InvalidateMeasure();
                    }
                }
                else
                {
                    double testWidth = m_pixelMeasuredViewport.Width;
                    if (relativeRect.Right > testWidth)
                    {
                        m_scrollOffset.X += 1;
                        InvalidateMeasure();
                    }
                    else if (relativeRect.Left < 0.0)
                    {
                        m_scrollOffset.X -= 1;
                        InvalidateMeasure();
                    }
                }
                return relativeRect;
            }
            else
            {
                return rectangle;
            }
        }

        /// <summary>
        /// Down the mouse wheel one time.
        /// </summary>
        public void MouseWheelDown()
        {
            PageDown();
        }

        /// <summary>
        /// Pages up when the mouse wheel is directed to the left.
        /// </summary>
        public void MouseWheelLeft()
        {
            PageLeft();
        }

        /// <summary>
        /// Pages down when the mouse wheel is directed to the right.
        /// </summary>
        public void MouseWheelRight()
        {
            PageRight();
        }

        /// <summary>
        /// Specifies the scroll amount when the mouse wheel is spun up one click.
        /// </summary>
        public void MouseWheelUp()
        {
            PageUp();
        }

        /// <summary>
        /// Scrolls down within content by one  page.
        /// </summary>
        public void PageDown()
        {
            // Offsets along the wrapping axis are in sections, so a page moves 80% of the fully
            // visible sections; with 5 visible sections this is 4.
            SetVerticalOffset(VerticalOffset + m_contentViewport.Height * 0.8);
        }

        /// <summary>
        /// Scrolls left within content by one page.
        /// </summary>
        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - m_contentViewport.Width * 0.8);
        }

        /// <summary>
        /// Scrolls right within content by one page.
        /// </summary>
        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + m_contentViewport.Width * 0.8);
        }

        /// <summary>
        /// Scrolls up within content by one page.
        /// </summary>
        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - m_contentViewport.Height * 0.8);
        }

        /// <summary>
        /// Sets the amount of horizontal offset.
        /// </summary>
        /// <param name="offset">
        /// The degree to which content is horizontally offset from the containing viewport.
        /// </param>
        public void SetHorizontalOffset(double offset)
        {
            // When the content fits in the viewport, the offset is pinned at 0. Otherwise it is
            // clamped so the viewport never runs past the extent.
            if (offset < 0 || m_contentViewport.Width >= m_extentSize.Width)
            {
                offset = 0;
            }
            else
            {
                if ((offset + m_contentViewport.Width) >= m_extentSize.Width)
                {
                    offset = m_extentSize.Width - m_contentViewport.Width;
                }
            }

            m_scrollOffset.X = offset;

            if (ScrollOwner != null)
                ScrollOwner.InvalidateScrollInfo();

            InvalidateMeasure();
            // firstIndex is recorded only here and is not read by the shown code.
            firstIndex = GetFirstVisibleIndex();
        }

        /// <summary>
        /// Sets the amount of vertical offset.
        /// </summary>
        /// <param name="offset">
        /// The degree to which content is vertically offset from the containing viewport.
        /// </param>
        public void SetVerticalOffset(double offset)
        {
            // The same clamping as the horizontal offset, using the vertical extent and viewport.
            if (offset < 0 || m_contentViewport.Height >= m_extentSize.Height)
            {
                offset = 0;
            }
            else
            {
                if ((offset + m_contentViewport.Height) >= m_extentSize.Height)
                {
                    offset = m_extentSize.Height - m_contentViewport.Height;
                }
            }

            m_scrollOffset.Y = offset;

            if (ScrollOwner != null)
                ScrollOwner.InvalidateScrollInfo();

            InvalidateMeasure();
            firstIndex = GetFirstVisibleIndex();
        }
    
        #region IScrollInfo Implementation
        public bool CanHorizontallyScroll
        {
            get 
            {
                return m_canHScroll;
            }
            set
            {
                m_canHScroll = value;
            }
        }

        public bool CanVerticallyScroll
        {
            get 
            {
                return m_canVScroll;
            }
            set
            {
                m_canVScroll = value;
            }
        }

        /// <summary>
        /// Gets the size of the extent.
        /// </summary>
        public double ExtentHeight
        {
            get
            {
                return m_extentSize.Height;
            }
        }

        /// <summary>
        /// Gets the size of the extent.
        /// </summary>
        public double ExtentWidth
        {
            get
            {
                return m_extentSize.Width;
            }
        }

        /// <summary>
        /// Gets the degree to which content is horizontally offset from the containing viewport.
        /// </summary>
        public double HorizontalOffset
        {
            get
            {
                return m_scrollOffset.X;
            }
        }

        /// <summary>
        /// Gets or sets a ScrollViewer element that controls scrolling behavior.
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get
            {
                return m_owner;
            }
            set
            {
                m_owner = value;
            }
        }

        /// <summary>
        /// Gets the degree to which content is vertically offset from the containing viewport.
        /// </summary>
        public double VerticalOffset
        {
            get 
            {
                return m_scrollOffset.Y;
            }
        }

        /// <summary>
        /// Gets the vertical size of the viewport for this content.
        /// </summary>
        public double ViewportHeight
        {
            get 
            {
                return m_contentViewport.Height;
            }
        }

        /// <summary>
        /// Gets the horizontal size of the viewport for this content.
        /// </summary>
        public double ViewportWidth
        {
            get 
            {
                return m_contentViewport.Width;
            }
        }
        #endregion // IScrollInfo interface
    } // VirtualizingWrapPanel {Class}
} // LORVIVIO.Base.Windows.Controls
