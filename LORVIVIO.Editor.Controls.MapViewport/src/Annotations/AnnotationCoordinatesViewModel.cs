using LORVIVIO.Editor;

namespace LORVIVIO.Editor.Controls.MapViewport.Annotations
{
    /// <summary>
    /// Holds the X and Y entered in AnnotationCoordinatesWindow; AddAnnotationAction reads them
    /// only after the dialog is confirmed.
    /// </summary>
    public class AnnotationCoordinatesViewModel : NotifyPropertyChangedBase
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="X"/> property.
        /// </summary>
        private double _x;

        /// <summary>
        /// The private field used for the <see cref="Y"/> property.
        /// </summary>
        private double _y;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Defaults to the origin (0, 0).
        /// </summary>
        public AnnotationCoordinatesViewModel()
            : this(0.0, 0.0)
        {
        }

        public AnnotationCoordinatesViewModel(double x, double y)
        {
            this._x = x;
            this._y = y;
        }
        #endregion // Constructors

        #region Properties
        public double X
        {
            get { return this._x; }
            set { this.SetProperty(ref this._x, value, "X"); }
        }

        public double Y
        {
            get { return this._y; }
            set { this.SetProperty(ref this._y, value, "Y"); }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.MapViewport.Annotations.AnnotationCoordinatesViewModel
} // LORVIVIO.Editor.Controls.MapViewport.Annotations
