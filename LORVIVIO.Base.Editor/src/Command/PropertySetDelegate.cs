/*
 * Untyped single-value setter signature, exposed by IAtomicUndoRedoCommand as its Setter property.
 */
namespace LORVIVIO.Base.Editor.Command
{
    public delegate void PropertySetDelegate(object value);
}
