using System;

namespace LORVIVIO.Base.ComponentModel
{
    /// <summary>
    /// Describes a property of a model object (its kind, as shown to the user).
    /// </summary>
    public interface IPropertyDescriptor
    {
    }

} // LORVIVIO.Base.ComponentModel namespace
