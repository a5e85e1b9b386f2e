using System;
using System.Collections.Generic;
using System.Reflection;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Model.Common.Mission;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// The collections that travel as the game asset and build services' collection interfaces: the mission
    /// and clip dictionary collections, and the cutscene collection of LORVIVIO.Model.Animation,
    /// which builds on this assembly and so is named here.
    /// </summary>
    public static class GameAssetKnownTypes
    {
        #region Static Methods
        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            yield return typeof(MissionCollection);
            yield return typeof(ClipDictionaryCollection);
            yield return Type.GetType("LORVIVIO.Model.Animation.LocalCutsceneCollection, LORVIVIO.Model.Animation", true);
        }
        #endregion // Static Methods
    } // GameAssetKnownTypes
} // LORVIVIO.Statistics.Common.ServiceContract namespace
