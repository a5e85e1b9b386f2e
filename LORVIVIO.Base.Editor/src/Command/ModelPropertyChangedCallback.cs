/*
 * Callback signature taking a model and property-change arguments typed to values of T.
 */
namespace LORVIVIO.Base.Editor.Command
{
    public delegate void ModelPropertyChangedCallback<T>(IModel model, ModelPropertyChangedEventArgs<T> e);
}
