/*
 * Declares managed wrappers for kinds of native content-tree node. Each wrapper passes its native
 * node pointer, parent and owning model to a base constructor, recasting the pointer to the base's
 * native type where the types differ. Most classes add nothing but their own type, which lets
 * callers tell node kinds apart by class. ContentNodeMap adds properties that read and write
 * native map fields through Module1 and raise a model-changed event after most writes, and two of
 * the map zip classes build a child list during construction. Each of the fourteen classes
 * overrides Dispose only to pass the disposing flag on to its base, so all native cleanup stays in
 * the base classes.
 */
#pragma warning disable 1591            // warning CS1591: method comment missing in XML

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.ComponentModel;

namespace LORVIVIO.Base.ConfigParser
{

    /// <summary>
    /// Unknown content node.
    /// </summary>
    public class ContentNodeUnknown : ContentNode
    {
        #region Constructor
        /// <summary>
        /// Copy constructor: hands the source node to the base constructor that takes a ContentNode
        /// and adds nothing at this level.
        /// </summary>
        public ContentNodeUnknown(ContentNodeUnknown node)
            : base(node)
        {
        }

        /// <summary>
        /// Needs no pointer cast, because the parameter already has the native base node type that
        /// ContentNode takes.
        /// </summary>
        public unsafe ContentNodeUnknown(configParser.ContentNode* pNode, ContentNode parent,
             ContentModel model)
            : base(pNode, parent, model)
        {
        }
        #endregion // Constructor

        /// <summary>
        /// Adds no cleanup of its own: the try block is empty, and the finally block hands the same
        /// disposing value to ContentNode.Dispose.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// File content node.
    /// </summary>
    public partial class ContentNodeFile : ContentNode
    {
        #region Constructor
        /// <summary>
        /// Copy constructor that relies entirely on the base copy; a file node has no extra managed
        /// state to duplicate.
        /// </summary>
        public ContentNodeFile(ContentNodeFile file)
            :
            base(file)
        {
        }

        /// <summary>
        /// A C# pointer cast keeps the address unchanged, so the base wrapper sees the native file
        /// node as a plain native ContentNode.
        /// </summary>
        public unsafe ContentNodeFile(configParser.ContentNodeFile* pNode, ContentNode parent,
            ContentModel model)
            :
            base((configParser.ContentNode*)pNode, parent, model)
        {
        }
        #endregion

        /// <summary>
        /// Same pattern as the other node classes: both branches only pass the flag to the base
        /// Dispose, so ContentNode still performs the actual release.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Content-node target class; handles @target attribute.
    /// </summary>
    public class ContentNodeTarget : ContentNodeFile
    {
        /// <summary>Wraps a native file node under the given parent and model.</summary>
        public unsafe ContentNodeTarget(configParser.ContentNodeFile* pNode, ContentNode parent, ContentModel model)
            : base(pNode, parent, model)
        {
        }

        /// <summary>
        /// ContentNodeTarget holds no extra state, so disposal is just a pass-through to
        /// ContentNodeFile with the same flag.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Resource (RPF) content node.
    /// </summary>
    /// Notes:
    /// This is just an alias of ContentNodeFile to distinguish
    /// this content node definition from an text content node.
    /// 
    public class ContentNodeRpf : ContentNodeTarget
    {
        /// <summary>Wraps a native file node under the given parent and model.</summary>
        public unsafe ContentNodeRpf(configParser.ContentNodeFile* pNode, ContentNode parent, ContentModel model)
            : base(pNode, parent, model)
        {
        }

        /// <summary>
        /// Forwards to ContentNodeTarget; an RPF node differs from its base only by type and has
        /// nothing to free.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Zip content node.
    /// </summary>
    /// Notes:
    /// This is just an alias of ContentNodeFile to distinguish
    /// this content node definition from an text content node.
    /// 
    public class ContentNodeZip : ContentNodeTarget
    {
        /// <summary>Wraps a native file node under the given parent and model.</summary>
        public unsafe ContentNodeZip(configParser.ContentNodeFile* pNode, ContentNode parent, ContentModel model)
            : base(pNode, parent, model)
        {
        }

        /// <summary>
        /// Forwards to ContentNodeTarget; the zip node owns nothing beyond what its bases hold.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Level content node.
    /// </summary>
    public class ContentNodeLevel : ContentNodeGroup
    {
        #region Constructor
        /// <summary>
        /// Copy constructor that uses ContentNodeGroup's copy, so a level node is copied exactly as
        /// a group would be.
        /// </summary>
        public ContentNodeLevel(ContentNodeLevel group)
            : base(group)
        {
        }

        /// <summary>
        /// The native level pointer is recast to a native group pointer so that ContentNodeGroup
        /// can wrap it; the address is the same, and the level gets its base's group handling.
        /// </summary>
        public unsafe ContentNodeLevel(configParser.ContentNodeLevel* pNode, ContentNode parent,
            ContentModel model)
            : base((configParser.ContentNodeGroup*)pNode, parent, model)
        {
        }
        #endregion // Constructor

        /// <summary>
        /// Passes the disposing flag to ContentNodeGroup, which handles whatever group-level state
        /// exists.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Level image content node.
    /// </summary>
    public class ContentNodeLevelImage : ContentNode
    {
        #region Constructor
        /// <summary>
        /// Copy constructor that delegates to ContentNode's copy; the image node keeps no fields of
        /// its own.
        /// </summary>
        public ContentNodeLevelImage(ContentNodeLevelImage image)
            : base(image)
        {
        }

        /// <summary>
        /// Recasts the native level-image pointer to the base native node type; the address is not
        /// changed.
        /// </summary>
        public unsafe ContentNodeLevelImage(configParser.ContentNodeLevelImage* pNode, ContentNode parent, ContentModel model)
            : base((configParser.ContentNode*)pNode, parent, model)
        {
        }

        #endregion // Constructor

        /// <summary>
        /// The empty try and the forwarding finally match every other node class; nothing
        /// image-specific is released.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Map content node.
    /// </summary>
    public class ContentNodeMap : ContentNode
    {
        #region Constructor
        /// <summary>
        /// Copy constructor; the map properties below read through CastPtr, so they rely on
        /// whatever native pointer the base copy keeps in m_pNode.
        /// </summary>
        public ContentNodeMap(ContentNodeMap map)
            : base(map)
        {
        }

        /// <summary>
        /// Pointer constructor; CastPtr later recasts the stored base pointer back to this native
        /// map type.
        /// </summary>
        public unsafe ContentNodeMap(configParser.ContentNodeMap* pNode, ContentNode parent, ContentModel model)
            : base((configParser.ContentNode*)pNode, parent, model)
        {
        }
        #endregion // Constructor

        /// <summary>
        /// Return the native map node pointer.
        /// </summary>
        protected unsafe configParser.ContentNodeMap* CastPtr()
        {
            // m_pNode is the native pointer kept by ContentNode; recasting it as a map node is
            // what lets every property below call the Module1 map functions.
            return ((configParser.ContentNodeMap*)m_pNode);
        }

        /// <summary>
        /// The map wrapper adds properties but no owned resources, so disposal only forwards to
        /// ContentNode.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        #region Properties

        /// <summary>
        /// Map unique identifier seed.
        /// </summary>
        [Description("Map unique identifier seed."), Category("Map"), DefaultValue("0")]
        public unsafe UInt32 Seed
        {
            get
            {
                // The seed is read through Module1.GetContentMapCount and written through
                // SetContentMapCount below.
                return (Module1.GetContentMapCount(CastPtr()));
            }

            // Unlike most setters in this class, this one raises no model-changed event after the
            // native write.
            set
            {
                Module1.SetContentMapCount(CastPtr(), value);
            }
        }

        /// <summary>
        /// Map namespace prefix.
        /// </summary>
        [Description("Map namespace prefix."), Category("Map"), DefaultValue("")]
        public unsafe String Prefix
        {
            // Write-only: there is no getter, so the prefix can be set from here but never read
            // back.
            set
            {
                configParser.ContentNodeMap* pNode = CastPtr();
                // Copies the string into unmanaged memory as UTF-16 and passes that buffer to
                // Module1.SetContentMapPath. The buffer is freed right after the call returns, so
                // the native side must copy the text if it needs it later.
                char* prefix = (char*)(void*)Marshal.StringToHGlobalUni(value);
                Module1.SetContentMapPath(pNode, prefix);
                Marshal.FreeHGlobal((IntPtr)(void*)prefix);
                // The event is raised only after the native write and the free have finished.
                RaiseModelChangedEvent();
            }
        }

        /// <summary>
        /// Export IDE definitions file.
        /// </summary>
        [Description("Export IDE definitions file."), Category("Map"), DefaultValue(true)]
        public unsafe bool ExportDefinitions
        {
            get
            {
                // Reads through Module1.IsContentMapEmpty, while the setter below writes through
                // SetContentMapFlag.
                return (Module1.IsContentMapEmpty(CastPtr()));
            }

            set
            {
                Module1.SetContentMapFlag(CastPtr(), value);
                // Listeners are notified after the native flag has already changed.
                RaiseModelChangedEvent();
            }
        }

        /// <summary>
        /// Export IPL instances file.
        /// </summary>
        [Description("Export IPL instances file."), Category("Map"), DefaultValue(true)]
        public unsafe bool ExportInstances
        {
            get
            {
                // Read and write use the IsContentMapLoaded and SetContentMapLoaded pair, and each
                // write is followed by a model-changed event.
                return (Module1.IsContentMapLoaded(CastPtr()));
            }

            set
            {
                Module1.SetContentMapLoaded(CastPtr(), value);
                RaiseModelChangedEvent();
            }
        }

        /// <summary>
        /// SLOD2 link required.
        /// </summary>
        [Description("SLOD2 link required."), Category("Map"), DefaultValue(false)]
        public unsafe bool SLOD2Link
        {
            get
            {
                // Backed by the IsContentMapReady and SetContentMapReady pair in Module1.
                return (Module1.IsContentMapReady(CastPtr()));
            }

            set
            {
                Module1.SetContentMapReady(CastPtr(), value);
                RaiseModelChangedEvent();
            }
        }

        /// <summary>
        /// Export RPF data file.
        /// </summary>
        [Description("Export RPF data file."), Category("Map"), DefaultValue(true)]
        public unsafe bool ExportData
        {
            get
            {
                // Read-only: there is no setter, so this flag can only change on the native side.
                return (Module1.IsContentMapValid(CastPtr()));
            }
        }

        /// <summary>
        /// Auto-export enable flag.
        /// </summary>
        [Description("Auto-export enable flag."), Category("Map"), Browsable(true)]
        public unsafe bool AutoExport
        {
            get
            {
                // Backed by IsContentMapDirty and SetContentMapDirty, and each write raises a
                // model-changed event.
                return (Module1.IsContentMapDirty(CastPtr()));
            }

            set
            {
                Module1.SetContentMapDirty(CastPtr(), value);
                RaiseModelChangedEvent();
            }
        }

        /// <summary>
        /// Override pedantic export checks.
        /// </summary>
        [Description("Override pedantic export checks."), Category("Map"), Browsable(false)]
        public unsafe bool Pedantic
        {
            get
            {
                return (Module1.IsContentMapHidden(CastPtr()));
            }

            // Browsable(false) keeps this property out of the property grid, but code can still
            // write it through SetContentMapHidden, and each write raises an event.
            set
            {
                Module1.SetContentMapHidden(CastPtr(), value);
                RaiseModelChangedEvent();
            }
        }

        /// <summary>
        /// Map subtype.
        /// </summary>
        public enum MapSubType
        {
            /// <summary>
            /// The numbers matter because MapType casts them straight to and from the native type;
            /// for example, Container = 3 reaches the native side as 3.
            /// </summary>
            Unknown = 0,

            Props = 1,

            Interior = 2,

            Container = 3,

            ContainerProps = 4,

            ContainerLod = 5,

            ContainerOccl = 6,

            AssetCombine = 7,

            Imposter = 8,

            ImposterProcessing = 9
        }

        [Category("Map"), Description("Map subtype.")]
        public unsafe MapSubType MapType
        {
            // The native value is cast without validation, so a native value of 12 would give a
            // MapSubType with no named member.
            get { return ((MapSubType)Module1.GetContentMapType(CastPtr())); }
            // No model-changed event is raised here, unlike most other map setters.
            set { Module1.SetContentMapType(CastPtr(), (configParser.ContentNodeMap.eMapType)value); }
        }

        #endregion // Properties
    }

    /// <summary>
    /// Map content node.
    /// </summary>
    public class ContentNodeMapZip : ContentNodeZip
    {
        /// <summary>Wraps a native file node under the given parent and model.</summary>
        public unsafe ContentNodeMapZip(configParser.ContentNodeFile* pNode, ContentNode parent, ContentModel model)
            : base(pNode, parent, model)
        {
            // Builds the child list through CreateChildNodes, which runs only after the base
            // constructors have wrapped the native node.
            m_aChildren = CreateChildNodes();
        }

        /// <summary>
        /// Only the base Dispose runs, and the nodes in m_aChildren are not disposed here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        #region Properties

        /// <summary>
        /// Children.
        /// </summary>
        [Description("Children.")]
        [Category("MapZip"), Browsable(false)]
        public ContentNode[] Children
        {
            get
            {
                // ToArray returns a new array on each call, so changes made to the returned array
                // never alter m_aChildren.
                return (m_aChildren.ToArray());
            }
        }

        #endregion // Properties

        /// <summary>
        /// Children ContentNode collection.
        /// </summary>
        protected List<ContentNode> m_aChildren;
    }

    /// <summary>
    /// Processed map content node.
    /// </summary>
    public class ContentNodeMapProcessedZip : ContentNodeZip
    {
        /// <summary>Wraps a native file node under the given parent and model.</summary>
        public unsafe ContentNodeMapProcessedZip(configParser.ContentNodeFile* pNode, ContentNode parent, ContentModel model)
            : base(pNode, parent, model)
        {
            // Same as the map zip: the children are built once, at construction, after the native
            // node has been wrapped.
            m_aChildren = CreateChildNodes();
        }

        /// <summary>
        /// Forwards to ContentNodeZip and leaves m_aChildren as it is.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        #region Properties

        /// <summary>
        /// Children.
        /// </summary>
        [Description("Children.")]
        [Category("MapProcessedZip"), Browsable(false)]
        public ContentNode[] Children
        {
            get
            {
                // Returns a fresh copy of the list built in the constructor; the list is not
                // rebuilt when this is read.
                return (m_aChildren.ToArray());
            }
        }

        #endregion // Properties

        /// <summary>
        /// Children ContentNode collection.
        /// </summary>
        protected List<ContentNode> m_aChildren;
    }

    /// <summary>
    /// MapCombine zip file
    /// </summary>
    public class ContentNodeMapCombineZip : ContentNodeZip
    {
        /// <summary>Wraps a native file node under the given parent and model.</summary>
        public unsafe ContentNodeMapCombineZip(configParser.ContentNodeFile* pNode, ContentNode parent, ContentModel model)
            : base(pNode, parent, model)
        {
        }

        /// <summary>
        /// This map zip builds no child list, so disposal is only the usual forward to
        /// ContentNodeZip.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
    
    /// <summary>
    /// Vehicles (RPF) content node.
    /// </summary>
    /// Notes:
    /// This is just an alias of ContentNodeFile to distinguish
    /// this content node definition from an text content node.
    /// 
    public class ContentNodeVehiclesRpf : ContentNodeRpf
    {
        /// <summary>Wraps a native file node under the given parent and model.</summary>
        public unsafe ContentNodeVehiclesRpf(configParser.ContentNodeFile* pNode, ContentNode parent, ContentModel model)
            : base(pNode, parent, model)
        {
        }

        /// <summary>
        /// Forwards to ContentNodeRpf; the vehicles node is distinct only by its type.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Vehicles (Zip) content node.
    /// </summary>
    /// Notes:
    /// This is just an alias of ContentNodeFile to distinguish
    /// this content node definition from an text content node.
    /// 
    public class ContentNodeVehiclesZip : ContentNodeZip
    {
        /// <summary>Wraps a native file node under the given parent and model.</summary>
        public unsafe ContentNodeVehiclesZip(configParser.ContentNodeFile* pNode, ContentNode parent, ContentModel model)
            : base(pNode, parent, model)
        {
        }

        /// <summary>
        /// Forwards to ContentNodeZip with the same flag; there is no vehicles-specific state.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Content Node Template Element
    /// </summary>
    public class ContentNodeTemplateFileEach : ContentNodeGroup
    {
        #region Constructor
        /// <summary>
        /// Copy constructor that delegates to ContentNodeGroup, so a template element is copied as
        /// a group.
        /// </summary>
        public ContentNodeTemplateFileEach(ContentNodeTemplateFileEach group)
            : base(group)
        {
        }

        /// <summary>
        /// Recasts the native template pointer to a native group pointer so that the group base can
        /// wrap it without changing the address.
        /// </summary>
        public unsafe ContentNodeTemplateFileEach(configParser.ContentNodeTemplateFileEach* pNode, ContentNode parent,
            ContentModel model)
            : base((configParser.ContentNodeGroup*)pNode, parent, model)
        {
        }
        #endregion // Constructor

        /// <summary>
        /// Like the level node, this relies on ContentNodeGroup's Dispose and adds nothing before
        /// or after it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

} // namespace LORVIVIO.Base.ConfigParser
