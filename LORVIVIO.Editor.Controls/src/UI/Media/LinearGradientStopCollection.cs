using System.Collections.ObjectModel;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a collection of gradient stops that can be used with a
    /// <see cref="LinearGradientColourResource"/>.
    /// </summary>
    public class LinearGradientStopCollection : Collection<LinearGradientStopBase>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="LinearGradientStopCollection"/> class.
        /// </summary>
        public LinearGradientStopCollection()
        {
        }
    }
} // LORVIVIO.Editor.UI.Media
