/*
 * Lets link types write themselves into a metadata structure tunable built from a given member
 * definition.
 */
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Base.Editor;

namespace LORVIVIO.ObjectLinks
{
    public interface ILinkSerialisable
    {
        StructureTunable ToTunable(StructMember channelDef, IModel parent);
    }
} // LORVIVIO.ObjectLinks
