namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Marks the layout items that a <see cref="LayoutGroup"/> may hold: groups, document
    /// containers, document and tool window groups, bookmarks and view proxies.
    /// </summary>
    public interface ILayoutGroupChild
    {
    } // LORVIVIO.Editor.UI.Docking.Layout.ILayoutGroupChild {Interface}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
