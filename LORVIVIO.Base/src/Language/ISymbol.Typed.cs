using System;

namespace LORVIVIO.Base.Language
{
    /// <summary>
    /// Adds a type of the caller's chosen enum on top of the plain symbol name.
    /// </summary>
    public interface ISymbol<TYPEENUM> : ISymbol
    {
        // Symbol type.
        TYPEENUM Type { get; }
    }
} // LORVIVIO.Base.Language namespace
