/*
 * Lines up a thin Border inside a menu popup so that it sits against the menu item the popup came
 * from. Used as a markup value on a Border, ProvideValue finds the Border's logical Popup ancestor
 * and hooks its Opened event. On each opening, OnPopupOpened finds the 2-unit-high Border and the
 * element named by ElementName. It compares their screen positions and then hides, collapses or
 * resizes the strip, or nudges the popup sideways.
 */
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Interop.Microsoft.Windows;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;

namespace LORVIVIO.Editor.Controls.Extensions
{
    public class MenuPopupPositionerExtension : MarkupExtension
    {
        #region Field(s)
        private string _elementName;
        #endregion Field(s)

        #region Constructor(s)
        public MenuPopupPositionerExtension()
        {
        }

        public MenuPopupPositionerExtension(string elementName)
            : base()
        {
            this._elementName = elementName;
        }
        #endregion Constructor(s)

        #region Properties
        [ConstructorArgument("_elementName")]
        public string ElementName
        {
            get { return this._elementName; }
            set { this._elementName = value; }
        }
        #endregion Properties

        #region Overridden Methods
        /// <summary>
        /// When the target is a Border, returns a 1-unit Thickness for the property being set. In
        /// every other case it returns the extension itself, and no handler is attached. The Opened
        /// handler is attached only when a logical Popup ancestor exists.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                return this;
            }

            IProvideValueTarget target =
                serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (target == null)
            {
                return this;
            }

            Border border = target.TargetObject as Border;
            if (border == null)
            {
                return this;
            }

            Popup popup = border.GetLogicalAncestor<Popup>(false);
            if (popup != null)
            {
                popup.Opened += this.OnPopupOpened;
            }

            return new Thickness(1);
        }
        #endregion Overridden Methods

        #region Event Methods
        private void OnPopupOpened(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;
            if (popup == null)
            {
                return;
            }

            Border target = null;
            // Picks the first logical descendant Border whose Height is exactly 2 as the strip to
            // position; without one, nothing changes.
            foreach (Border b in popup.GetLogicalDescendents<Border>())
            {
                if (b.Height == 2.0)
                {
                    target = b;
                    break;
                }
            }
            if (target == null)
            {
                return;
            }

            // The name lookup goes through the strip's name scope, so ElementName must resolve
            // from there.
            FrameworkElement toItem = target.FindName(this.ElementName) as FrameworkElement;
            if (toItem == null)
            {
                return;
            }

            Point toItemTopLeft = toItem.PointToScreen(new Point(0, 0));
            // Reads the popup's native window rectangle in screen pixels, so it can be compared
            // with the item's PointToScreen result.
            Rect popupPosition =
                User32.GetWindowRect(((HwndSource)PresentationSource.FromVisual(popup.Child)).Handle);

            // For side placements the strip is always collapsed. The popup is shifted 2 units only
            // when it opened on the opposite side from the one requested.
            if (popup.Placement == PlacementMode.Left)
            {
                target.Visibility = Visibility.Collapsed;
                if (popupPosition.Left > toItemTopLeft.X)
                {
                    popup.HorizontalOffset = 2;
                }
                return;
            }
            else if (popup.Placement == PlacementMode.Right)
            {
                target.Visibility = Visibility.Collapsed;
                if (popupPosition.Left < toItemTopLeft.X)
                {
                    popup.HorizontalOffset = -2;
                }
                return;
            }

            // If the item's top is below the popup's top, the popup opened above it; Hidden keeps
            // the strip's layout space while not drawing it.
            if (toItemTopLeft.Y > popupPosition.Top)
            {
                target.Visibility = Visibility.Hidden;
                return;
            }

            // Converts device pixels to logical units. With factor 1, item X 110, popup left 100,
            // popup width 200 and item ActualWidth 80, the margin is 11 and the width is min(78,
            // 190) = 78.
            double factor = DpiHelper.DeviceToLogicalScalingFactorX;
            double left = 1 + (toItemTopLeft.X - popupPosition.Left) * factor;
            double width = Math.Max(0, (popupPosition.Left + popupPosition.Width - toItemTopLeft.X) * factor);
            target.Margin = new Thickness(left, 0, 0, 0);
            target.Width = Math.Min(toItem.ActualWidth - 2, width);
            target.Visibility = Visibility.Visible;
        }
        #endregion Event Methods
    } // MenuPopupPositionerExtension
}
