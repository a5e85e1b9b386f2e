using System;
using System.Collections.Generic;

namespace LORVIVIO.MaxUtils
{
    /// <summary>
    /// Property name to value map that 3ds Max scripts fill (a non-generic type, so MAXScript can
    /// create it) and hand to MaterialComparatorModel.AddRow.
    /// </summary>
    public class MaxDictionary : Dictionary<String, Object>
    {
    }
}
