/*
 * Declares a view model contract that exposes an IMember model and its parent view model.
 */
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.ViewModel
{
    public interface IMemberViewModel
    {
        IMember Model { get; }
        IMemberViewModel Parent { get; }
    }

} // LORVIVIO.Metadata.ViewModel namespace
