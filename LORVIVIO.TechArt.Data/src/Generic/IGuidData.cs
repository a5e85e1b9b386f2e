/*
 * Getter-only IData contract for an object that holds a single Guid Value.
 */
using System;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{

    public interface IGuidData :
        IData
    {
        Guid Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
