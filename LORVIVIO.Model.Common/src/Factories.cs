using System;
using System.Collections.Generic;
using LORVIVIO.Configuration;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// Creates a build's levels from the given source.
    /// </summary>
    public interface ILevelFactory : IDisposable
    {
        ILevelCollection CreateCollection(DataSource source, String buildIdentifier = null);
    } // ILevelFactory

    /// <summary>
    /// Creates a build's weapons from the given source.
    /// </summary>
    public interface IWeaponFactory
    {
        IWeaponCollection CreateCollection(DataSource source, String buildIdentifier = null);
    } // IWeaponFactory

    /// <summary>
    /// Creates the platforms a project builds for from the given source.
    /// </summary>
    public interface IPlatformFactory
    {
        IPlatformCollection CreateCollection(DataSource source, IConfig config);
    } // IPlatformFactory

    /// <summary>
    /// The platforms a project builds for.
    /// </summary>
    public interface IPlatformCollection : IList<LORVIVIO.Platform.Platform>
    {
    } // IPlatformCollection
} // LORVIVIO.Model.Common namespace

namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// Creates a build's cutscenes and clip dictionaries from the given source.
    /// </summary>
    public interface IAnimationFactory
    {
        ICutsceneCollection CreateCutsceneCollection(DataSource source, String buildIdentifier = null);
        IClipDictionaryCollection CreateClipDictionaryCollection(DataSource source, String buildIdentifier = null);
    } // IAnimationFactory
} // LORVIVIO.Model.Common.Animation namespace

namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// Creates a level's map hierarchy from the given source.
    /// </summary>
    public interface IMapFactory
    {
        IMapHierarchy CreateHierarchy(DataSource source, ILevel level, String buildIdentifier = null);
    } // IMapFactory
} // LORVIVIO.Model.Common.Map namespace
