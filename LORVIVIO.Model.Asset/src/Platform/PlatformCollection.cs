/*
 * A plain list of platforms exposed through the IPlatformCollection interface.
 */
using System.Collections.Generic;
using LORVIVIO.Model.Common;
using LORVIVIO.Platform;

namespace LORVIVIO.Model.Asset.Platform
{
    public class PlatformCollection : List<LORVIVIO.Platform.Platform>, IPlatformCollection
    {
    } // PlatformCollection
}
