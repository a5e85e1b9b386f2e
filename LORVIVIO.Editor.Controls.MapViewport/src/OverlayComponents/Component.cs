using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Editor.Controls.MapViewport.OverlayComponents
{
    /// <summary>
    /// Base for items drawn on the map overlay; subclasses supply Position and PositionOrigin.
    /// </summary>
    public abstract class Component : UndoablePropertyChangedBase
    {
        #region Private Fields
        /// <summary>
        /// Private field for the <see cref="LeftMouseDownCommand"/> property.
        /// </summary>
        private ICommand _leftMouseDownCommand;

        /// <summary>
        /// Private field for the <see cref="ScaleFactor"/> property.
        /// </summary>
        private double _scaleFactor;

        /// <summary>
        /// Private field for the <see cref="Tag"/> property.
        /// </summary>
        private object _tag;

        /// <summary>
        /// Private field for the <see cref="ToolTip"/> property.
        /// </summary>
        private string _tooltip;
        #endregion // Private Fields
        
        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="Component"/> class.
        /// </summary>
        protected Component()
            : base(null)
        {
            // A factor of 1 means no scaling until one is set.
            _scaleFactor = 1.0;
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// Fits MouseEventProperties, whose handler passes the element's DataContext to the command
        /// as a Component.
        /// </summary>
        public ICommand LeftMouseDownCommand
        {
            get { return _leftMouseDownCommand; }
            // Like the other properties here, this uses SetProperty and is not recorded for undo.
            set { SetProperty(ref _leftMouseDownCommand, value, "LeftMouseDownCommand"); }
        }

        public abstract Point Position { get; set; }
        
        public abstract PositionOrigin PositionOrigin { get; set; }

        public double ScaleFactor
        {
            get { return _scaleFactor; }
            set { this.SetProperty(ref _scaleFactor, value, "ScaleFactor"); }
        }

        /// <summary>
        /// Gets or sets the tag object that has been associated with this component.
        /// </summary>
        public object Tag
        {
            get { return _tag; }
            set { this.SetProperty(ref this._tag, value, "Tag"); }
        }

        public string ToolTip
        {
            get { return _tooltip; }
            set { this.SetProperty(ref _tooltip, value, "ToolTip"); }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.Component {Class}
} // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents {Namespace}
