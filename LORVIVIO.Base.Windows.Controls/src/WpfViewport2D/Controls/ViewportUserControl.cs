using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Base.Windows.Controls.WpfViewport2D.Actions;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D.Controls
{
    /// <summary>
    /// Handler of a click on the viewport that picked no geometry.
    /// </summary>
    public delegate void ViewportClickEventHandler(object sender, ViewportClickEventArgs e);

    /// <summary>
    /// Base of the controls that act on a <see cref="Viewport2D"/>'s mouse input (pan, zoom,
    /// selection): each registers the events it handles with the viewport's
    /// <see cref="ActionManager"/>, which calls the matching handler with the viewport as sender.
    /// </summary>
    public class ViewportUserControl : UserControl, INotifyPropertyChanged
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events

        #region Controller Methods
        public virtual void OnManagerMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        public virtual void OnManagerMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        public virtual void OnManagerMouseMove(object sender, MouseEventArgs e)
        {
        }

        public virtual void OnManagerMouseWheelMove(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Registers the events this control handles with the manager.
        /// </summary>
        public virtual void RegisterActionsWithManager(ActionManager manager)
        {
        }
        #endregion // Controller Methods

        #region Protected Methods
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // Protected Methods
    } // ViewportUserControl
} // LORVIVIO.Base.Windows.Controls.WpfViewport2D.Controls namespace
