/*
 * Declares one callback through which an implementer receives an exception to handle.
 */
namespace LORVIVIO.Base.Threading
{
    using System;

    public interface IErrorHandler
    {
        void HandleError(Exception ex);
    }

} // LORVIVIO.Base.Threading namespace
