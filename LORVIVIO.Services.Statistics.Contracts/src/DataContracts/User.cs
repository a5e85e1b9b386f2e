/*
 * Names the user and studio of a session; it is embedded in ApplicationSession.User.
 */
using System.Runtime.Serialization;

namespace LORVIVIO.Services.Statistics.Contracts.DataContracts
{
    [DataContract]
    public class User
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Studio { get; set; }
    }
}
