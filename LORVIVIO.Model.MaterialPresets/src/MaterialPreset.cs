/*
 * Loads a material preset from a metadata file or stream and exposes its six arrays of named
 * shader parameters (texture maps, floats, ints and 2-, 3- and 4-component vectors) plus a
 * property structure. It writes the preset back out as XML or as a shader variable file. A preset
 * may name a parent file: GetParentPreset resolves and loads it, and ExpandPreset walks that chain
 * to merge inherited entries and indices into this instance. FixShaderIndices loads and expands
 * the parent, then aligns this preset's indices to it and drops entries the parent lacks. All
 * loads share one lazily built structure dictionary, and every constructor replaces the single
 * static log that all instances write to.
 */
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Math;
using LORVIVIO.ManagedRage.File;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Rage.Entity;
using LORVIVIO.Rage.Shader;
using IntTunable = LORVIVIO.Metadata.Data.Int32Tunable;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Model.MaterialPresets
{
    /// <summary>
    /// Material Preset object.
    /// </summary>
    public class MaterialPreset
    {
        #region Constants
        /// <summary>
        /// Log context.
        /// </summary>
        private static readonly String LOG_CTX = "Material Preset";

        /// <summary>
        /// Member names inside the preset structure. The constructor and loaders spell out the same
        /// names as string literals, so renaming a member means changing both places.
        /// </summary>
        private const String m_StructureName = "MaterialPreset";
        private const String m_ParentTunableName = "Parent";
        private const String m_TextureMapsTunableName = "TexMaps";
        private const String m_FloatsTunableName = "Floats";
        private const String m_IntsTunableName = "Ints";
        private const String m_Vector4sTunableName = "Vec4s";
        private const String m_Vector3sTunableName = "Vec3s";
        private const String m_Vector2sTunableName = "Vec2s";
        private const String m_PropertiesTunableName = "Properties";
        private const String m_NameTunable = "Name";
        private const String m_IndexTunable = "Index";
        private const String m_ValueTunable = "Value";
        private const String m_VariableNameTunable = "VariableName";
        private const String m_FriendlyNameTunable = "FriendlyName";
        /// <summary>
        /// Per-entry texture member that holds the template name. ExpandPreset fills an empty one
        /// from an ancestor, and GetTextureMapEntries reports a null one as "Default".
        /// </summary>
        private const String m_TextureTemplateTunable = "TextureTemplate";
        #endregion // Constants

        #region Public Static Members
        /// <summary>
        /// Metadata Dictionary cache.
        /// </summary>
        private static StructureDictionary MetadataDictionary = null;

        /// <summary>
        /// Material object metadata extension.
        /// </summary>
        public static String MaterialObjectExtension = ".mpo";

        /// <summary>
        /// Material surface metadata extension.
        /// </summary>
        public static String MaterialSurfaceExtension = ".mps";
        
        /// <summary>
        /// Material template metadata extension.
        /// </summary>
        public static String MaterialTemplateExtension = ".mpt";

        /// <summary>
        /// Material template metadata extension for export.
        /// </summary>
        public static String MaterialTemplateExportExtension = ".mpi";
        #endregion // Public Static Members

        #region Member Variables
        /// <summary>
        /// Branch used to resolve parent paths, the metadata folders and the project config. It is
        /// passed on to every preset loaded from this one.
        /// </summary>
        public IBranch Branch;

        /// <summary>
        /// Shared by all instances and overwritten by each constructor. Warnings and errors from
        /// any preset therefore go to the log given to the most recently constructed one, and the
        /// static WriteSvaFile logs here too.
        /// </summary>
        private static IUniversalLog LogTarget;
        #endregion

        #region Properties and Associated Member Data
        /// <summary>
        /// Parsed file this preset wraps. GetParentPreset rereads its root, and GetFilename reports
        /// its name.
        /// </summary>
        private MetaFile m_MetadataFile;
        #endregion // Properties and Associated Member Data

        #region Private Properties
        /// <summary>
        /// Root "MaterialPreset" structure. The arrays and properties below are taken from it, and
        /// WritePresetToFile serializes it.
        /// </summary>
        private StructureTunable m_Root;

        /// <summary>
        /// Named properties. GetProperty looks them up by key ignoring case, and ExpandPreset
        /// merges them in from ancestors.
        /// </summary>
        private StructureTunable m_Properties;

        /// <summary>
        /// FriendlyName of the preset, or null when the root has none. WriteSvaFile uses it as the
        /// shader name.
        /// </summary>
        private String m_Name;

        /// <summary>
        /// Root Index value, or -1 when the root has none.
        /// </summary>
        private int m_Index;
        #endregion // Private Properties

        #region Public Properties
        public String Name
        {
            get { return m_Name; }
        }

        public int NumVariables
        {
            // Total entry count across all six arrays. WriteSvaFile sizes its slot array with it,
            // so valid indices run from 0 to this value minus one. Example: 2 texture maps, 3
            // floats and 1 Vec4 give 6, so the slots are 0 to 5.
            get { return (TextureMaps.Length + Floats.Length + Ints.Length + Vec4s.Length + Vec3s.Length + Vec2s.Length); }
        }

        /// <summary>
        /// Each entry in these arrays is read as a structure with Name, VariableName, Index and
        /// Value members. Texture map entries also carry TextureTemplate.
        /// </summary>
        public ArrayTunable TextureMaps { get; private set; }

        public ArrayTunable Floats { get; private set; }

        public ArrayTunable Ints { get; private set; }

        public ArrayTunable Vec4s { get; private set; }

        public ArrayTunable Vec3s { get; private set; }

        public ArrayTunable Vec2s { get; private set; }
        #endregion // Public Properties

        #region Constructors
        /// <summary>
        /// Builds views over an already parsed file. The file must hold a MaterialPreset root,
        /// because its members are read immediately.
        /// </summary>
        public MaterialPreset(IBranch branch, MetaFile metaFile, IUniversalLog log)
        {
            this.Branch = branch;
            // Replaces the shared static log for every instance, not just this one.
            MaterialPreset.LogTarget = log;
            this.m_MetadataFile = metaFile;

            // Each member is fetched with an as cast. A member of another type therefore becomes
            // null here and only fails later, on first use, rather than in the constructor.
            this.m_Root = this.m_MetadataFile.Members["MaterialPreset"] as StructureTunable;
            this.TextureMaps = this.m_Root["TexMaps"] as ArrayTunable;
            this.Floats = this.m_Root["Floats"] as ArrayTunable;
            this.Ints = this.m_Root["Ints"] as ArrayTunable;
            this.Vec4s = this.m_Root["Vec4s"] as ArrayTunable;
            this.Vec3s = this.m_Root["Vec3s"] as ArrayTunable;
            this.Vec2s = this.m_Root["Vec2s"] as ArrayTunable;
            this.m_Properties = this.m_Root["Properties"] as StructureTunable;

            // Name falls back to null when the root lacks FriendlyName.
            if (this.m_Root.ContainsKey("FriendlyName"))
                this.m_Name = (this.m_Root["FriendlyName"] as StringTunable).Value;
            else
                this.m_Name = null;

            // Index falls back to -1 when the root lacks an Index member.
            if (this.m_Root.ContainsKey("Index"))
                this.m_Index = (this.m_Root["Index"] as IntTunable).Value;
            else
                this.m_Index = -1;
        }
        #endregion // Constructors

        #region Tunable Methods
        /// <summary>
        /// Validates the indexes of the parameters we have compared to our parent parameters.
        /// </summary>
        /// <remarks>
        /// This method is only temporary because during the material refactor from non-presets to presets
        /// and visa versa we found that the indexes of the variables held in in a preset file did not match 
        /// what we have in our shaders.
        /// 
        /// once we finally move everything to presets this methods most likely eventually become superfulos.
        /// </remarks>
        private void ValidateShaderTunables(ArrayTunable shaderTunables, ArrayTunable parentShaderTunables)
        {
            // Entries whose VariableName has no match in the parent are gathered here. They are
            // removed only after the loop, so the array is not changed while it is being
            // enumerated.
            List<ITunable> tunablesToRemove = new List<ITunable>();
            foreach (ITunable shaderTunable in shaderTunables)
            {
                StructureTunable shaderTunableStruct = shaderTunable as StructureTunable;
                StringTunable shaderTunableVariableName = shaderTunableStruct["VariableName"] as StringTunable;
                // Entries must be structures with VariableName and Index members; the as casts
                // give null otherwise.
                IntTunable shaderTunableIndex = shaderTunableStruct["Index"] as IntTunable;

                bool variableFound = false;
                foreach (ITunable parentShaderTunable in parentShaderTunables)
                {
                    StructureTunable parentShaderTunableStruct = parentShaderTunable as StructureTunable;
                    StringTunable parentShaderTunableVariableName = parentShaderTunableStruct["VariableName"] as StringTunable;
                    // VariableName is compared ignoring case, and the first matching parent entry
                    // decides. Any later parent entries with the same name are ignored.
                    if (String.Compare(parentShaderTunableVariableName.Value, shaderTunableVariableName.Value, ignoreCase:true) == 0)
                    {
                        IntTunable parentShaderTunableIndex = parentShaderTunableStruct["Index"] as IntTunable;
                        if (shaderTunableIndex.Value != parentShaderTunableIndex.Value)
                        {
                            LogTarget.WarningCtx(LOG_CTX, "Preset variable {0}'s index does not match the same parameter index in the parent.", shaderTunableVariableName.Value);
                            // The parent's index overwrites this entry's index in place. Example:
                            // this entry has index 4 and the parent has index 2, so a warning is
                            // logged and the entry ends with index 2.
                            shaderTunableIndex.Value = parentShaderTunableIndex.Value;
                        }
                        variableFound = true;
                        break;
                    }
                }

                // An entry the parent lacks is dropped. After validation this array holds only
                // variables the parent also declares.
                if (!variableFound)
                {
                    tunablesToRemove.Add(shaderTunable);
                }
            }

            tunablesToRemove.ForEach(tunable => shaderTunables.Remove(tunable));
        }

        /// <summary>
        /// Make the contents of the preset include all the contents of it's parent.
        /// </summary>
        /// <remarks>
        /// Currently this method will overwrite any variables that this preset overridden.
        /// 
        /// once we finally move everything to presets this methods most likely eventually become superfulos.
        /// </remarks>
        public bool ExpandPreset()
        {
            // We grab all the parent preset files that we can find and store them in a list. **Note the order these are added is from oldest to newlest.
            List<MaterialPreset> parentalPreset = new List<MaterialPreset>();
            // The chain is built nearest first: the direct parent, then its parent, and so on,
            // each loaded afresh from disk. The loop ends only when a preset has no resolvable
            // parent, so the chain of Parent references must end.
            MaterialPreset parent = this.GetParentPreset();
            while (parent != null)
            {
                parentalPreset.Add(parent);
                parent = parent.GetParentPreset();
            }

            // Once we have a list of parent preset files we apply them to this preset starting
            // with all the oldest and eventually applying all the the newest ones.
            foreach (MaterialPreset parentPreset in parentalPreset)
            {
                // Apply the texture maps
                foreach (ITunable presetParentTexMap in parentPreset.TextureMaps)
                {
                    ITunable presetTexMap;
                    // An ancestor entry is handled the same way whether this preset had it from
                    // its own file or took it from a nearer ancestor earlier in this loop.
                    ITunableStructure presetParentTexMapStruct = presetParentTexMap as ITunableStructure;
                    StringTunable presetParentTexMapName = presetParentTexMapStruct[m_NameTunable] as StringTunable;

                    // Entries are matched by Name, ignoring case. A missing entry is added, and an
                    // existing one keeps its own value but takes the ancestor's index. Only the
                    // nearest ancestor that has the entry sets the index: direct parent index 3
                    // and grandparent index 5 give 3.
                    presetTexMap = this.GetTextureMap(presetParentTexMapName.Value);
                    if (presetTexMap == null)
                    {
                        // The ancestor's structure itself is appended. Farther ancestors then find
                        // it by name and can only fill in its empty template; its index stays as
                        // set here.
                        this.TextureMaps.Add(presetParentTexMapStruct);
                    }
                    else
                    {
                        ITunableStructure presetTexMapStruct = presetTexMap as ITunableStructure;
                        StringTunable presetTexMapTemplate = presetTexMapStruct[m_TextureTemplateTunable] as StringTunable;
                        String templateValue = presetTexMapTemplate.Value;
                        // An empty or null template is taken from the ancestor. Since ancestors
                        // come nearest first, the nearest one with a non-empty template supplies
                        // it. Example: own template empty, parent's empty, grandparent's "Detail"
                        // gives "Detail".
                        if (String.IsNullOrEmpty(templateValue))
                        {
                            presetTexMapStruct[m_TextureTemplateTunable] = presetParentTexMapStruct[m_TextureTemplateTunable];
                        }

                        IntTunable presetTexMapIndex = presetTexMapStruct[m_IndexTunable] as IntTunable;
                        IntTunable presetParentTexMapIndex = presetParentTexMapStruct[m_IndexTunable] as IntTunable;
                        if (presetTexMapIndex.Value != presetParentTexMapIndex.Value && !HasNearerEntry(parentalPreset, parentPreset, p => p.GetTextureMap(presetParentTexMapName.Value)))
                        {
                            presetTexMapIndex.Value = presetParentTexMapIndex.Value;
                        }
                    }
                }

                // Apply the floats
                foreach (ITunable presetParentFloat in parentPreset.Floats)
                {
                    ITunable presetFloat;
                    ITunableStructure presetParentFloatStruct = presetParentFloat as ITunableStructure;
                    StringTunable presetParentFloatName = presetParentFloatStruct[m_NameTunable] as StringTunable;
                    // Floats, ints and the three vector arrays follow the texture-map rule, except
                    // that no template is merged. Missing entries are added, only the nearest
                    // ancestor holding the name sets the index, and this preset's own values are
                    // kept.
                    presetFloat = this.GetFloat(presetParentFloatName.Value);
                    
                    if (presetFloat == null)
                    {
                        this.Floats.Add(presetParentFloatStruct);
                    }
                    else
                    {
                        IntTunable presetFloatIndex = (presetFloat as ITunableStructure)[m_IndexTunable] as IntTunable;
                        IntTunable presetParentFloatIndex = presetParentFloatStruct[m_IndexTunable] as IntTunable;
                        if (presetFloatIndex.Value != presetParentFloatIndex.Value && !HasNearerEntry(parentalPreset, parentPreset, p => p.GetFloat(presetParentFloatName.Value)))
                        {
                            presetFloatIndex.Value = presetParentFloatIndex.Value;
                        }
                    }
                }

                // Apply the ints
                foreach (ITunable presetParentInt in parentPreset.Ints)
                {
                    ITunable presetInt;
                    ITunableStructure presetParentIntStruct = presetParentInt as ITunableStructure;
                    StringTunable presetParentIntName = presetParentIntStruct[m_NameTunable] as StringTunable;
                    presetInt = this.GetInt(presetParentIntName.Value);

                    if (presetInt == null)
                    {
                        this.Ints.Add(presetParentIntStruct);
                    }
                    else
                    {
                        IntTunable presetIntIndex = (presetInt as ITunableStructure)[m_IndexTunable] as IntTunable;
                        IntTunable presetParentIntIndex = presetParentIntStruct[m_IndexTunable] as IntTunable;
                        if (presetIntIndex.Value != presetParentIntIndex.Value && !HasNearerEntry(parentalPreset, parentPreset, p => p.GetInt(presetParentIntName.Value)))
                        {
                            presetIntIndex.Value = presetParentIntIndex.Value;
                        }
                    }
                }

                // Apply the Vec2s
                foreach (ITunable presetParentVec2 in parentPreset.Vec2s)
                {
                    ITunable presetVec2;
                    ITunableStructure presetParentVec2Struct = presetParentVec2 as ITunableStructure;
                    StringTunable presetParentVec2Name = presetParentVec2Struct[m_NameTunable] as StringTunable;
                    presetVec2 = this.GetVector2(presetParentVec2Name.Value);

                    if (presetVec2 == null)
                    {
                        this.Vec2s.Add(presetParentVec2Struct);
                    }
                    else
                    {
                        IntTunable presetVec2Index = (presetVec2 as ITunableStructure)[m_IndexTunable] as IntTunable;
                        IntTunable presetParentVec2Index = presetParentVec2Struct[m_IndexTunable] as IntTunable;
                        if (presetVec2Index.Value != presetParentVec2Index.Value && !HasNearerEntry(parentalPreset, parentPreset, p => p.GetVector2(presetParentVec2Name.Value)))
                        {
                            presetVec2Index.Value = presetParentVec2Index.Value;
                        }
                    }
                }

                // Apply the Vec3s
                foreach (ITunable presetParentVec3 in parentPreset.Vec3s)
                {
                    ITunable presetVec3;
                    ITunableStructure presetParentVec3Struct = presetParentVec3 as ITunableStructure;
                    StringTunable presetParentVec3Name = presetParentVec3Struct[m_NameTunable] as StringTunable;
                    presetVec3 = this.GetVector3(presetParentVec3Name.Value);

                    if (presetVec3 == null)
                    {
                        this.Vec3s.Add(presetParentVec3Struct);
                    }
                    else
                    {
                        IntTunable presetVec3Index = (presetVec3 as ITunableStructure)[m_IndexTunable] as IntTunable;
                        IntTunable presetParentVec3Index = presetParentVec3Struct[m_IndexTunable] as IntTunable;
                        if (presetVec3Index.Value != presetParentVec3Index.Value && !HasNearerEntry(parentalPreset, parentPreset, p => p.GetVector3(presetParentVec3Name.Value)))
                        {
                            presetVec3Index.Value = presetParentVec3Index.Value;
                        }
                    }
                }

                // Apply the Vec4s
                foreach (ITunable presetParentVec4 in parentPreset.Vec4s)
                {
                    ITunable presetVec4;
                    ITunableStructure presetParentVec4Struct = presetParentVec4 as ITunableStructure;
                    StringTunable presetParentVec4Name = presetParentVec4Struct[m_NameTunable] as StringTunable;
                    presetVec4 = this.GetVector4(presetParentVec4Name.Value);

                    if (presetVec4 == null)
                    {
                        this.Vec4s.Add(presetParentVec4Struct);
                    }
                    else
                    {
                        IntTunable presetVec4Index = (presetVec4 as ITunableStructure)[m_IndexTunable] as IntTunable;
                        IntTunable presetParentVec4Index = presetParentVec4Struct[m_IndexTunable] as IntTunable;
                        if (presetVec4Index.Value != presetParentVec4Index.Value && !HasNearerEntry(parentalPreset, parentPreset, p => p.GetVector4(presetParentVec4Name.Value)))
                        {
                            presetVec4Index.Value = presetParentVec4Index.Value;
                        }
                    }
                }
            }

            // Apply the newest parents properties to the current preset.
            if (parentalPreset.Count > 0)
            {
                // Every ancestor is visited, nearest first, so the nearest one that defines a
                // property supplies it.
                foreach (MaterialPreset newestPreset in parentalPreset)
                foreach (KeyValuePair<String, ITunable> kvp in newestPreset.m_Properties)
                {
                    // GetProperty matches keys ignoring case. When a property is found, this
                    // preset's own value is written back under the ancestor's key, so values
                    // already present are kept and ancestors only add keys missing so far.
                    ITunable property = this.GetProperty(kvp.Key);
                    if (property == null)
                    {
                        // The ancestor's own tunable is added under its key. Farther ancestors
                        // then find it and leave it in place.
                        this.m_Properties.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        this.m_Properties[kvp.Key] = property;
                    }
                }
            }
            // Always reports success. A parent that cannot be found or loaded simply ends the
            // chain early.
            return (true);
        }

        private static bool HasNearerEntry(List<MaterialPreset> parents, MaterialPreset current, Func<MaterialPreset, ITunable> lookup)
        {
            // Position of the ancestor being applied in the nearest-first list; only ancestors
            // before it are nearer. Example: with [parent, grandparent, great-grandparent] and
            // current grandparent, position is 1, so only the parent is checked. A current not in
            // the list gives -1 and returns false.
            int position = parents.IndexOf(current);
            for (int i = 0; i < position; ++i)
            {
                if (lookup(parents[i]) != null)
                    return (true);
            }
            return (false);
        }

        /// <summary>
        /// Retrieves the filename of the loaded preset.
        /// </summary>
        public String GetFilename()
        {
            return (this.m_MetadataFile.Filename);
        }

        /// <summary>
        /// Retrieves the parent of the preset.
        /// </summary>
        public MaterialPreset GetParentPreset()
        {
            // The root is read again from the metadata file rather than from m_Root. Its members
            // are scanned for the key Parent using a case-sensitive comparison.
            ITunableStructure root = this.m_MetadataFile.Members["MaterialPreset"] as ITunableStructure;
            foreach (KeyValuePair<String, ITunable> variable in root)
            {
                if (String.Compare(variable.Key, m_ParentTunableName) == 0)
                {
                    StringTunable parentPath = variable.Value as StringTunable;
                    // A Parent member whose value is null means there is no parent.
                    if (parentPath.Value != null)
                    {
                        // Environment substitution is tried first. If no file exists there, the
                        // raw value is taken as relative to the branch's metadata materials
                        // folder. If neither file exists, there is no parent.
                        string filename = Branch.Environment.Subst(parentPath.Value);
                        MaterialPreset materialPreset;

                        if (!File.Exists(filename))
                        {
                            filename = Path.Combine(Branch.Metadata, "materials", parentPath.Value);
                            if (!File.Exists(filename))
                                return (null);
                        }
                        // The parent is loaded with the same branch and shared log as this preset,
                        // using the project config. A failed load returns null.
                        if (MaterialPreset.LoadPreset(Branch, LogTarget, filename, out materialPreset, Branch.Project.Config))
                        {
                            return (materialPreset);
                        }
                    }
                    return (null);
                }
            }
            return (null);
        }

        /// <summary>
        /// Retrieves the list of texture map entries.
        /// </summary>
        public void GetTextureMapEntries(ref IDictionary<String, String> textureMaps)
        {
            // Nothing is added to a null dictionary, and the ref is never reassigned.
            if (textureMaps == null)
                return;

            foreach (ITunable textureMap in this.TextureMaps)
            {
                // Each texture map entry is read for its Value and TextureTemplate members.
                ITunableStructure structTunable = textureMap as ITunableStructure;
                StringTunable value = structTunable[m_ValueTunable] as StringTunable;
                StringTunable textureTransform = structTunable[m_TextureTemplateTunable] as StringTunable;
                // Only a null template becomes "Default"; an empty string is kept as it is.
                String textureTransformStr = "Default";
                if (textureTransform.Value != null)
                    textureTransformStr = textureTransform.Value;

                // Keyed by the texture Value. Under the IDictionary contract, two maps with the
                // same Value, or a key already present in the caller's dictionary, make Add fail.
                textureMaps.Add(value.Value, textureTransformStr);
            }
        }

        public ITunable GetTextureMap(String value)
        {
            foreach (ITunable texMap in this.TextureMaps)
            {
                ITunableStructure structTunable = (ITunableStructure)texMap;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                // Matching is ordinal and ignores case, and the first entry with that Name is
                // returned. A null argument throws here.
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return (texMap);
                }
            }
            return (null);
        }

        public bool RemoveTextureMap(String value)
        {
            foreach (ITunable texMap in this.TextureMaps)
            {
                ITunableStructure structTunable = (ITunableStructure)texMap;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    // Returns right after removing, so enumeration does not continue over the
                    // changed array. Only the first match is removed.
                    this.TextureMaps.Remove((structTunable));
                    return (true);
                }
            }
            return (false);
        }

        /// <summary>
        /// Same lookup as GetTextureMap, over Floats. GetInt and the vector getters below differ
        /// only in the array they scan.
        /// </summary>
        public ITunable GetFloat(String value)
        {
            foreach (ITunable fl in this.Floats)
            {
                ITunableStructure structTunable = (ITunableStructure)fl;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return (fl);
                }
            }
            return (null);
        }

        /// <summary>
        /// Like RemoveTextureMap: removes the first Name match, ignoring case, and stops. The other
        /// Remove methods below work the same way.
        /// </summary>
        public bool RemoveFloat(String value)
        {
            foreach (ITunable fl in this.Floats)
            {
                ITunableStructure structTunable = (ITunableStructure)fl;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    this.Floats.Remove(fl);
                    return (true);
                }
            }
            return (false);
        }

        public ITunable GetInt(String value)
        {
            foreach (ITunable integer in this.Ints)
            {
                ITunableStructure structTunable = (ITunableStructure)integer;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return (integer);
                }
            }
            return (null);
        }

        public bool RemoveInt(String value)
        {
            foreach (ITunable integer in this.Ints)
            {
                ITunableStructure structTunable = (ITunableStructure)integer;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    this.Ints.Remove(integer);
                    return (true);
                }
            }
            return (false);
        }

        public ITunable GetVector2(String value)
        {
            foreach (ITunable vec in this.Vec2s)
            {
                ITunableStructure structTunable = (ITunableStructure)vec;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return (vec);
                }
            }
            return (null);
        }

        public bool RemoveVector2(String value)
        {
            foreach (ITunable vec in this.Vec2s)
            {
                ITunableStructure structTunable = (ITunableStructure)vec;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    this.Vec2s.Remove(vec);
                    return (true);
                }
            }
            return (false);
        }

        public ITunable GetVector3(String value)
        {
            foreach (ITunable vec in this.Vec3s)
            {
                ITunableStructure structTunable = (ITunableStructure)vec;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return (vec);
                }
            }
            return (null);
        }

        public bool RemoveVector3(String value)
        {
            foreach (ITunable vec in this.Vec3s)
            {
                ITunableStructure structTunable = (ITunableStructure)vec;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    this.Vec3s.Remove(vec);
                    return (true);
                }
            }
            return (false);
        }

        public ITunable GetVector4(String value)
        {
            foreach (ITunable vec in this.Vec4s)
            {
                ITunableStructure structTunable = (ITunableStructure)vec;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return (vec);
                }
            }
            return (null);
        }

        public bool RemoveVector4(String value)
        {
            foreach (ITunable vec in this.Vec4s)
            {
                ITunableStructure structTunable = (ITunableStructure)vec;
                StringTunable name = (StringTunable)structTunable[m_NameTunable];
                if (value.Equals(name.Value, StringComparison.OrdinalIgnoreCase))
                {
                    this.Vec4s.Remove(vec);
                    return (true);
                }
            }
            return (false);
        }

        public ITunable GetProperty(String value)
        {
            foreach (KeyValuePair<String, ITunable> property in this.m_Properties)
            {
                // Linear scan over the keys ignoring case, so "Tint" finds a property stored as
                // "TINT". Returns null when no key matches.
                if (value.Equals(property.Key, StringComparison.OrdinalIgnoreCase))
                {
                    return (property.Value);
                }
            }
            return (null);
        }
        #endregion // Tunable Methods

        #region Public Methods
        /// <summary>
        /// So this method serves as a work around to the fact that material presets are currently 
        /// Saved with broken shader parameter indices.
        /// 
        /// once we finally move everything to presets this methods most likely eventually become superfulous.
        /// </summary>
        public Boolean FixShaderIndices()
        {
            // The parent path is resolved only against the branch's metadata materials folder. It
            // skips the environment substitution that GetParentPreset tries first. The preset must
            // have a Parent member.
            StringTunable parentPath = this.m_Root[m_ParentTunableName] as StringTunable;
            String filename = Path.Combine(Branch.Metadata, "materials", parentPath.Value);

            if (!File.Exists(filename))
            {
                LogTarget.ErrorCtx(LOG_CTX, "Preset parent file {0} does not exist.", filename);
                return (false);
            }
            
            MaterialPreset parentalPreset;
            if (!MaterialPreset.LoadPreset(Branch, LogTarget, filename, out parentalPreset, Branch.Project.Config))
            {
                LogTarget.ErrorCtx(LOG_CTX, "Preset parent file {0} could not be loaded.", filename);
                return (false);
            }
            // The parent is expanded first so that variables it inherits from its own ancestors
            // count as present and keep their indices during the validation below.
            parentalPreset.ExpandPreset();

            // Each of this preset's six arrays is checked against the matching parent array.
            // Entries the expanded parent lacks are removed, and mismatched indices take the
            // parent's value.
            this.ValidateShaderTunables(this.TextureMaps, parentalPreset.TextureMaps);
            this.ValidateShaderTunables(this.Floats, parentalPreset.Floats);
            this.ValidateShaderTunables(this.Ints, parentalPreset.Ints);
            this.ValidateShaderTunables(this.Vec2s, parentalPreset.Vec2s);
            this.ValidateShaderTunables(this.Vec3s, parentalPreset.Vec3s);
            this.ValidateShaderTunables(this.Vec4s, parentalPreset.Vec4s);
            // Returns false only when the parent file is missing or fails to load. This preset is
            // left unchanged in that case.
            return (true);
        }

        #region Static Controller Methods
        public static bool IsMaterialPresetFile(String filepath)
        {
            // The suffix match is case-sensitive, so "a.MPO" is rejected. The export extension
            // .mpi is not accepted.
            return (filepath.EndsWith(MaterialPreset.MaterialObjectExtension) ||
                filepath.EndsWith(MaterialPreset.MaterialSurfaceExtension) ||
                filepath.EndsWith(MaterialPreset.MaterialTemplateExtension));
        }

        public static bool LoadPreset(IBranch branch, IUniversalLog log, String filename, out MaterialPreset materialPreset, IConfig config)
        {
            // The definition dictionary is loaded on first use and shared by every later load.
            CheckMetadataDictionary(branch);
            // Fails without parsing when the MaterialPreset definition is missing or the file does
            // not exist. The out value is null in that case.
            if (MetadataDictionary.ContainsKey("MaterialPreset") && File.Exists(filename))
            {
                Structure structParser = MetadataDictionary["MaterialPreset"];
                MetaFile metaFile = new MetaFile(filename, structParser, config);
                // The constructor replaces the shared log with the one passed here.
                materialPreset = new MaterialPreset(branch, metaFile, log);
                return (true);
            }
            else
            {
                materialPreset = null;
                return (false);
            }
        }

        public static bool LoadPreset(IBranch branch, IUniversalLog log, Stream sourceStream, out MaterialPreset materialPreset, IConfig config)
        {
            CheckMetadataDictionary(branch);
            Structure structParser;
            // Unlike the filename overload, the stream is not checked before parsing.
            if (MetadataDictionary.TryGetValue("MaterialPreset", out structParser))
            {
                MetaFile metaFile = new MetaFile(sourceStream, structParser, config);
                materialPreset = new MaterialPreset(branch, metaFile, log);
                return (true);
            }
            else
            {
                materialPreset = null;
                return (false);
            }
        }

        private static void CheckMetadataDictionary(IBranch branch)
        {
            // Loaded only once per process, from the first branch passed in. Later calls with
            // another branch reuse those definitions.
            if (null == MetadataDictionary)
            {
                MetadataDictionary = new StructureDictionary();
                // Definitions are read from definitions/tools/materials under the branch's
                // metadata folder.
                String metadataDefinitions = Path.Combine(branch.Metadata, "definitions", "tools", "materials");
                MetadataDictionary.Load(branch, metadataDefinitions);
            }
        }
        #endregion // Static Controller Methods

        #region File Writing Methods
        /// <summary>
        /// Write to an SVA stream.
        /// </summary>
        public bool WriteSvaFile(Stream toStream)
        {
            // Always returns false without writing to the stream.
            return (false);
        }

        /// <summary>
        /// Write to a file.
        /// </summary>
        public bool WriteSvaFile(String filename)
        {
            // Delegates to the static overload, passing this preset.
            return (WriteSvaFile(filename, this));
        }

        /// <summary>
        /// Write to a file.
        /// </summary>
        public static bool WriteSvaFile(String svaFilename, MaterialPreset preset)
        {
            // The preset's FriendlyName becomes the shader name; it is null when the preset has
            // none.
            Shader shader = new Shader(preset.Name, svaFilename);

            // One slot per variable, filled by each entry's Index, so entry order within the
            // arrays does not matter. The arrays are written in the order texture maps, floats,
            // ints, Vec2s, Vec3s, Vec4s. A later entry overwrites an earlier one that shares its
            // index.
            IShaderVariable[] variableArray = new IShaderVariable[preset.NumVariables];
            foreach (ITunable tunable in preset.TextureMaps)
            {
                StructureTunable structTunable = (StructureTunable)tunable;
                StringTunable name = (StringTunable)structTunable[m_VariableNameTunable];
                IntTunable index = (IntTunable)structTunable[m_IndexTunable];
                // An index at or past the slot count is logged and skipped, which leaves some slot
                // empty so the method later returns false. Example: three variables with indices
                // 0, 1 and 3 skip the third, and slot 2 stays null.
                if (index.Value >= variableArray.Count())
                {
                    LogTarget.ErrorCtx(LOG_CTX, "MaterialPreset \"{0}\" has a variable with an index higher then the amount of variables registered in it ({1} > {2}). This will cause Shader variables to not be set.",
                        preset.Name, index.Value, preset.NumVariables);
                    continue;
                }

                StringTunable valueTunable = (StringTunable)structTunable[m_ValueTunable];
                // Only the file name, without folder or extension, is kept. A null or empty Value
                // maps to the fixed name givemechecker.
                String textureFilename = Path.GetFileNameWithoutExtension(valueTunable.Value);
                if (String.IsNullOrEmpty(textureFilename))
                    textureFilename = "givemechecker";

                TextureVariable variable = new TextureVariable(name.Value, VarType.TEXTUREMAP, textureFilename);
                variableArray[index.Value] = variable;
            }
            foreach (ITunable tunable in preset.Floats)
            {
                StructureTunable structTunable = (StructureTunable)tunable;
                StringTunable name = (StringTunable)structTunable[m_VariableNameTunable];
                IntTunable index = (IntTunable)structTunable[m_IndexTunable];
                if (index.Value >= variableArray.Count())
                {
                    LogTarget.ErrorCtx(LOG_CTX, "MaterialPreset \"{0}\" has a variable with an index higher then the amount of variables registered in it ({1} > {2}). This will cause Shader variables to not be set.",
                        preset.Name, index.Value, preset.NumVariables);
                    continue;
                }

                FloatTunable valueTunable = (FloatTunable)structTunable[m_ValueTunable];
                FloatVariable variable = new FloatVariable(name.Value, VarType.NUMBER, valueTunable.Value);
                variableArray[index.Value] = variable;
            }
            foreach (ITunable tunable in preset.Ints)
            {
                StructureTunable structTunable = (StructureTunable)tunable;
                StringTunable name = (StringTunable)structTunable[m_VariableNameTunable];
                IntTunable index = (IntTunable)structTunable[m_IndexTunable];
                if (index.Value >= variableArray.Count())
                {
                    LogTarget.ErrorCtx(LOG_CTX, "MaterialPreset \"{0}\" has a variable with an index higher then the amount of variables registered in it ({1} > {2}). This will cause Shader variables to not be set.",
                        preset.Name, index.Value, preset.NumVariables);
                    continue;
                }

                IntTunable valueTunable = (IntTunable)structTunable[m_ValueTunable];
                // Int values are written as float NUMBER variables, the same type as floats.
                FloatVariable variable = new FloatVariable(name.Value, VarType.NUMBER, (float)valueTunable.Value);
                variableArray[index.Value] = variable;
            }
            foreach (ITunable tunable in preset.Vec2s)
            {
                StructureTunable structTunable = (StructureTunable)tunable;
                StringTunable name = (StringTunable)structTunable[m_VariableNameTunable];
                IntTunable index = (IntTunable)structTunable[m_IndexTunable];
                if (index.Value >= variableArray.Count())
                {
                    LogTarget.ErrorCtx(LOG_CTX, "MaterialPreset \"{0}\" has a variable with an index higher then the amount of variables registered in it ({1} > {2}). This will cause Shader variables to not be set.",
                        preset.Name, index.Value, preset.NumVariables);
                    continue;
                }

                Vector2Tunable valueTunable = (Vector2Tunable)structTunable[m_ValueTunable];
                // The vector tunable's components are copied into the math vector type the shader
                // variable takes; the Vec3 and Vec4 loops below do the same.
                Vector2f vec2 = new Vector2f(valueTunable.X, valueTunable.Y);

                Vector2Variable variable = new Vector2Variable(name.Value, VarType.VECTOR2, vec2);
                variableArray[index.Value] = variable;
            }
            foreach (ITunable tunable in preset.Vec3s)
            {
                StructureTunable structTunable = (StructureTunable)tunable;
                StringTunable name = (StringTunable)structTunable[m_VariableNameTunable];
                IntTunable index = (IntTunable)structTunable[m_IndexTunable];
                if (index.Value >= variableArray.Count())
                {
                    LogTarget.ErrorCtx(LOG_CTX, "MaterialPreset \"{0}\" has a variable with an index higher then the amount of variables registered in it ({1} > {2}). This will cause Shader variables to not be set.",
                        preset.Name, index.Value, preset.NumVariables);
                    continue;
                }

                Vector3Tunable valueTunable = (Vector3Tunable)structTunable[m_ValueTunable];
                Vector3f vec3 = new Vector3f(valueTunable.X, valueTunable.Y, valueTunable.Z);

                Vector3Variable variable = new Vector3Variable(name.Value, VarType.VECTOR3, vec3);
                variableArray[index.Value] = variable;
            }
            foreach (ITunable tunable in preset.Vec4s)
            {
                StructureTunable structTunable = (StructureTunable)tunable;
                StringTunable name = (StringTunable)structTunable[m_VariableNameTunable];
                IntTunable index = (IntTunable)structTunable[m_IndexTunable];
                if (index.Value >= variableArray.Count())
                {
                    LogTarget.ErrorCtx(LOG_CTX, "MaterialPreset \"{0}\" has a variable with an index higher then the amount of variables registered in it ({1} > {2}). This will cause Shader variables to not be set.",
                        preset.Name, index.Value, preset.NumVariables);
                    continue;
                }

                Vector4Tunable valueTunable = (Vector4Tunable)structTunable[m_ValueTunable];
                Vector4f vec4 = new Vector4f(valueTunable.X, valueTunable.Y, valueTunable.Z, valueTunable.W);

                Vector4Variable variable = new Vector4Variable(name.Value, VarType.VECTOR4, vec4);
                variableArray[index.Value] = variable;
            }

            // Every slot must be filled before anything is saved. With N slots and N entries, any
            // duplicate or out-of-range index leaves a gap and returns false without writing the
            // file. Example: indices 0, 0 and 2 leave slot 1 empty.
            for (int n = 0; n < variableArray.Length; ++n)
            {
                if (null == variableArray[n])
                    return (false);
            }
            shader.ShaderVars.Variables.AddRange(variableArray);

            // The shader is serialized into the tokenizer first, and the tokenizer then saves to
            // svaFilename.
            AsciiTokenizer tok = TokenUtility.CreateTokenizedFile(svaFilename, TokenizerType.ASCII) as AsciiTokenizer;
            shader.SaveAscii(tok);
            tok.Save();
            return (true);
        }
        #endregion // File Writing Methods

        public void WritePresetToFile(String outputFilename)
        {
            // Serializes the root structure to an XML string, parses it into an XElement and saves
            // that to outputFilename. Parsing throws if the string is not well-formed XML.
            String outputXml = this.m_Root.ToXmlString();

            XElement xElem = XElement.Parse(outputXml);
            xElem.Save(outputFilename);
        }
        #endregion // Public Methods
    }
}
