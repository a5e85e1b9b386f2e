/*
 * Declares a property instance contract that additionally reports an integer Index.
 */
using System;

namespace LORVIVIO.Base.ComponentModel
{
    public interface IListItemPropertyInstance : IPropertyInstance
    {
        int Index { get; }
    }

} // LORVIVIO.Base.ComponentModel namespace
