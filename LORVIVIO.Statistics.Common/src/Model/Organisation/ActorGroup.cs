/*
 * Actor subtype adding nothing beyond Actor's Id and Name.
 */
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Organisation
{
    [DataContract]
    public class ActorGroup : Actor
    {
    } // ActorGroup

} // LORVIVIO.Statistics.Common.Model.Organisation
