using System;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.RadioStation;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Model.Asset.RadioStation
{
    /// <summary>
    /// The statistics database side of the radio station factory.
    /// </summary>
    public partial class RadioStationFactory
    {
        #region Methods
        /// <summary>
        /// Creates a collection of the radio stations the statistics server holds. The stations
        /// are game assets the server keeps once, so the build identifier does not narrow them.
        /// </summary>
        private IRadioStationCollection CreateCollectionFromDatabase(String buildIdentifier)
        {
            RadioStationCollection stations = new RadioStationCollection();
            using (RadioStationClient client = new RadioStationClient())
            {
                foreach (RadioStationDto dto in client.GetAll().Items)
                {
                    stations.Add(new LORVIVIO.Model.Common.RadioStation.RadioStation(dto.Name, dto.FriendlyName));
                }
            }
            return stations;
        }
        #endregion // Methods
    } // RadioStationFactory
}
