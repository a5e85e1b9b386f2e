/*
 * Wraps a native animation clip so managed code can load it, edit its tags and properties as
 * ordinary lists, and save it back. Each instance works in one of two modes chosen by m_ClipType.
 * Normal clips go through the metadata extractor and separate native tag and property vectors. XML
 * clips go through a single native clip object. Load reads the file natively and calls
 * PopulatePropertiesAndTags to fill the managed lists. Save first rebuilds the native side from
 * those lists, then writes to the filename remembered from Load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using LORVIVIO.ManagedRage;
using LORVIVIO.ManagedRage.ClipAnimation;
using LORVIVIO.ManagedRage.File;

namespace LORVIVIO.ManagedRage.ClipAnimation
{
    public partial class MClip : System.IDisposable
    {
        /// <summary>
        /// Selects which native backing Load, Save and the flush and update helpers use; any other
        /// value makes them skip both branches.
        /// </summary>
        public enum ClipType
        {
            Normal,
            XML
        }

        /// <summary>
        /// Native state for Normal clips; the tag and property vectors are flushed and refilled
        /// around each Load and Save.
        /// </summary>
        private unsafe rage.crMetadataExtractor* m_UnmanagedExtractor;
        private unsafe rage.crProperties* m_UnmanagedProperties;
        private unsafe rage.crTags* m_UnmanagedTags;
        private unsafe rage.crPropertyAttributeFloat* m_UnmanagedDurationAttribute;
        private List<MProperty> m_Properties;
        private List<MTag> m_Tags;
        private ValueType m_Duration;
        /// <summary>
        /// Holds a boxed bool, set by Load and Unload and handed out as ValueType by GetHasLoaded.
        /// </summary>
        private ValueType m_HasLoaded;
        private String m_Filename;
        /// <summary>
        /// Native backing for XML clips, used instead of the extractor and vectors above.
        /// </summary>
        private unsafe rage.ClipXML* m_ClipObject;
        private ClipType m_ClipType;

        #region Constructors
        /// <summary>
        /// Runs clip_init and then cRage.Init at most once; after that the static flag turns later
        /// calls into no-ops.
        /// </summary>
        public static void Init()
        {
            if (!m_Initialised)
            {
                clip_init();
                cRage.Init();
                m_Initialised = true;
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Stores the filename even when loading fails, so a later Save writes to it. Returns the
        /// boxed success flag. OnLoad fires only after a successful Normal load, never for XML
        /// clips.
        /// </summary>
        public ValueType Load(String filename)
        {
            m_Filename = filename;

            if (m_ClipType == ClipType.Normal)
            {
                // Only Normal clips clear their native vectors before reading; the XML branch
                // reads straight into m_ClipObject.
                FlushUnmanagedPropertiesAndTags();
                // Convert the input filename.
                unsafe
                {
                    sbyte* ansiFilename = (sbyte*)Marshal.StringToHGlobalAnsi(filename);
                    if (load_clip(m_UnmanagedExtractor, ansiFilename))
                    {
                        // The ANSI copy is freed on both outcomes before anything else runs, so
                        // neither branch keeps it allocated.
                        Marshal.FreeHGlobal((IntPtr)ansiFilename);
                        PopulatePropertiesAndTags();

                        m_HasLoaded = true;
                        // Send notification.
                        EventArgs e = new EventArgs();
                        // Copying the delegate to a local means a handler removed on another
                        // thread between the null check and the call cannot cause a null
                        // invocation.
                        EventHandler handler = OnLoad;
                        if (handler != null)
                        {
                            handler(this, e);
                        }
                    }
                    else
                    {
                        Marshal.FreeHGlobal((IntPtr)ansiFilename);
                        m_HasLoaded = false;
                    }
                }
            }
            else if (m_ClipType == ClipType.XML)
            {
                unsafe
                {
                    sbyte* ansiFilename = (sbyte*)Marshal.StringToHGlobalAnsi(filename);
                    if (load_clip_xml(m_ClipObject, ansiFilename))
                    {
                        Marshal.FreeHGlobal((IntPtr)ansiFilename);
                        PopulatePropertiesAndTags();
                        m_HasLoaded = true;
                    }
                    else
                    {
                        Marshal.FreeHGlobal((IntPtr)ansiFilename);
                        m_HasLoaded = false;
                    }
                }
            }

            return m_HasLoaded;
        }

        /// <summary>
        /// Clears the managed lists, clears the native vectors for Normal clips only, and marks the
        /// clip as not loaded; the filename is kept.
        /// </summary>
        public void Unload()
        {
            FlushManagedPropertiesAndTags();
            FlushUnmanagedPropertiesAndTags();
            m_HasLoaded = false;
        }

        /// <summary>
        /// Pushes the managed lists into native form first, so edits made through GetTags,
        /// GetProperties, AddTag or RemoveTag are what gets written. Returns false if the clip type
        /// matches neither branch.
        /// </summary>
        public ValueType Save()
        {
            unsafe
            {
                sbyte* ansiFilename = (sbyte*)Marshal.StringToHGlobalAnsi(m_Filename);
                bool saved = false;

                UpdateClipFromManagedConstruct();

                if (m_ClipType == ClipType.Normal)
                {
                    saved = save_clip(m_UnmanagedExtractor, ansiFilename);
                }
                else if (m_ClipType == ClipType.XML)
                {
                    saved = save_clip_xml(m_ClipObject, ansiFilename);
                }

                Marshal.FreeHGlobal((IntPtr)ansiFilename);
                return saved;
            }
        }

        /// <summary>
        /// List.Remove drops the first entry equal to tag and does nothing if none is found.
        /// </summary>
        public void RemoveTag(MTag tag)
        {
            m_Tags.Remove(tag);
        }

        public void AddTag(MTag tag)
        {
            m_Tags.Add(tag);
        }
        #endregion

        #region Getters

        public ValueType GetHasLoaded()
        {
            return m_HasLoaded;
        }

        public String GetFilename()
        {
            return m_Filename;
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers are written on the next
        /// Save; the same holds for GetTags.
        /// </summary>
        public List<MProperty> GetProperties()
        {
            return m_Properties;
        }

        public List<MTag> GetTags()
        {
            return m_Tags;
        }

        public ValueType GetDuration()
        {
            return m_Duration;
        }

        /// <summary>
        /// Linear scan returning the first property whose name equals propertyName by ordinal,
        /// case-sensitive comparison, or null when none matches or the list is empty.
        /// </summary>
        public MProperty FindProperty(String propertyName)
        {
            for (int i = 0; i < m_Properties.Count; i++)
            {
                if (m_Properties[i].GetName() == propertyName)
                {
                    return m_Properties[i];
                }
            }
            return null;
        }
        #endregion

        public event EventHandler OnLoad;
        private void FlushManagedPropertiesAndTags()
        {
            m_Tags.Clear();
            m_Properties.Clear();
        }

        /// <summary>
        /// XML clips have no separate native vectors, so nothing is flushed for them here.
        /// </summary>
        private unsafe void FlushUnmanagedPropertiesAndTags()
        {
            if (m_ClipType == ClipType.Normal)
            {
                flush_v_tag(m_UnmanagedTags);
                flush_v_prop(m_UnmanagedProperties);
            }
        }

        /// <summary>
        /// For Normal clips the native vectors are emptied and refilled with one newly generated
        /// native object per managed entry, in list order. For XML clips the float attributes are
        /// committed and the clip's properties flushed. Tags and then properties are both added
        /// through add_properties_xml.
        /// </summary>
        private unsafe void UpdateClipFromManagedConstruct()
        {
            FlushUnmanagedPropertiesAndTags();

            if (m_ClipType == ClipType.Normal)
            {
                for (int i = 0; i < m_Tags.Count; i++)
                {
                    add_v_tag(m_UnmanagedTags, m_Tags[i].GenerateUnmanagedTag());
                }

                for (int i = 0; i < m_Properties.Count; i++)
                {
                    add_v_prop(m_UnmanagedProperties, m_Properties[i].GenerateUnmanagedProperty());
                }
            }
            else if (m_ClipType == ClipType.XML)
            {
                commit_attributes_float_xml(m_ClipObject);
                flush_properties_xml(m_ClipObject);

                for (int i = 0; i < m_Tags.Count; i++)
                {
                    add_properties_xml(m_ClipObject, m_Tags[i].GenerateUnmanagedTagXml());
                }

                for (int i = 0; i < m_Properties.Count; i++)
                {
                    add_properties_xml(m_ClipObject, m_Properties[i].GenerateUnmanagedPropertyXml());
                }
            }
        }

        /// <summary>
        /// ReleaseClip runs only on the explicit Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseClip();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Internals
        // Whether the API layer has been initialised.
        static private bool m_Initialised = false;
        #endregion
    }
}
