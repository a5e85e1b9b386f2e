/*
 * Extends property instances with adding an object, returning int, and removing by index.
 */
using System;

namespace LORVIVIO.Base.ComponentModel
{
    public interface IListPropertyInstance : IPropertyInstance
    {
        int Add(Object value);

        void RemoveAt(int index);
    }

} // LORVIVIO.Base.ComponentModel namespace
