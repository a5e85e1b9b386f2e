/*
 * Declares a property definition contract that also reports an item System.Type.
 */
using System;

namespace LORVIVIO.Base.ComponentModel
{
    public interface IListPropertyDefinition : IPropertyDefinition
    {
        System.Type ItemType { get; }
    }

} // LORVIVIO.Base.ComponentModel namespace
