using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// The base class of the panels that lay out the tabs of a view group: it marks the first
    /// and last visible tab, and previews where dragged tabs would land.
    /// </summary>
    public abstract class RsViewGroupControlPanel : Panel
    {
        #region Fields
        /// <summary>
        /// Identifies the IsFirstVisibleItem attached dependency property.
        /// </summary>
        public static readonly DependencyProperty IsFirstVisibleItemProperty =
            DependencyProperty.RegisterAttached("IsFirstVisibleItem", typeof(bool), typeof(RsViewGroupControlPanel),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the IsLastVisibleItem attached dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLastVisibleItemProperty =
            DependencyProperty.RegisterAttached("IsLastVisibleItem", typeof(bool), typeof(RsViewGroupControlPanel),
                new FrameworkPropertyMetadata(false));
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Gets the number of tabs in this panel.
        /// </summary>
        public int Count => this.InternalChildren.Count;
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Gets a value indicating whether the element is the first visible tab of its panel.
        /// </summary>
        public static bool GetIsFirstVisibleItem(UIElement element)
        {
            return (bool)element.GetValue(IsFirstVisibleItemProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the element is the first visible tab of its panel.
        /// </summary>
        public static void SetIsFirstVisibleItem(UIElement element, bool value)
        {
            element.SetValue(IsFirstVisibleItemProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the element is the last visible tab of its panel.
        /// </summary>
        public static bool GetIsLastVisibleItem(UIElement element)
        {
            return (bool)element.GetValue(IsLastVisibleItemProperty);
        }

        /// <summary>
        /// Sets a value indicating whether the element is the last visible tab of its panel.
        /// </summary>
        public static void SetIsLastVisibleItem(UIElement element, bool value)
        {
            element.SetValue(IsLastVisibleItemProperty, value);
        }

        /// <summary>
        /// Scrolls the selected tab into view, when the panel scrolls; the base panel does not.
        /// </summary>
        public virtual void EnsureSelectionIsVisible()
        {
        }

        /// <summary>
        /// Gets the area of the screen, in screen coordinates, that the panel holds and its tabs
        /// do not cover.
        /// </summary>
        /// <returns>The unused area.</returns>
        public abstract Rect GetUnusedScreenBounds();

        /// <summary>
        /// Previews the place the specified tabs would take if inserted at the index.
        /// </summary>
        /// <param name="index">The index the tabs would be inserted at.</param>
        /// <param name="items">The tabs.</param>
        /// <returns>The previewed place.</returns>
        public PreviewResult Preview(int index, RsViewGroupItemControl[] items)
        {
            return this.Preview(new PreviewRequest(index, items));
        }

        /// <summary>
        /// When overridden in a derived class previews the place of the requested tabs.
        /// </summary>
        /// <param name="request">The tabs and the index they would be inserted at.</param>
        /// <returns>The previewed place.</returns>
        public abstract PreviewResult Preview(PreviewRequest request);
        #endregion // Methods

        #region Classes
        /// <summary>
        /// The tabs to preview and the index they would be inserted at.
        /// </summary>
        public sealed class PreviewRequest
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="PreviewRequest"/> class.
            /// </summary>
            /// <param name="index">The index the tabs would be inserted at.</param>
            /// <param name="items">The tabs.</param>
            public PreviewRequest(int index, RsViewGroupItemControl[] items)
            {
                this.Index = index;
                this.Items = items ?? new RsViewGroupItemControl[0];
            }

            /// <summary>
            /// Gets the index the tabs would be inserted at.
            /// </summary>
            public int Index { get; }

            /// <summary>
            /// Gets the tabs.
            /// </summary>
            public RsViewGroupItemControl[] Items { get; }
        } // RsViewGroupControlPanel.PreviewRequest {Class}

        /// <summary>
        /// The place previewed for dropped tabs, in the coordinates of the panel.
        /// </summary>
        public sealed class PreviewResult
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="PreviewResult"/> class.
            /// </summary>
            /// <param name="position">The previewed place.</param>
            public PreviewResult(Rect position)
            {
                this.Position = position;
            }

            /// <summary>
            /// Gets the previewed place.
            /// </summary>
            public Rect Position { get; }
        } // RsViewGroupControlPanel.PreviewResult {Class}
        #endregion // Classes
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.RsViewGroupControlPanel {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
