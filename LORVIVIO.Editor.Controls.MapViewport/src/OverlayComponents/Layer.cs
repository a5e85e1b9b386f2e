using System.Collections.ObjectModel;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Editor.Controls.MapViewport.OverlayComponents
{
    /// <summary>
    /// A named group of overlay components that the map viewport draws above its background.
    /// </summary>
    public class Layer : UndoablePropertyChangedBase
    {
        #region Private Fields
        private readonly ObservableCollection<Component> _components;

        private bool _isVisible;

        private readonly bool _isHitTestVisible;

        private readonly string _name;
        #endregion // Private Fields

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="Layer"/> class.
        /// </summary>
        /// <param name="name">The name shown for the layer.</param>
        /// <param name="isVisible">Whether the layer is shown to start with.</param>
        /// <param name="isHitTestVisible">Whether its components take mouse input.</param>
        public Layer(string name, bool isVisible, bool isHitTestVisible)
            : base(null)
        {
            _name = name;
            _isVisible = isVisible;
            _isHitTestVisible = isHitTestVisible;
            _components = new ObservableCollection<Component>();
        }
        #endregion // Constructor

        #region Properties
        public ObservableCollection<Component> Components
        {
            get { return _components; }
        }

        public bool IsHitTestVisible
        {
            get { return _isHitTestVisible; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value, "IsVisible"); }
        }

        public string Name
        {
            get { return _name; }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.Layer {Class}
} // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents {Namespace}
