/*
 * A linkable object identified by GUID that owns its link channels. Links are looked up per
 * channel and by direction, and are added or removed through Link and Unlink, which take the
 * channel and whether the other end is a child.
 */
using LORVIVIO.Pipeline.Core;
using System;
using System.Collections.Generic;

namespace LORVIVIO.ObjectLinks
{
    public interface IObjectLinkNode
    {
        string Name { get; }
        System.Guid Guid { get; }
        IContentNode ContentNode { get; }

        IEnumerable<IObjectLinkChannel> Channels { get; }

        bool AssetExistent();
        IObjectLinkChannel GetChannel(LinkChannel channel);
        IObjectLink FindLinkInChannel(Guid targetGuid, IObjectLinkChannel channel, SearchTroolean direction = SearchTroolean.Either);
        IObjectLink Link(ObjectLinkMgr linkMgr, IContentNode targetContentNode, Guid targetGuid, LinkChannel channel, string targetname="undefined", bool asChild = false);
        bool Unlink(IObjectLinkNode linkTarget, LinkChannel channel, bool isChild = false);
    } // IObjectLinkNode
} // LORVIVIO.ObjectLinks
