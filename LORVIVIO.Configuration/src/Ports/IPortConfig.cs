/*
 * Port configuration: the source filename and a map from names to port numbers.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.Configuration.Ports
{
    public interface IPortConfig
    {
        String Filename { get; }
        IDictionary<string, int> Ports { get; }
    }
}
