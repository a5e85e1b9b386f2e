/*
 * Getter-only IData contract for an object that holds a single DateTime Value.
 */
using System;
using LORVIVIO.TechArt.Interfaces;

namespace LORVIVIO.TechArt.Data.Generic
{

    public interface IDateTimeData :
        IData
    {
        DateTime Value { get; }
    }
} // LORVIVIO.TechArt.Data.Generic
