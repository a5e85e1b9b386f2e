/*
 * One named link channel on a node, holding at most one parent link plus any number of child
 * links.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.ObjectLinks
{
    public interface IObjectLinkChannel
    {
        String Name { get; }
        LinkChannel Channel { get; }
        LinkChannelCategory ChannelCategory { get; }
        
        IObjectLink Parent { get; }
        IEnumerable<IObjectLink> Children { get; }
    } // IObjectLinkChannel
} // LORVIVIO.ObjectLinks
