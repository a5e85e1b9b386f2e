namespace LORVIVIO.Editor.Controls.MapViewport.OverlayComponents
{
    /// <summary>
    /// Which point of an overlay component its Position names.
    /// </summary>
    public enum PositionOrigin
    {
        /// <summary>
        /// The component's top-left corner sits at its position.
        /// </summary>
        TopLeft,

        /// <summary>
        /// The component is centred on its position.
        /// </summary>
        Center,
    } // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.PositionOrigin {Enum}
} // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents {Namespace}
