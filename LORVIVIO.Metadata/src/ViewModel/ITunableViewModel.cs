/*
 * Declares the view model contract that exposes a wrapped ITunable model.
 */
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Metadata.ViewModel
{
    public interface ITunableViewModel
    {
        ITunable Model { get; }
    }

} // LORVIVIO.Metadata.ViewModel namespace
