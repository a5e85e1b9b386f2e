using System;
using System.Collections.Generic;

namespace LORVIVIO.ManagedRage.ClipAnimation
{
    public partial class MProperty
    {
        /// <summary>
        /// Builds the managed property for a native one: its name and a copy of each attribute.
        /// </summary>
        internal static unsafe MProperty FromUnmanaged(rage.crProperty* property)
        {
            List<MPropertyAttribute> attributes = new List<MPropertyAttribute>();
            int count = get_attribute_count(property);
            for (int i = 0; i < count; i++)
            {
                attributes.Add(MPropertyAttribute.FromUnmanaged(get_attribute(property, i)));
            }
            return new MProperty(new String(get_name(property)), attributes);
        }
    }
}
