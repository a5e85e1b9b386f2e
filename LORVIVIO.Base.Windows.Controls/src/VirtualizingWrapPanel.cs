/*
 * Lays out item containers in sections, meaning rows when Orientation is Horizontal and columns
 * when it is Vertical, each holding a fixed number of items worked out from the available space
 * and ItemSize. MeasureOverride builds a WrapPanelManager that maps every item index to a section
 * and a slot. It then generates containers only from the first visible section onward until the
 * available size is filled, records each container's rect for ArrangeOverride, removes containers
 * outside that range and reports extent and viewport to the ScrollViewer. Along the wrapping axis
 * the scroll offset counts whole sections, not pixels. Arrow keys move focus between items,
 * scrolling one section at a time until the target container exists. Changes to the items discard
 * the manager and zero the offsets, so the next measure rebuilds the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Diagnostics;
using System.Collections.Specialized;

namespace LORVIVIO.Base.Windows.Controls
{
    using Math = System.Math;

    // NOTE: In order to allow WPF to scroll the VirtualizingWrapPanel, you should set the ScrollViewer.CanContentScroll property
    //       of the ListView to True
    public partial class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        #region Instance members
        /// <summary>
        /// Places one item: its section and its slot inside that section follow from its overall
        /// index and the manager's ItemsPerSection.
        /// </summary>
        private class ItemManager
        {
            private int m_sectionIndex;
            private int m_indexInSection;
            private int m_overallIndex;

            #region Properties
            public int SectionIndex
            {
                get { return m_sectionIndex; }
                set { m_sectionIndex = value; }
            }

            public int IndexInSection
            {
                get { return m_indexInSection; }
                set { m_indexInSection = value; }
            }

            public int OverallIndex
            {
                get { return m_overallIndex; }
                set { m_overallIndex = value; }
            }
            #endregion

            #region Constructor(s)
            public ItemManager(WrapPanelManager panel, int overallIndex)
            {
                OverallIndex = overallIndex;
                // Floor of the division, so with 4 items per section, overall index 10 gives 10 /
                // 4 = 2.5, which becomes section 2.
                SectionIndex = (int)Math.Floor((double)overallIndex / (double)panel.ItemsPerSection);
                // The remainder after whole sections; for index 10 with 4 per section this is 10 -
                // 2 * 4 = 2.
                IndexInSection = overallIndex - (SectionIndex * panel.ItemsPerSection);
            }
            #endregion
        } // ItemManager {Class}

        /// <summary>
        /// Computes, for one available size and item count, how many items fit in a section, how
        /// many sections there are and the extra pixel spacing per item. It then holds one
        /// ItemManager per item in index order, so the indexer and the enumeration both walk items
        /// by overall index.
        /// </summary>
        private class WrapPanelManager : IEnumerable<ItemManager>
        {
            private int m_itemsPerSection;
            private int m_sectionCount;
            /// <summary>
            /// Whole pixels added after every item along a section, taken from the space left over
            /// once the items themselves fit.
            /// </summary>
            private int m_itemMargin;

            private List<ItemManager> m_newItems;

            #region Properties
            public int ItemsPerSection
            {
                get { return m_itemsPerSection; }
                set { m_itemsPerSection = value; }
            }

            public int SectionCount
            {
                get { return m_sectionCount; }
                set { m_sectionCount = value; }
            }

            public int ItemMargin
            {
                get { return m_itemMargin; }
                set { m_itemMargin = value; }
            }

            private List<ItemManager> Items
            {
                get { return m_newItems; }
                set { m_newItems = value; }
            }

            /// <summary>
            /// Plain list lookup, so an index outside 0..count-1 throws instead of returning null.
            /// </summary>
            public ItemManager this[int index]
            {
                get { return Items[index]; }
            }
            #endregion

            #region Constructor(s)
            /// <summary>
            /// Placement is fixed when this runs; a different size, item size or item count needs a
            /// new manager.
            /// </summary>
            public WrapPanelManager(VirtualizingWrapPanel panel, Size availableSize, int itemCount)
            {
                double availableSpace = 0.0;
                if (panel.Orientation == Orientation.Vertical)
                {
                    // Vertical layout stacks items along the height, and padding is not subtracted
                    // here.
                    availableSpace = Math.Floor(availableSize.Height);
                }
                else
                {
                    // Horizontal layout subtracts left and right padding from the row width.
                    availableSpace = Math.Floor(availableSize.Width) - panel.Padding.Left - panel.Padding.Right;
                }

                // At least one item per section, even when ItemSize is wider than the space. With
                // 530 pixels of space and ItemSize 100 this gives 5.
                int itemsPerRow = Math.Max((int)Math.Floor(availableSpace / panel.ItemSize), 1);
                // Leftover pixels once the items are placed; 530 - 5 * 100 = 30.
                int itemsPerRowRemainder = Math.Max((int)Math.Floor(availableSpace - itemsPerRow * panel.ItemSize), 0);
                // If the remainder space per item is less than a pixel, then we have room at the end for one
                // more item per row but only if we had more than one item per row to being with.
                if (itemsPerRowRemainder < itemsPerRow && itemsPerRow > 1)
                {
                    // Dropping one item frees a whole ItemSize of gaps. With 500 pixels and
                    // ItemSize 100: 5 items leave 0 < 5, so this becomes 4 items and 100 leftover.
                    // With 530 pixels, 30 >= 5, so 5 items are kept.
                    itemsPerRow--;
                    itemsPerRowRemainder = Math.Max((int)Math.Floor(availableSpace - itemsPerRow * panel.ItemSize), 0);
                }

                // Everything fits in one section, so the section holds exactly itemCount items
                // with a fixed 1-pixel margin.
                if (itemCount <= itemsPerRow)
                {
                    this.ItemsPerSection = itemCount;
                    this.SectionCount = 1;
                    this.ItemMargin = 1;
                }
                else
                {
                    // Actual algorithm for figuring out the arrangement of the items
                    this.ItemsPerSection = itemsPerRow;
                    // Rounds up so a short last section still counts; 23 items at 4 per row gives
                    // 6 sections, the last holding 3.
                    this.SectionCount = (int)Math.Ceiling((double)itemCount / (double)(itemsPerRow));
                    // Leftover spread evenly per item and rounded down: 100 / 4 = 25 pixels, or 30
                    // / 5 = 6 pixels.
                    this.ItemMargin = (int)Math.Floor((double)itemsPerRowRemainder / (double)itemsPerRow);
                }

                // Setup the items ready to figure out which rows are going to be needed
                Items = new List<ItemManager>(itemCount);
                // One ItemManager per item, created in index order, so list position equals
                // OverallIndex.
                for (int index = 0; index < itemCount; ++index)
                {
                    Items.Add(new ItemManager(this, index));
                }
            }
            #endregion

            #region IEnumerable Implementation
            /// <summary>
            /// Yields items in overall index order, which the closest-index queries depend on.
            /// </summary>
            public IEnumerator<ItemManager> GetEnumerator()
            {
                return Items.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
            #endregion
        }
        #endregion

        #region Instance members
        /// <summary>
        /// Cleared at the start of each measure and refilled only for the containers generated in
        /// that pass.
        /// </summary>
        private Dictionary<UIElement, Rect> m_calculatedChildAreas = new Dictionary<UIElement, Rect>();
        /// <summary>
        /// These three are captured once in OnInitialized.
        /// </summary>
        private UIElementCollection m_children;
        private ItemsControl m_itemsControl;
        private IItemContainerGenerator m_generator;

        WrapPanelManager m_panelManager;
        /// <summary>
        /// In horizontal orientation Y is a section number and X is a pixel shift. In vertical
        /// orientation X is a section number.
        /// </summary>
        Point m_scrollOffset = new Point(0, 0);
        /// <summary>
        /// Extent and viewport reported to the ScrollViewer; along the wrapping axis they are in
        /// section units unless every section was generated.
        /// </summary>
        Size m_extentSize = new Size(0, 0);
        Size m_contentViewport = new Size(0, 0);
        /// <summary>
        /// Refreshed by the offset setters from GetFirstVisibleIndex.
        /// </summary>
        private int firstIndex = 0;
        /// <summary>
        /// Number of sections generated in the last measure, including a final partly visible one.
        /// </summary>
        private int m_visibleSections;
        /// <summary>
        /// The pixel size last offered to MeasureOverride; MakeVisible compares child rects against
        /// it.
        /// </summary>
        private Size m_pixelMeasuredViewport = new Size(0, 0);
        /// <summary>
        /// Compared on each measure to decide whether the manager must be rebuilt.
        /// </summary>
        private Size m_previousAvailableSize;
        /// <summary>
        /// Starts at 0, so the first measure with a nonzero ItemSize also takes the rebuild path.
        /// </summary>
        private double m_previousItemSize = 0.0;
        #endregion

        #region DependencyProperties
        /// <summary>
        /// Defaults to 100. Measure and arrange are affected, so a change re-runs MeasureOverride,
        /// which notices it and rebuilds.
        /// </summary>
        public static readonly DependencyProperty ItemSizeProperty = DependencyProperty.Register(
            "ItemSize",
            typeof(double),
            typeof(VirtualizingWrapPanel),
            new FrameworkPropertyMetadata(
                100.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Shares StackPanel's Orientation property and defaults to Horizontal, meaning items run
        /// left to right and wrap into rows.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = StackPanel.OrientationProperty.AddOwner(
            typeof(VirtualizingWrapPanel),
            new FrameworkPropertyMetadata(Orientation.Horizontal));

        /// <summary>
        /// Left padding offsets items in both orientations. Left and right reduce row width only in
        /// horizontal mode, and top applies only when scrolled to the very top.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register(
            "Padding",
            typeof(Thickness),
            typeof(VirtualizingWrapPanel),
            new FrameworkPropertyMetadata(
                new Thickness(0),
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
        #endregion

        #region Properties
        /// <summary>
        /// Lets XAML supply ItemSize as a length string as well as a plain number.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double ItemSize
        {
            get { return (double)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }

        /// <summary>
        /// Wraps items either vertically or horizontally
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        /// <summary>
        /// Children are measured with ItemSize along the section and unbounded across it, so their
        /// natural cross size sets each section's thickness.
        /// </summary>
        private Size ChildSlotSize
        {
            get
            {
                if (Orientation == Orientation.Vertical)
                    return new Size(double.PositiveInfinity, ItemSize);
                else
                    return new Size(ItemSize, double.PositiveInfinity);
            }
        }

        private UIElementCollection ElementChildren
        {
            get
            {
                return m_children;
            }
            set
            {
                m_children = value;
            }
        }

        private ItemsControl ItemsControl
        {
            get
            {
                return m_itemsControl;
            }
            set
            {
                m_itemsControl = value;
            }
        }

        /// <summary>
        /// Holds the base panel's generator, used for realizing, positioning and removing
        /// containers.
        /// </summary>
        private IItemContainerGenerator Generator
        {
            get
            {
                return m_generator;
            }
            set
            {
                m_generator = value;
            }
        }

        /// <summary>
        /// Keeps track of elements->rects based on the most recent measure
        /// </summary>
        private Dictionary<UIElement, Rect> CalculatedChildAreas
        {
            get
            {
                return m_calculatedChildAreas;
            }
            set
            {
                m_calculatedChildAreas = value;
            }
        }

        /// <summary>
        /// Null until the first measure and again after any items change; only the two
        /// first-visible getters check for null.
        /// </summary>
        private WrapPanelManager PanelManager
        {
            get
            {
                return m_panelManager;
            }

            set
            {
                m_panelManager = value;
            }
        }

        /// <summary>
        /// Drives the viewport size in ComputeExtentAndViewport.
        /// </summary>
        private int VisibleSections
        {
            get
            {
                return m_visibleSections;
            }
            set
            {
                m_visibleSections = value;
            }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Floors the offset along the wrapping axis and caps it at the last section. With 6
        /// sections, an offset of 7.4 floors to 7 and is capped to 5. Without a manager the cap is
        /// 0.
        /// </summary>
        public int GetFirstVisibleSection()
        {
            int verticalOffset;
            int maxVerticalOffset = 0;

            // Since we allow scrolling past the last item in the panel,
            // we need to make sure we cap the top index at the end of the list, minus
            // one page worth whenever we're looking for the offset. Another option is
            // to limit scrolling past the end, but that is not something we want to do
            // in most situations.
            if (PanelManager != null)
            {
                maxVerticalOffset = PanelManager.SectionCount - 1;
            }

            if (this.Orientation == Orientation.Horizontal)
            {
                verticalOffset = (int)Math.Floor(m_scrollOffset.Y);
            }
            else
            {
                verticalOffset = (int)Math.Floor(m_scrollOffset.X);
            }

            if (verticalOffset > maxVerticalOffset)
            {
                verticalOffset = maxVerticalOffset;
            }

            return verticalOffset;
        }

        /// <summary>
        /// Multiplies the first section by the section length; section 2 with 4 per section gives
        /// item 8.
        /// </summary>
        public int GetFirstVisibleIndex()
        {
            int firstVisibleSection = GetFirstVisibleSection();
            if (PanelManager != null)
            {
                return firstVisibleSection * PanelManager.ItemsPerSection;
            }
            return 0;
        }

        /// <summary>
        /// Walks children from the end, so removing one never shifts the positions still to be
        /// visited. Each child's generator position is mapped to its item index, and any item
        /// outside the inclusive range loses its container in both the generator and the panel.
        /// Passing (-1, -1) removes every container.
        /// </summary>
        public void CleanUpItems(int minDesiredGenerated, int maxDesiredGenerated)
        {
            for (int i = ElementChildren.Count - 1; i >= 0; i--)
            {
                GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
                int itemIndex = Generator.IndexFromGeneratorPosition(childGeneratorPos);
                if ((itemIndex < minDesiredGenerated) || (itemIndex > maxDesiredGenerated))
                {
                    Generator.Remove(childGeneratorPos, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }
        #endregion

        #region Scrolling
        /// <summary>
        /// Writes only the offset fields; the ScrollViewer learns of them at the next measure that
        /// reaches ComputeExtentAndViewport.
        /// </summary>
        void ResetScrollInfo()
        {
            m_scrollOffset.X = 0.0;
            m_scrollOffset.Y = 0.0;
        }

        /// <summary>
        /// In horizontal mode, height is in pixels only when every section was generated, which can
        /// happen only when measuring starts at section 0. Otherwise height is in sections: with 10
        /// sections and 3 fully visible, the viewport is 3 and the extent 10, so the offset runs
        /// from 0 to 7. In vertical mode, the width extent is SectionCount + viewport - 1, so the
        /// last column can reach the first position: with 10 sections and 4 visible, the extent is
        /// 13 and the maximum offset is 9.
        /// </summary>
        void ComputeExtentAndViewport(
            Size viewportSize, 
            int fullyVisibleSections,
            Size visibleExtent)
        {
            if (this.Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                if (VisibleSections == PanelManager.SectionCount)
                {
                    m_contentViewport.Height = viewportSize.Height;
                }
                else
                {
                    m_contentViewport.Height = fullyVisibleSections;
                }
                m_contentViewport.Width = viewportSize.Width;
            }
            else
            {
                m_contentViewport.Width = VisibleSections;
                m_contentViewport.Height = viewportSize.Height;
            }

            if (this.Orientation == Orientation.Horizontal)
            {
                if (VisibleSections == PanelManager.SectionCount)
                {
                    m_extentSize.Height = visibleExtent.Height;
                }
                else
                {
                    m_extentSize.Height = PanelManager.SectionCount;
                }
                m_extentSize.Width = visibleExtent.Width;
            }
            else
            {
                m_extentSize.Width = PanelManager.SectionCount + ViewportWidth - 1;
            }

            if (ScrollOwner != null)
                ScrollOwner.InvalidateScrollInfo();
        }
        #endregion // Scrolling


        #region Key Handling
        /// <summary>
        /// Returns the item in the next section whose slot is nearest the current one; a stable
        /// sort keeps the lower index on ties. With 4 per row and 10 items, index 7 (slot 3) looks
        /// at items 8 and 9 in slots 0 and 1 and picks 9. On the last section it returns the same
        /// index.
        /// </summary>
        private int GetNextSectionClosestIndex(int itemIndex)
        {
            ItemManager current = PanelManager[itemIndex];
            if (current.SectionIndex < PanelManager.SectionCount - 1)
            {
                ItemManager nextSectionClosest =
                    (from x in PanelManager
                     where x.SectionIndex == current.SectionIndex + 1
                     orderby Math.Abs(x.IndexInSection - current.IndexInSection)
                     select x).First();
                return nextSectionClosest.OverallIndex;
            }
            else
            {
                return itemIndex;
            }
        }

        /// <summary>
        /// Only the last section can be short, so the previous section always has the same slot.
        /// For example, index 9 with 4 per section gives 5.
        /// </summary>
        private int GetLastSectionClosestIndex(int itemIndex)
        {
            ItemManager current = PanelManager[itemIndex];
            if (current.SectionIndex > 0)
            {
                ItemManager lastSectionClosest =
                    (from x in PanelManager
                     where x.SectionIndex == current.SectionIndex - 1
                     orderby Math.Abs(x.IndexInSection - current.IndexInSection)
                     select x).First();
                return lastSectionClosest.OverallIndex;
            }

            else
            {
                return itemIndex;
            }
        }

        /// <summary>
        /// Finds the focused item's container by climbing visual parents and counting the levels
        /// climbed. The move applies only in horizontal mode and not from the last row. If the
        /// target container is not realized yet, it scrolls down one section and forces a layout
        /// pass, repeating until the container exists.
        /// </summary>
        private void NavigateDown()
        {
            ItemContainerGenerator generator = ItemContainerGenerator.GetItemContainerGeneratorForPanel(this);

            UIElement currentElement = Keyboard.FocusedElement as UIElement;
            int index = generator.IndexFromContainer(currentElement);

            int offsetLevel = 0;
            while (index == -1)
            {
                currentElement = VisualTreeHelper.GetParent(currentElement) as UIElement;
                index = generator.IndexFromContainer(currentElement);
                offsetLevel++;
            }

            DependencyObject nextSectionItem = null;
            if (this.Orientation == Orientation.Vertical)
                return;

            if (PanelManager[index].SectionIndex == PanelManager.SectionCount - 1)
                return;

            int nextSectionClosestIndex = GetNextSectionClosestIndex(index);

            nextSectionItem = generator.ContainerFromIndex(nextSectionClosestIndex);

            while (nextSectionItem == null)
            {
                SetVerticalOffset(VerticalOffset + 1);
                UpdateLayout();
                nextSectionItem = generator.ContainerFromIndex(nextSectionClosestIndex);
            }

            // Descends through first visual children as many levels as were climbed, so focus
            // lands at the matching depth inside the new container.
            while (offsetLevel != 0)
            {
                nextSectionItem = VisualTreeHelper.GetChild(nextSectionItem, 0);
                offsetLevel--;
            }

            (nextSectionItem as UIElement).Focus();
        }

        /// <summary>
        /// Moves to the previous overall index, so from the start of a row it goes to the end of
        /// the row above, scrolling up a section at a time until that container is realized.
        /// </summary>
        private void NavigateLeft()
        {
            // Early bail out if we are currently vertical, navigation
            // left only works for horizontal mode
            ItemContainerGenerator generator = ItemContainerGenerator.GetItemContainerGeneratorForPanel(this);

            UIElement currentElement = Keyboard.FocusedElement as UIElement;
            int index = generator.IndexFromContainer(currentElement);

            int offsetLevel = 0;
            while (index == -1)
            {
                currentElement = VisualTreeHelper.GetParent(currentElement) as UIElement;
                index = generator.IndexFromContainer(currentElement);
                offsetLevel++;
            }

            DependencyObject lastItem = null;
            if (this.Orientation == Orientation.Vertical)
                return;

            // Already trying to navigate beyond the lower bounds
            if (index == 0)
                return;

            // Look for the last item in the previous row
            lastItem = generator.ContainerFromIndex(index - 1);

            while (lastItem == null)
            {
                SetVerticalOffset(VerticalOffset - 1);
                UpdateLayout();
                lastItem = generator.ContainerFromIndex(index - 1);
            }

            while (offsetLevel != 0)
            {
                lastItem = VisualTreeHelper.GetChild(lastItem, 0);
                offsetLevel--;
            }

            (lastItem as UIElement).Focus();
        }

        /// <summary>
        /// Moves to the next overall index, so the end of a row wraps to the start of the next row;
        /// the last item goes nowhere.
        /// </summary>
        private void NavigateRight()
        {
            ItemContainerGenerator generator = ItemContainerGenerator.GetItemContainerGeneratorForPanel(this);

            UIElement currentElement = Keyboard.FocusedElement as UIElement;
            int index = generator.IndexFromContainer(currentElement);

            int offsetLevel = 0;
            while (index == -1)
            {
                currentElement = VisualTreeHelper.GetParent(currentElement) as UIElement;
                index = generator.IndexFromContainer(currentElement);
                offsetLevel++;
            }

            DependencyObject nextItem = null;
            if (this.Orientation == Orientation.Vertical)
                return;

            // Already trying to navigate beyond the upper bounds
            if (index == ItemsControl.Items.Count - 1)
                return;

            // Look for the next item
            nextItem = generator.ContainerFromIndex(index + 1);

            while (nextItem == null)
            {
                SetVerticalOffset(VerticalOffset + 1);
                UpdateLayout();
                nextItem = generator.ContainerFromIndex(index + 1);
            }

            while (offsetLevel != 0)
            {
                nextItem = VisualTreeHelper.GetChild(nextItem, 0);
                offsetLevel--;
            }

            (nextItem as UIElement).Focus();
        }

        /// <summary>
        /// Uses the same climb, scroll and descend steps as NavigateDown, going to the nearest slot
        /// in the row above; nothing happens from the first row.
        /// </summary>
        private void NavigateUp()
        {
            ItemContainerGenerator generator = ItemContainerGenerator.GetItemContainerGeneratorForPanel(this);

            UIElement currentElement = Keyboard.FocusedElement as UIElement;
            int index = generator.IndexFromContainer(currentElement);

            int offsetLevel = 0;
            while (index == -1)
            {
                currentElement = VisualTreeHelper.GetParent(currentElement) as UIElement;
                index = generator.IndexFromContainer(currentElement);
                offsetLevel++;
            }

            DependencyObject lastSectionItem = null;
            if (this.Orientation == Orientation.Vertical)
                return;

            if (PanelManager[index].SectionIndex == 0)
                return;

            int lastSectionClosestIndex = GetLastSectionClosestIndex(index);
            lastSectionItem = generator.ContainerFromIndex(lastSectionClosestIndex);

            // Keep scrolling until this item is created
            while (lastSectionItem == null)
            {
                SetVerticalOffset(VerticalOffset - 1);
                UpdateLayout();
                lastSectionItem = generator.ContainerFromIndex(lastSectionClosestIndex);
            }

            while (offsetLevel != 0)
            {
                lastSectionItem = VisualTreeHelper.GetChild(lastSectionItem, 0);
                offsetLevel--;
            }

            (lastSectionItem as UIElement).Focus();

        }

        /// <summary>
        /// The four arrow keys are marked handled even when the navigation method returns without
        /// moving, as it does in vertical mode; other keys go to the base class.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Down:
                    NavigateDown();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Left:
                    NavigateLeft();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Right:
                    NavigateRight();
                    e.Handled = true;
                    break;
                case System.Windows.Input.Key.Up:
                    NavigateUp();
                    e.Handled = true;
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }
        #endregion

        #region Base overrides
        /// <summary>
        /// For remove or replace, the affected UI children are dropped at the generator position
        /// first. Every change then clears the manager and zeroes both offsets, so the next measure
        /// rebuilds for the new count.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            base.OnItemsChanged(sender, args);
            if (args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace)
            {
                RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
            }
            PanelManager = null;
            ResetScrollInfo();
        }

        /// <summary>
        /// ItemsControl stays null when the panel has no items owner, and MeasureOverride then does
        /// nothing.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ItemsControl = ItemsControl.GetItemsOwner(this);

            ElementChildren = this.InternalChildren;
            Generator = ItemContainerGenerator;
        }

        /// <summary>
        /// Every path returns the full offered size as the desired size, whatever the content
        /// needs.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // If we don't have anything in this panel, there's really no need to measure anything!
            if (ItemsControl == null || ItemsControl.Items.Count == 0)
                return availableSize;

            Boolean update = true;

            // First time we've ever hit this, right?
            if (PanelManager == null || m_previousAvailableSize != availableSize)
            {
                // Remembered so that a later measure at the same size reuses the manager.
                m_previousAvailableSize = availableSize;
                PanelManager = new WrapPanelManager(this, availableSize, ItemsControl.Items.Count);
            }

            // If the item size has changed, we need to reconstruct the whole panel again
            if (m_previousItemSize != ItemSize)
            {
                m_previousItemSize = ItemSize;
                // Containers measured for the old slot size are all discarded, so every item is
                // regenerated and re-measured.
                CleanUpItems(-1, -1);
                PanelManager = new WrapPanelManager(this, availableSize, ItemsControl.Items.Count);
            }

            // Wipe out our previous element->rect mappings, as they are no longer valid now that
            // we're about to re-measure everything.
            CalculatedChildAreas.Clear();

            // Both come from the current offset and the freshly built manager.
            int fromSectionIndex = GetFirstVisibleSection();
            int fromItemIndex = GetFirstVisibleIndex();
            VisibleSections = 0;

            Size visibleExtent = new Size(0, 0);
            // Width of a full row: ItemSize 100, margin 25, 4 per row and left padding 10 give 4 *
            // 125 + 10 = 510.
            if (Orientation == Orientation.Horizontal)
                visibleExtent.Width = (ItemSize + PanelManager.ItemMargin) * PanelManager.ItemsPerSection + Padding.Left;
            else
                visibleExtent.Height = (ItemSize + PanelManager.ItemMargin) * PanelManager.ItemsPerSection;

            m_pixelMeasuredViewport = availableSize;

            // An offset of 0 means the item is already realized at child Index; otherwise a new
            // container belongs just after that child. childIndex tracks where the next container
            // sits among the children.
            GeneratorPosition startPos = Generator.GeneratorPositionFromIndex(fromItemIndex);
            int childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;
            // Starting at an already realized item lets the generator hand back existing
            // containers; the using block ends the generation batch.
            using (Generator.StartAt(startPos, GeneratorDirection.Forward, true))
            {
                bool foundMaxChild = false;

                bool isHorizontal = this.Orientation == System.Windows.Controls.Orientation.Horizontal;
                int itemIndex = fromSectionIndex * PanelManager.ItemsPerSection;

                int fullyVisibleSections = 0;

                // The first generated section always starts at y 0, or at top padding when nothing
                // is scrolled; x follows the pixel horizontal offset.
                double x = Padding.Left - HorizontalOffset;
                double y = 0.0;

                if (fromItemIndex == 0)
                {
                    if (VerticalOffset == 0)
                    {
                        y = Padding.Top;
                    }
                }

                double desiredX = x;
                double desiredY = y;

                // sectionIndex only counts passes; itemIndex carries the absolute item position
                // from the first visible section.
                for (int sectionIndex = 0; sectionIndex < PanelManager.SectionCount; sectionIndex++)
                {
                    double sectionSize = 0;
                    // Each section restarts its along-axis position.
                    if (isHorizontal) desiredX = x; else desiredY = y;

                    // Jump out if we've hit the end of the items
                    if (itemIndex >= ItemsControl.Items.Count)
                    {
                        break;
                    }

                    for (int subIndex = 0; subIndex < PanelManager.ItemsPerSection; subIndex++)
                    {
                        if (itemIndex >= ItemsControl.Items.Count)
                        {
                            break;
                        }

                        bool newlyRealized;
                        UIElement child = Generator.GenerateNext(out newlyRealized) as UIElement;
                        // Only new containers are inserted, prepared and measured here; existing
                        // ones keep the DesiredSize from their earlier measure.
                        if (newlyRealized)
                        {
                            if (!(childIndex < ElementChildren.Count))
                            {
                                AddInternalChild(child);
                            }
                            else
                            {
                                InsertInternalChild(childIndex, child);
                            }
                            Generator.PrepareItemContainer(child);
                            child.Measure(ChildSlotSize);
                        }
                        else
                        {
                            Debug.Assert(child == ElementChildren[childIndex], "Wrong child was generated");
                        }

                        Size childSize = child.DesiredSize;

                        // The rect uses the child's desired size, while the slot advances by a
                        // fixed ItemSize + margin. With 100 and 25, items start at 10, 135, 260
                        // and so on.
                        Rect childRect = new Rect(new Point(desiredX, desiredY), childSize);
                        if (isHorizontal)
                        {
                            // Section thickness is the largest cross size among its children.
                            sectionSize = Math.Max(sectionSize, childSize.Height);
                            childRect.X = desiredX;
                            childRect.Y = desiredY;

                            desiredX += ItemSize + PanelManager.ItemMargin;
                        }
                        else
                        {
                            sectionSize = Math.Max(sectionSize, childSize.Width);
                            childRect.X = desiredX;
                            childRect.Y = desiredY;

                            desiredY += ItemSize + PanelManager.ItemMargin;
                        }

                        // Keys are containers, and the dictionary was cleared above, so each
                        // container is added once per pass.
                        CalculatedChildAreas.Add(child, childRect);

                        itemIndex++;
                        childIndex++;
                    }

                    VisibleSections++;

                    // Jump to the next section
                    if (isHorizontal)
                    {
                        // Steps past the section plus a 1-pixel gap. With height 300 and 120-pixel
                        // rows, y goes 121, 242, 363. The third row reaches past 300, so
                        // generation stops with 2 rows fully visible and 3 generated.
                        desiredY += sectionSize + 1;

                        if (desiredY >= availableSize.Height)
                            foundMaxChild = true;
                        else
                            fullyVisibleSections++;

                        // Records the pixel height reached, which ComputeExtentAndViewport uses
                        // when every section fits.
                        visibleExtent.Height = desiredY;
                    }
                    else
                    {
                        desiredX += sectionSize + 1;

                        if (desiredX >= availableSize.Width)
                            foundMaxChild = true;
                        else
                            fullyVisibleSections++;

                        visibleExtent.Width = desiredX;
                    }

                    if (foundMaxChild)
                    {
                        break;
                    }
                }

                // Remove any children we don't actually need anymore
                CleanUpItems(fromItemIndex, itemIndex - 1);

                if (update)
                    ComputeExtentAndViewport(availableSize, fullyVisibleSections, visibleExtent);
            }

            return availableSize;
        }

        /// <summary>
        /// Places each child at the rect recorded in the last measure; children with no recorded
        /// rect are not arranged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (ElementChildren != null)
            {
                foreach (UIElement child in ElementChildren)
                {
                    if (CalculatedChildAreas.ContainsKey(child))
                    {
                        Rect childRect = CalculatedChildAreas[child];
                        child.Arrange(childRect);
                    }
                }
            }

            return finalSize;
        }
        #endregion
    } // VirtualizingWrapPanel {Class}
} // LORVIVIO.Base.Windows.Controls {Namespace}
