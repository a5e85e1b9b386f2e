using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// A game level: its map, background image, spawn data and the characters, vehicles and
    /// weapons it uses, loaded as streamable stats.
    /// </summary>
    public interface ILevel : IAsset, IStreamableObject, IComparable<ILevel>, IEquatable<ILevel>, IDisposable
    {
        ILevelCollection ParentCollection { get; }
        bool Initialised { get; set; }
        BitmapImage Image { get; }
        BoundingBox2f ImageBounds { get; }
        IList<ISpawnPoint> SpawnPoints { get; }
        IList<ISpawnPointCluster> SpawnPointClusters { get; }
        IList<IChainingGraph> ChainingGraphs { get; }
        string ExportDataPath { get; }
        string ProcessedDataPath { get; }
        IMapHierarchy MapHierarchy { get; set; }
        ICharacterCollection Characters { get; set; }
        IVehicleCollection Vehicles { get; set; }
        IWeaponCollection Weapons { get; set; }
    } // ILevel

    /// <summary>
    /// The levels of a build.
    /// </summary>
    public interface ILevelCollection : IAsset, ICollection<ILevel>, IDisposable
    {
        ObservableCollection<ILevel> Levels { get; }
        void LoadAllStats();
        void LoadStats(IEnumerable<StreamableStat> statsToLoad);
    } // ILevelCollection
} // LORVIVIO.Model.Common namespace
