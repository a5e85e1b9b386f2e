using System;

namespace LORVIVIO.Base.ComponentModel
{
    /// <summary>
    /// Defines a property of a model type.
    /// </summary>
    public interface IPropertyDefinition
    {
    }

} // LORVIVIO.Base.ComponentModel namespace
