/*
 * Turns an object link channel into a StructureTunable laid out by the given structure definition.
 * Each member's definition is looked up by the LINK_CHANNEL_ constant names, and
 * ObjectLink.ToTunable is called for the parent link and for each child.
 */
using System;

using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Base.Editor;

namespace LORVIVIO.ObjectLinks
{
    public partial class ObjectLinkChannel
    {
        /// <summary>
        /// Builds the stored structure of this channel: its name, channel and category, its parent
        /// link (left at the definition's defaults when there is none) and its child links.
        /// </summary>
        public StructureTunable ToTunable(StructMember channelDef, IModel parent)
        {
            // The structure tunable is made first because the string member and the child array
            // take it as their parent.
            StructureTunable structTun = new StructureTunable(channelDef, parent);
            Structure def = channelDef.Definition;

            structTun[LINK_CHANNEL_NAME] = new StringTunable((def.Members[LINK_CHANNEL_NAME] as StringMember), structTun, this.Name);
            EnumTunable channelTun = new EnumTunable(def.Members[LINK_CHANNEL_TYPE] as EnumMember);
            // Enum tunables hold the enum's integer value, so the stored value follows the enum's
            // numbering.
            channelTun.Value = (int)this.Channel;
            structTun[LINK_CHANNEL_TYPE] = channelTun;
            EnumTunable categoryTun = new EnumTunable(def.Members[LINK_CHANNEL_CATEGORY] as EnumMember);
            categoryTun.Value = (int)this.ChannelCategory;
            structTun[LINK_CHANNEL_CATEGORY] = categoryTun;

            if (this.Parent is ObjectLink)
            {
                structTun[LINK_CHANNEL_PARENT] = (this.Parent as ObjectLink).ToTunable((def.Members[LINK_CHANNEL_PARENT] as StructMember), structTun);
            }

            ArrayMember childArrayDef = (def.Members[LINK_CHANNEL_CHILDREN] as ArrayMember);
            ArrayTunable childArray = new ArrayTunable(childArrayDef, structTun);
            StructMember childDef = (childArrayDef.ElementType as StructMember);
            // Children that are not ObjectLink instances are skipped, so the array can hold fewer
            // entries than Children; the order of the rest is kept.
            foreach (IObjectLink child in this.Children)
            {
                if (child is ObjectLink)
                {
                    childArray.Add((child as ObjectLink).ToTunable(childDef, childArray));
                }
            }
            structTun[LINK_CHANNEL_CHILDREN] = childArray;
            return structTun;
        }
    } // ObjectLinkChannel
} // LORVIVIO.ObjectLinks
