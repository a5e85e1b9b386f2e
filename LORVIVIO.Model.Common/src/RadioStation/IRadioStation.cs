namespace LORVIVIO.Model.Common.RadioStation
{
    /// <summary>
    /// A radio station, with its name and the name shown to players.
    /// </summary>
    public interface IRadioStation : IAsset
    {
        /// <summary>
        /// The station's display name.
        /// </summary>
        string FriendlyName { get; }
    } // IRadioStation
} // LORVIVIO.Model.Common.RadioStation namespace
