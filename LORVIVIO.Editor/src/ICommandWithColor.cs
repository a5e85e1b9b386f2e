using System.Windows.Media;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides the base interface for commands that require a colour to be specified, while
    /// attempting to be agnostic about the colour format. The string is used for statically
    /// specifying colours, whereas the Colour is used to specify the colour that will actually be
    /// used in the UI.
    /// </summary>
    internal interface ICommandWithColor
    {
        #region Properties
        /// <summary>
        /// The interface is internal, so only this assembly can implement it or see this property.
        /// </summary>
        Color Color { get; set; }

        #endregion // Properties
    } // LORVIVIO.Editor.ICommandWithColor
} // LORVIVIO.Editor
