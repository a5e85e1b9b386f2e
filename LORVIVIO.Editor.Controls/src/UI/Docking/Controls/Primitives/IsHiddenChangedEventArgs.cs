using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides data for the <see cref="DockingProperties.IsHiddenChangedEvent"/>
    /// routed event.
    /// </summary>
    public class IsHiddenChangedEventArgs
        : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IsHiddenChangedEventArgs"/> class.
        /// </summary>
        /// <param name="newValue">
        /// The new value of the <see cref="DockingProperties.IsHiddenProperty"/>.
        /// </param>
        /// <param name="source">
        /// The source where the hide property changed.
        /// </param>
        public IsHiddenChangedEventArgs(bool newValue, UIElement source)
            : base(DockingProperties.IsHiddenChangedEvent, source)
        {
            this.NewValue = newValue;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the new value for the <see cref="DockingProperties.IsHiddenProperty"/>.
        /// </summary>
        public bool NewValue
        {
            get;
            private set;
        }
        #endregion Properties
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives
