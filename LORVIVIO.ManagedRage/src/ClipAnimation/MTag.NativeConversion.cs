using System;

namespace LORVIVIO.ManagedRage.ClipAnimation
{
    public partial class MTag
    {
        /// <summary>
        /// XML counterpart of GenerateUnmanagedTag: the property in XML form, marked as a tag with its start and
        /// end.
        /// </summary>
        unsafe public rage.PropertyXML* GenerateUnmanagedTagXml()
        {
            rage.PropertyXML* property = m_Property.GenerateUnmanagedPropertyXml();
            set_tag_xml(property,
                System.Convert.ToSingle(m_Start),
                System.Convert.ToSingle(m_End));
            return property;
        }

        /// <summary>
        /// Builds the managed tag for a native one; the tag is named after its property.
        /// </summary>
        internal static unsafe MTag FromUnmanaged(rage.crTag* tag)
        {
            rage.crProperty* property = get_tag_property(tag);
            MProperty prop = MProperty.FromUnmanaged(property);
            delete_property(property);
            return new MTag(prop.GetName(), get_start(tag), get_end(tag), prop);
        }
    }
}
