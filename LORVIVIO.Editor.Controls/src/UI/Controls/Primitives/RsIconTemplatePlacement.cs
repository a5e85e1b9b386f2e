using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// The template part that hosts the icon of a control; setting <see cref="Icon"/> puts the
    /// icon element into the visual tree at the place of this element.
    /// </summary>
    public class RsIconTemplatePlacement : Decorator
    {
        #region Properties
        /// <summary>
        /// Gets or sets the icon shown in this placement.
        /// </summary>
        public RsIconElement Icon
        {
            get { return this.Child as RsIconElement; }
            set
            {
                if (!ReferenceEquals(this.Child, value))
                {
                    this.Child = value;
                }
            }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsIconTemplatePlacement {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
