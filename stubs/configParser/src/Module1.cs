// Stand-in for the global native functions of the C++/CLI assembly LORVIVIO.Base.ConfigParser (its <Module>
// class, Module1): memory, in-place construction and teardown of the configParser views and model data, and the
// accessors of the content tree.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using configParser;

public static unsafe class Module1
{
    #region Memory
    public static void* AllocateMemory(ulong size)
    {
        return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
    }

    public static void FreeMemory(void* block)
    {
        if (block != null)
            Marshal.FreeHGlobal((IntPtr)block);
    }

    public static void delete(void* block)
    {
        FreeMemory(block);
    }
    #endregion

    #region Views
    public static ConfigCoreView* CreateConfigCoreView(ConfigCoreView* block)
    {
        return (ConfigCoreView*)NativeHandle.Bind(block, new ConfigDocument());
    }

    public static void DisposeConfigCoreView(ConfigCoreView* view)
    {
        NativeHandle.Unbind(view);
    }

    public static ConfigExportView* CreateExportView(ConfigExportView* block)
    {
        return (ConfigExportView*)NativeHandle.Bind(block, new ConfigDocument());
    }

    public static void DisposeExportView(ConfigExportView* view)
    {
        NativeHandle.Unbind(view);
    }

    public static ConfigGameView* CreateGameView(ConfigGameView* block)
    {
        return (ConfigGameView*)NativeHandle.Bind(block, new GameViewData());
    }

    public static void DisposeGameView(ConfigGameView* view)
    {
        NativeHandle.Get<GameViewData>(view).Release();
        NativeHandle.Unbind(view);
    }

    /// <summary>Re-reads the content file of the view's content model; returns that model.</summary>
    public static ContentModel* GetGameContentModel(ConfigGameView* view)
    {
        ContentModelData content = NativeHandle.Get<GameViewData>(view).Content;
        content.Load();
        return content.Native;
    }

    /// <summary>The project's bugstar id.</summary>
    public static uint GetGameViewCount(ConfigGameView* view)
    {
        return NativeHandle.Get<GameViewData>(view).GetUInt("bugstar", "id");
    }

    /// <summary>Whether the statistics server is enabled.</summary>
    public static bool IsGameViewReady(ConfigGameView* view)
    {
        return NativeHandle.Get<GameViewData>(view).GetBool("statistics", "enabled");
    }
    #endregion

    #region Content model and nodes
    public static ContentNodeGroup* ContentModel_GetRootNode(ContentModel* model)
    {
        return (ContentNodeGroup*)NativeHandle.Get<ContentModelData>(model).Root.Native;
    }

    public static bool ContentModel_SaveXml(ContentModel* model)
    {
        return NativeHandle.Get<ContentModelData>(model).SaveXml();
    }

    public static sbyte* ContentNode_GetName(ContentNode* node)
    {
        return NativeHandle.Str(NodeData.Of(node).Get("name"));
    }

    public static sbyte* ContentNode_GetXmlSourceFilename(ContentNode* node)
    {
        return NativeHandle.Str(NodeData.Of(node).Filename);
    }

    public static int ContentNode_GetXmlSourceLine(ContentNode* node)
    {
        return NodeData.Of(node).Line;
    }

    public static sbyte* ContentNode_GetXmlSourceType(ContentNode* node)
    {
        return NativeHandle.Str(NodeData.Of(node).Type);
    }

    /// <summary>The source type of group nodes.</summary>
    public static sbyte* GetExceptionTypeName()
    {
        return NativeHandle.Str("group");
    }

    /// <summary>
    /// A group's "path" as written; the root's, which no group above it is relative to, is its directory under the
    /// base directory.
    /// </summary>
    public static sbyte* ContentNodeGroup_GetRawRelativeDirectory(ContentNodeGroup* group)
    {
        NodeData node = NodeData.Of(group);
        return NativeHandle.Str(node.Parent == null ? node.Model.AbsoluteDirectory(node) : node.Get("path"));
    }

    public static sbyte* ContentNodeGroup_GetAbsoluteDirectory(ContentNodeGroup* group)
    {
        NodeData node = NodeData.Of(group);
        return NativeHandle.Str(node.Model.AbsoluteDirectory(node));
    }

    public static int ContentNode_GetChildCount(ContentNode* node)
    {
        return NodeData.Of(node).Children.Count;
    }

    public static ContentNode* ContentNode_GetChild(ContentNode* node, int index)
    {
        return NodeData.Of(node).Children[index].Native;
    }

    public static int ContentNode_GetInputCount(ContentNode* node)
    {
        return NodeData.Of(node).Inputs.Count;
    }

    public static ContentNode* ContentNode_GetInput(ContentNode* node, int index)
    {
        return NodeData.Of(node).Inputs[index].Native;
    }

    /// <summary>node takes input as an input dependency.</summary>
    public static void AttachContentNode(ContentNode* node, ContentNode* input)
    {
        NodeData.Of(node).Inputs.Add(NodeData.Of(input));
    }

    public static void ContentNode_RemoveInput(ContentNode* node, ContentNode* input)
    {
        NodeData.Of(node).Inputs.Remove(NodeData.Of(input));
    }

    public static void ContentNode_RemoveOutput(ContentNode* node, ContentNode* output)
    {
        NodeData.Of(output).Inputs.Remove(NodeData.Of(node));
    }

    public static void AttachGroupNode(ContentNodeGroup* group, ContentNode* child)
    {
        NodeData.Of(group).Children.Add(NodeData.Of(child));
    }

    public static void ContentNodeGroup_RemoveChild(ContentNodeGroup* group, ContentNode* child)
    {
        NodeData.Of(group).Children.Remove(NodeData.Of(child));
    }

    /// <summary>A file node's file name: its "filename" attribute, a relative one under the node's directory.</summary>
    public static sbyte* ContentNodeFile_GetFilename(ContentNodeFile* file)
    {
        NodeData node = NodeData.Of(file);
        string filename = node.Get("filename");
        if (filename.Length > 0 && !System.IO.Path.IsPathRooted(filename))
            filename = System.IO.Path.Combine(node.Model.AbsoluteDirectory(node), filename);
        return NativeHandle.Str(filename);
    }

    /// <summary>The extension of a file node's file name, without its dot.</summary>
    public static sbyte* ContentNodeFile_GetExtension(ContentNodeFile* file)
    {
        return NativeHandle.Str(System.IO.Path.GetExtension(NodeData.Of(file).Get("filename")).TrimStart('.'));
    }

    /// <summary>A file node's directory: its path under its ancestors' paths.</summary>
    public static sbyte* ContentNodeFile_GetAbsoluteDirectory(ContentNodeFile* file)
    {
        NodeData node = NodeData.Of(file);
        return NativeHandle.Str(node.Model.AbsoluteDirectory(node));
    }
    #endregion

    #region Map nodes
    /// <summary>Map seed.</summary>
    public static uint GetContentMapCount(ContentNodeMap* map)
    {
        string seed = NodeData.Of(map).Get("seed");
        return seed.Length == 0 ? 0u : UInt32.Parse(seed, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static void SetContentMapCount(ContentNodeMap* map, uint seed) { NodeData.Of(map).Set("seed", seed); }

    /// <summary>Map namespace prefix, given as a UTF-16 string.</summary>
    public static void SetContentMapPath(ContentNodeMap* map, char* prefix) { NodeData.Of(map).Set("prefix", new string(prefix)); }

    /// <summary>Export definitions flag.</summary>
    public static bool IsContentMapEmpty(ContentNodeMap* map) { return NodeData.Of(map).GetBool("exportdefinitions", true); }
    public static void SetContentMapFlag(ContentNodeMap* map, bool value) { NodeData.Of(map).Set("exportdefinitions", value); }

    /// <summary>Export instances flag.</summary>
    public static bool IsContentMapLoaded(ContentNodeMap* map) { return NodeData.Of(map).GetBool("exportinstances", true); }
    public static void SetContentMapLoaded(ContentNodeMap* map, bool value) { NodeData.Of(map).Set("exportinstances", value); }

    /// <summary>SLOD2 link flag.</summary>
    public static bool IsContentMapReady(ContentNodeMap* map) { return NodeData.Of(map).GetBool("slod2link", false); }
    public static void SetContentMapReady(ContentNodeMap* map, bool value) { NodeData.Of(map).Set("slod2link", value); }

    /// <summary>Export data flag.</summary>
    public static bool IsContentMapValid(ContentNodeMap* map) { return NodeData.Of(map).GetBool("exportdata", true); }

    /// <summary>Auto-export flag.</summary>
    public static bool IsContentMapDirty(ContentNodeMap* map) { return NodeData.Of(map).GetBool("autoexport", false); }
    public static void SetContentMapDirty(ContentNodeMap* map, bool value) { NodeData.Of(map).Set("autoexport", value); }

    /// <summary>Pedantic export checks override flag.</summary>
    public static bool IsContentMapHidden(ContentNodeMap* map) { return NodeData.Of(map).GetBool("pedantic", false); }
    public static void SetContentMapHidden(ContentNodeMap* map, bool value) { NodeData.Of(map).Set("pedantic", value); }

    public static ContentNodeMap.eMapType GetContentMapType(ContentNodeMap* map)
    {
        ContentNodeMap.eMapType type;
        return Enum.TryParse(NodeData.Of(map).Get("type"), true, out type) ? type : ContentNodeMap.eMapType.Unknown;
    }

    public static void SetContentMapType(ContentNodeMap* map, ContentNodeMap.eMapType type) { NodeData.Of(map).Set("type", type.ToString().ToLowerInvariant()); }
    #endregion

    #region Model data
    public static ConfigModelData* ConstructModelData(ConfigModelData* block)
    {
        return (ConfigModelData*)NativeHandle.Bind(block, new ModelDataValue());
    }

    public static ConfigModelData* ConstructModelData(ConfigModelData* block, ConfigModelData* source)
    {
        return (ConfigModelData*)NativeHandle.Bind(block, NativeHandle.Get<ModelDataValue>(source).Copy());
    }

    public static void DisposeModelData(ConfigModelData* data)
    {
        NativeHandle.Unbind(data);
    }

    public static ConfigModelData.etDataType GetModelDataType(ConfigModelData* data)
    {
        return NativeHandle.Get<ModelDataValue>(data).Type;
    }

    /// <summary>Whether the value has no children.</summary>
    public static bool IsModelDataEmpty(ConfigModelData* data)
    {
        return NativeHandle.Get<ModelDataValue>(data).Children.Count == 0;
    }

    public static ulong GetModelDataCount(ConfigModelData* data)
    {
        return (ulong)NativeHandle.Get<ModelDataValue>(data).Children.Count;
    }

    /// <summary>A child value, in a block of its own that the caller disposes and frees; the value stays the parent's.</summary>
    public static ConfigModelData* GetModelDataChild(ConfigModelData* data, ulong index)
    {
        ModelDataValue child = NativeHandle.Get<ModelDataValue>(data).Children[(int)index];
        return (ConfigModelData*)NativeHandle.New(child);
    }
    #endregion
}
