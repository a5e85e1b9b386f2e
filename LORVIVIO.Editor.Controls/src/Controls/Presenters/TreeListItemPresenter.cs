using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LORVIVIO.Editor.Controls.Presenters
{
    /// <summary>
    /// Shows one row of a tree list: the indent for its depth, the expander glyph, the icons
    /// and the text of the item, and optional content beside them.
    /// </summary>
    public class TreeListItemPresenter : ContentControl
    {
        #region Fields
        /// <summary>
        /// Turns a depth into the width of the indent before the row, 16 pixels a level.
        /// </summary>
        public static readonly IValueConverter IndentConverter = new DepthToIndentConverter();

        /// <summary>
        /// Shows the expander glyph only for rows that can have children.
        /// </summary>
        public static readonly IValueConverter VisibilityConverter = new BooleanToVisibilityConverter();

        /// <summary>
        /// Identifies the <see cref="Depth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DepthProperty =
            DependencyProperty.Register(
                "Depth",
                typeof(int),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Identifies the <see cref="IsExpanded"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(
                "IsExpanded",
                typeof(bool),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Identifies the <see cref="DisplayItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayItemProperty =
            DependencyProperty.Register(
                "DisplayItem",
                typeof(object),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="IsSpinAnimationVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSpinAnimationVisibleProperty =
            DependencyProperty.Register(
                "IsSpinAnimationVisible",
                typeof(bool),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="ExpandedIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpandedIconProperty =
            DependencyProperty.Register(
                "ExpandedIcon",
                typeof(ImageSource),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(
                "Icon",
                typeof(ImageSource),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="StateIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StateIconProperty =
            DependencyProperty.Register(
                "StateIcon",
                typeof(ImageSource),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="OverlayIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OverlayIconProperty =
            DependencyProperty.Register(
                "OverlayIcon",
                typeof(ImageSource),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ToolTipContent"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ToolTipContentProperty =
            DependencyProperty.Register(
                "ToolTipContent",
                typeof(object),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="GlyphBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GlyphBrushProperty =
            DependencyProperty.Register(
                "GlyphBrush",
                typeof(Brush),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="GlyphMouseOverBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GlyphMouseOverBrushProperty =
            DependencyProperty.Register(
                "GlyphMouseOverBrush",
                typeof(Brush),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="IsExpandable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandableProperty =
            DependencyProperty.Register(
                "IsExpandable",
                typeof(bool),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="IsSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                "IsSelected",
                typeof(bool),
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(false));
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="TreeListItemPresenter"/> class.
        /// </summary>
        static TreeListItemPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TreeListItemPresenter),
                new FrameworkPropertyMetadata(typeof(TreeListItemPresenter)));
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets how deep the node sits; root nodes are at depth zero.
        /// </summary>
        public int Depth
        {
            get { return (int)this.GetValue(DepthProperty); }
            set { this.SetValue(DepthProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the node shows its children.
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the data item shown.
        /// </summary>
        public object DisplayItem
        {
            get { return this.GetValue(DisplayItemProperty); }
            set { this.SetValue(DisplayItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a busy animation shows beside the item.
        /// </summary>
        public bool IsSpinAnimationVisible
        {
            get { return (bool)this.GetValue(IsSpinAnimationVisibleProperty); }
            set { this.SetValue(IsSpinAnimationVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon shown while the node is expanded.
        /// </summary>
        public ImageSource ExpandedIcon
        {
            get { return (ImageSource)this.GetValue(ExpandedIconProperty); }
            set { this.SetValue(ExpandedIconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon of the item.
        /// </summary>
        public ImageSource Icon
        {
            get { return (ImageSource)this.GetValue(IconProperty); }
            set { this.SetValue(IconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon that shows the item's state.
        /// </summary>
        public ImageSource StateIcon
        {
            get { return (ImageSource)this.GetValue(StateIconProperty); }
            set { this.SetValue(StateIconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the icon drawn over the item's icon.
        /// </summary>
        public ImageSource OverlayIcon
        {
            get { return (ImageSource)this.GetValue(OverlayIconProperty); }
            set { this.SetValue(OverlayIconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tool tip of the item.
        /// </summary>
        public object ToolTipContent
        {
            get { return this.GetValue(ToolTipContentProperty); }
            set { this.SetValue(ToolTipContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text of the item.
        /// </summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush of the expander glyph.
        /// </summary>
        public Brush GlyphBrush
        {
            get { return (Brush)this.GetValue(GlyphBrushProperty); }
            set { this.SetValue(GlyphBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush of the expander glyph under the mouse.
        /// </summary>
        public Brush GlyphMouseOverBrush
        {
            get { return (Brush)this.GetValue(GlyphMouseOverBrushProperty); }
            set { this.SetValue(GlyphMouseOverBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the node can have children.
        /// </summary>
        public bool IsExpandable
        {
            get { return (bool)this.GetValue(IsExpandableProperty); }
            set { this.SetValue(IsExpandableProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the row is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }
        #endregion // Properties

        #region Nested Types
        /// <summary>
        /// Turns a depth into the width of its indent.
        /// </summary>
        private sealed class DepthToIndentConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is int depth ? depth * 16.0 : 0.0;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
        #endregion // Nested Types
    } // LORVIVIO.Editor.Controls.Presenters.TreeListItemPresenter {Class}
} // LORVIVIO.Editor.Controls.Presenters {Namespace}
