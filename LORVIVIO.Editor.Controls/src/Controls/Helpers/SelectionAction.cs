/*
 * Enumerates six selection actions; SingleSelection is zero, the default value.
 */
namespace LORVIVIO.Editor.Controls.Helpers
{
    public enum SelectionAction
    {
        SingleSelection,
        ExtendSelection,
        ToggleSelection,
        AddToSelection,
        RemoveFromSelection,
        SetAnchorItem,
    }
}
