/*
 * Represents a radio station as a data-contract asset with a serialized FriendlyName. The public
 * constructor sets both the asset name and the friendly name, while the private one leaves
 * FriendlyName null.
 */
namespace LORVIVIO.Model.Common.RadioStation
{
    [System.Runtime.Serialization.DataContract]
    public class RadioStation : AssetBase, IRadioStation
    {
        #region Properties
        [System.Runtime.Serialization.DataMember]
        public string FriendlyName { get; set; }
        #endregion // Properties

        #region Constructor(s)
        private RadioStation()
            : base()
        {
        }

        public RadioStation(string name, string friendlyName)
            : base(name)
        {
            this.FriendlyName = friendlyName;
        }
        #endregion // Constructor(s)
    } // RadioStation
} // LORVIVIO.Model.Common.RadioStation namespace
