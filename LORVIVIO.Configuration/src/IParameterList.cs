using System;
using System.Collections.Generic;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Named parameters read from configuration data (name to value).
    /// </summary>
    public interface IParameterList : IReadOnlyDictionary<String, Object>
    {
    } // IParameterList
} // LORVIVIO.Configuration
