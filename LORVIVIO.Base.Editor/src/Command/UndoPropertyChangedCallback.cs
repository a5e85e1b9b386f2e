/*
 * Callback signature pairing a model with undo property-change event arguments.
 */
namespace LORVIVIO.Base.Editor.Command
{
    public delegate void UndoPropertyChangedCallback(IModel model, UndoPropertyChangedEventArgs e);
}
