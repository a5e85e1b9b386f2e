using System.Collections.Generic;

namespace LORVIVIO.Model.Common.RadioStation
{
    /// <summary>
    /// The game's radio stations.
    /// </summary>
    public interface IRadioStationCollection : IAsset, ICollection<IRadioStation>
    {
        /// <summary>
        /// The stations in this collection.
        /// </summary>
        LORVIVIO.Base.Collections.ObservableCollection<IRadioStation> RadioStations { get; }
    } // IRadioStationCollection
} // LORVIVIO.Model.Common.RadioStation namespace
