/*
 * Builds a managed view of an animation clip on top of native objects. The constructor creates one
 * of two native objects, chosen by the clip type. A Normal clip gets a native extractor, plus
 * handles to its property, tag and duration data. An XML clip gets a single native clip object.
 * PopulatePropertiesAndTags copies that native data into m_Tags, m_Properties and m_Duration.
 * ReleaseClip frees whichever native object was created, so the native handles stay valid only
 * from construction until ReleaseClip.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.ManagedRage.ClipAnimation
{
    public partial class MClip
    {
        #region Constructors
        /// <summary>
        /// A Normal clip. Call Init first.
        /// </summary>
        public MClip()
            : this(ClipType.Normal)
        {
        }

        /// <summary>
        /// A clip backed by the native object for the given type. Call Init first.
        /// </summary>
        public unsafe MClip(ClipType type)
        {
            m_ClipType = type;
            m_Properties = new List<MProperty>();
            m_Tags = new List<MTag>();
            m_Duration = 0.0f;
            m_HasLoaded = false;
            m_Filename = String.Empty;

            // Only Normal and XML create native objects. For any other type the native pointers
            // stay null and population copies nothing.
            if (m_ClipType == ClipType.Normal)
            {
                m_UnmanagedExtractor = new_extractor();
                // The property, tag and duration handles are all taken from the extractor, and
                // ReleaseClip clears them at the same moment it deletes the extractor.
                m_UnmanagedProperties = get_properties(m_UnmanagedExtractor);
                m_UnmanagedTags = get_tags(m_UnmanagedExtractor);
                m_UnmanagedDurationAttribute = get_duration_attribute(m_UnmanagedExtractor);
            }
            else if (m_ClipType == ClipType.XML)
            {
                m_ClipObject = new_clip_xml();
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the managed tag and property lists, and the duration, from the native clip.
        /// </summary>
        private unsafe void PopulatePropertiesAndTags()
        {
            FlushManagedPropertiesAndTags();

            if (m_ClipType == ClipType.Normal)
            {
                int tagCount = get_tag_count(m_UnmanagedTags);
                for (int i = 0; i < tagCount; i++)
                {
                    rage.crTag* tag = get_tag(m_UnmanagedTags, i);
                    m_Tags.Add(MTag.FromUnmanaged(tag));
                    // The native tag is deleted in the same iteration, once MTag.FromUnmanaged has
                    // returned, so only the managed copy outlives the loop.
                    delete_tag(tag);
                }

                int propertyCount = get_property_count(m_UnmanagedProperties);
                for (int i = 0; i < propertyCount; i++)
                {
                    rage.crProperty* property = get_property(m_UnmanagedProperties, i);
                    m_Properties.Add(MProperty.FromUnmanaged(property));
                    delete_property(property);
                }

                m_Duration = get_float(m_UnmanagedDurationAttribute);
            }
            else if (m_ClipType == ClipType.XML)
            {
                // Tags and properties share the clip object's property collection.
                int count = get_properties_xml_count(m_ClipObject);
                for (int i = 0; i < count; i++)
                {
                    rage.crProperty* property = get_properties_xml(m_ClipObject, i);
                    float start, end;
                    MProperty prop = MProperty.FromUnmanaged(property);
                    // The XML clip keeps tags and properties in one collection. is_tag picks the
                    // tags and fills start and end with the tag's time range, and every other
                    // entry goes to m_Properties.
                    if (is_tag(property, &start, &end))
                    {
                        m_Tags.Add(new MTag(prop.GetName(), start, end, prop));
                    }
                    else
                    {
                        m_Properties.Add(prop);
                    }
                    delete_property(property);
                }

                m_Duration = get_duration_xml(m_ClipObject);
            }
        }

        /// <summary>
        /// Frees the native clip objects.
        /// </summary>
        private unsafe void ReleaseClip()
        {
            // The three handles taken from the extractor are nulled together with it rather than
            // deleted one by one. Nulling everything also makes a second ReleaseClip call do
            // nothing.
            if (m_UnmanagedExtractor != null)
            {
                delete_extractor(m_UnmanagedExtractor);
                m_UnmanagedExtractor = null;
                m_UnmanagedProperties = null;
                m_UnmanagedTags = null;
                m_UnmanagedDurationAttribute = null;
            }
            if (m_ClipObject != null)
            {
                delete_clip_xml(m_ClipObject);
                m_ClipObject = null;
            }
        }
    }
}
