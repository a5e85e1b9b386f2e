/*
 * A read-only view of one link: its target node, the target's identity and its resolution status
 * flags.
 */
using LORVIVIO.Pipeline.Core;
using System;

namespace LORVIVIO.ObjectLinks
{
    public interface IObjectLink
    {
        LinkStatusFlags StatusFlags { get; }
        IObjectLinkNode Target { get; }
        String Name { get; }
        Guid Guid { get; }
        IContentNode ContentNode { get; }
    }
}
