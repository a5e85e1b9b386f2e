using System;

namespace LORVIVIO.Base.ComponentModel
{
    /// <summary>
    /// A property of a model object, as it is on one instance.
    /// </summary>
    public interface IPropertyInstance
    {
    }

} // LORVIVIO.Base.ComponentModel namespace
