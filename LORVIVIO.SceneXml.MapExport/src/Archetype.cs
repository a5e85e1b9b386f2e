/*
 * Wraps one scene object definition for map export and works out its export names, dictionary
 * names, LOD and HD texture settings, cloth use and streaming mode. The static Branch is shared by
 * every instance, and it must be set before Name, TextureDictionary or ClipDictionary is read, or
 * those getters throw. The constructor works out the physics dictionary and stream mode once, from
 * the object's collision, scene type and LOD level. Most other properties read the object's
 * attributes again on each access. Equality and hashing follow the wrapped object, and sorting
 * puts MILO objects after the others and then orders by object name.
 */
using LORVIVIO.Configuration;
using LORVIVIO.Base.Collections;
using LORVIVIO.SceneXml.MapExport.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Archetype, from a map export / scene xml perspective.
    /// </summary>
    public sealed class Archetype : ExtensionContainer, IComparable, IComparable<Archetype>
    {
        #region Static Properties
        /// <summary>
        /// 
        /// </summary>
        public static IBranch Branch
        {
            // Shared by all archetypes, so setting it changes the project used to name every
            // instance; while it is null, the name-building getters throw ArgumentNullException.
            get;
            set;
        }
        #endregion // Static Properties

        #region Properties
        /// <summary>
        /// Archetype name.
        /// </summary>
        public String Name
        {
            get
            {
                // Guard needed because the naming below goes through Branch.Project; without it a
                // missing branch would surface as a null dereference instead of this message.
                if (null == Branch)
                {
                    throw (new ArgumentNullException("Archetype.Branch not set.  Internal error."));
                }

                // Always enforce correct naming convention:
                // - core map data should always have core project map prefix; but
                // - any new DLC data should have the DLC prefix.
                // We override the ForceAllNewContent & IsNewDLCObject checks since
                // we're using this to determine names.
                bool overrideNewDLCChecks = (Branch.Project.ForceFlags.AllNewContent || Object.IsNewDLCObject());
                // The DLC project's prefix is used only when the branch project is DLC and either
                // all content is forced new or the object is new DLC; for example a DLC branch
                // with an object that is not new and no force flag falls back to the core
                // project's prefix.
                IProject project = ((Branch.Project.IsDLC && overrideNewDLCChecks) ? 
                    Branch.Project : Branch.Project.Config.CoreProject);

                // The prefix helper is given the chosen project and the raw object name, so Name
                // differs from RawName only by this prefix step.
                return (MapAsset.AppendMapPrefixIfRequired(project, Object.GetObjectName()));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public String RawName
        {
            // Unlike Name, this skips the prefix logic and does not touch Branch, so it works
            // before Branch is set.
            get { return (Object.GetObjectName()); }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public float LODDistance
        {
            get 
            {
                // The distance comes from the override integrator singleton rather than straight
                // from an object attribute, so scene overrides are taken into account.
                return SceneOverrideIntegrator.Instance.GetObjectLODDistance(Object);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool HasHDTextureDistance
        {
            // Exact float comparison against the attribute default: only an unchanged default
            // counts as "not set", and any other value, even a close one, returns true.
            get { return (!(HDTextureDistance == AttrDefaults.OBJ_HD_TEXTURES_DISTANCE)); }
        }

        /// <summary>
        /// 
        /// </summary>
        public float HDTextureDistance
        {
            get
            {
                return (Object.GetAttribute<float>(AttrNames.OBJ_HD_TEXTURES_DISTANCE,
                    AttrDefaults.OBJ_HD_TEXTURES_DISTANCE));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool SuppressHDTextures
        {
            get
            {
                return (Object.GetAttribute<bool>(AttrNames.OBJ_SUPPRESS_HD_TEXTURES,
                    AttrDefaults.OBJ_SUPPRESS_HD_TEXTURES));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool HasCloth
        {
            get 
            {
                // Starts from the object's own flag and ORs in every descendant from the recursive
                // child list, so one cloth child anywhere below makes the whole archetype report
                // cloth; the loop does not stop early.
                bool isCloth = Object.IsCloth();
                TargetObjectDef[] children = Object.GetChildrenRecursive();
                foreach (TargetObjectDef child in children)
                    isCloth |= child.IsCloth();
                return isCloth;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public int SpecialAttribute
        {
            get
            {
                return (Object.GetAttribute<int>(AttrNames.OBJ_ATTRIBUTE, AttrDefaults.OBJ_ATTRIBUTE));
            }
        }

        /// <summary>
        /// Texture Dictionary (empty string if none)
        /// </summary>
        public String TextureDictionary
        {
            get
            {
                if (null == Branch)
                {
                    throw (new ArgumentNullException("", "Archetype.Branch not set.  Internal error."));
                }

                string txdDictionary = Object.GetAttribute<string>(AttrNames.OBJ_REAL_TXD, 
                    AttrDefaults.OBJ_REAL_TXD);
                bool isShadowOnly = Object.GetAttribute<bool>(AttrNames.OBJ_SHADOW_ONLY,
                    AttrDefaults.OBJ_SHADOW_ONLY);

                // Shadow-only objects never report a texture dictionary, even when one is set, and
                // a value equal to the attribute default also means "none".
                if (isShadowOnly || String.Equals(txdDictionary, AttrDefaults.OBJ_REAL_TXD))
                {
                    return (String.Empty);
                }

                bool isNewDict = Object.GetAttribute<bool>(AttrNames.OBJ_TXD_DLC, 
                    AttrDefaults.OBJ_NEW_TXD);
                // Dictionaries not flagged as new are returned exactly as stored, without any
                // project prefix.
                if (!isNewDict)
                {
                    return (txdDictionary);
                }

                // Always enforce correct naming convention:
                // - core map data should always have core project map prefix; but
                // - any new DLC data should have the DLC prefix.
                // We override the ForceAllNewContent & IsNewDLCObject checks since
                // we're using this to determine names.
                bool overrideNewDLCChecks = (Branch.Project.ForceFlags.AllNewContent || Object.IsNewDLCObject());
                // The project is chosen by the same rule as in Name, so a new dictionary gets the
                // same prefix as the archetype name would.
                IProject project = ((Branch.Project.IsDLC && overrideNewDLCChecks) ?
                    Branch.Project : Branch.Project.Config.CoreProject);

                return (MapAsset.AppendMapPrefixIfRequired(project, txdDictionary));
            }
        }
        
        /// <summary>
        /// Model Dictionary (empty string if none)
        /// </summary>
        public String ModelDictionary
        {
            get
            {
                string dict = Object.GetAttribute<string>(AttrNames.OBJ_MODEL_GROUP, AttrDefaults.OBJ_MODEL_GROUP);
                // Equal to the default means no model group was assigned, so the empty string is
                // returned instead of the default text.
                if (String.Equals(dict, AttrDefaults.OBJ_MODEL_GROUP))
                {
                    return (String.Empty);
                }

                return (dict);
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public String PhysicsDictionary 
        { 
            // Set once in the constructor; later attribute changes on the object are not reflected
            // here.
            get; private set; 
        }
        
        /// <summary>
        /// Clip Dictionary (empty string if none)
        /// </summary>
        public String ClipDictionary
        {
            get
            {
                if (null == Branch)
                {
                    throw (new ArgumentNullException("Archetype.Branch not set.  Internal error."));
                }

                string clipDictionary = Object.GetAttribute<string>(AttrNames.OBJ_ANIM,
                    AttrDefaults.OBJ_ANIM);
                // A clip attribute left at its default means no animation dictionary.
                if (String.Equals(clipDictionary, AttrDefaults.OBJ_ANIM))
                {
                    return (String.Empty);
                }

                // Always uses the branch project's own map prefix, unlike Name and
                // TextureDictionary, which may switch to the core project; the result is simply
                // that prefix followed by the clip name.
                string prefix = Branch.Project.AssetPrefix.MapPrefix;
                return String.Format("{0}{1}", prefix, clipDictionary);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public StreamModeType StreamMode
        {
            // Assigned only by DetermineStreamMode during construction.
            get;
            private set;
        }

        /// <summary>
        /// Original object reference.
        /// </summary>
        public TargetObjectDef Object
        {
            get;
            private set;
        }

        /// <summary>
        /// Archetype Target.
        /// </summary>
        public ITarget Target
        {
            get { return (Object.Target); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from SceneXml TargetObjectDef.
        /// </summary>
        /// <param name="obj"></param>
        public Archetype(TargetObjectDef obj)
        {
            // Object must be assigned first, because both following calls read it (the physics
            // name through its argument, the stream mode through Object.LODLevel).
            Object = obj;
            PhysicsDictionary = DerivePhysicsDictionaryName(Object);
            DetermineStreamMode();
        }
        #endregion // Constructor(s)

        #region Object Method Overrides
        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Two archetypes are equal when they wrap equal object definitions, whatever state
            // Branch is in.
            if (obj is Archetype)
            {
                Archetype arch = (obj as Archetype);
                return (Object.Equals(arch.Object));
            }
            return (false);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Based on Object, consistent with Equals.
            return (Object.GetHashCode());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Shows the object's own name, not the prefixed export name, so it works without
            // Branch being set.
            return (String.Format("Archetype: [{0}]{1}", Object.Name, Object.Guid));
        }
        #endregion // Object Method Overrides

        #region IComparable Interface Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        int IComparable.CompareTo(object obj)
        {
            // Any argument that is not an Archetype, null included, throws ArgumentException
            // rather than being ordered.
            if (obj is Archetype)
                return (CompareTo(obj as Archetype));
            else
                throw (new ArgumentException());
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(Archetype obj)
        {
            // MILO objects sort after non-MILO ones: a MILO compared with a non-MILO gives 1, the
            // reverse gives -1, and two of the same kind fall back to comparing object names.
            if ((Object.IsMilo()) && (!obj.Object.IsMilo()))
                return (1);
            else if ((obj.Object.IsMilo()) && (!Object.IsMilo()))
                return (-1);
            else
                return (Object.Name.CompareTo(obj.Object.Name));
        }
        #endregion // IComparable Interface Methods

        #region Private Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="objectDef"></param>
        /// <returns></returns>
        private static String DerivePhysicsDictionaryName(TargetObjectDef objectDef)
        {
            // Objects without collision have no physics dictionary in any scene type.
            if (!objectDef.HasCollision())
                return ("");

            // In environment containers only dynamic, non-fragment objects get a name: their
            // custom collision group if it is non-blank and differs from the default
            // (case-insensitively), otherwise the scene file name without extension.
            if (SceneType.EnvironmentContainer == objectDef.MyScene.SceneType)
            {
                if (objectDef.IsDynObject() && !objectDef.IsFragment())
                {
                    string customCollSetName = objectDef.GetAttribute<string>(AttrNames.OBJ_COLLISION_GROUP,
                        AttrDefaults.OBJ_COLLISION_GROUP);
                    if (!String.IsNullOrWhiteSpace(customCollSetName) && 
                        String.Compare(customCollSetName, AttrDefaults.OBJ_COLLISION_GROUP, true) != 0)
                        return customCollSetName;
                    return System.IO.Path.GetFileNameWithoutExtension(objectDef.MyScene.Filename);
                }
            }
            else if (SceneType.EnvironmentInterior == objectDef.MyScene.SceneType)
            {
                // Because && binds tighter than ||, this reads as (dynamic and not fragment) or in
                // an entity set; the name is that of the nearest MILO ancestor, and with no MILO
                // ancestor the method ends with an empty string.
                if (objectDef.IsDynObject() && !objectDef.IsFragment() || objectDef.IsPartOfAnEntitySet())
                {
                    // Find parent MILO.
                    for (TargetObjectDef parent = objectDef.Parent; null != parent; parent = parent.Parent)
                    {
                        if (parent.IsMilo())
                        {
                            return parent.Name;
                        }
                    }
                }
            }
            else if (SceneType.GenericRpf == objectDef.MyScene.SceneType)
            {
                // In generic RPF scenes every non-fragment object qualifies, static ones included,
                // using the same custom-group-then-file-name rule as containers.
                if (!objectDef.IsFragment())
                {
                    // We prefer the original collision group name when there is 
                    // one as opposed the scene name.
                    string customCollSetName = objectDef.GetAttribute<string>(AttrNames.OBJ_COLLISION_GROUP,
                        AttrDefaults.OBJ_COLLISION_GROUP);
                    if (!String.IsNullOrWhiteSpace(customCollSetName) && 
                        String.Compare(customCollSetName, AttrDefaults.OBJ_COLLISION_GROUP, true) != 0)
                        return customCollSetName;
                    return System.IO.Path.GetFileNameWithoutExtension(objectDef.MyScene.Filename);
                }
            }

            // Reached for other scene types and for any object the branches above did not name.
            return ("");
        }

        /// <summary>
        /// 
        /// </summary>
        private void DetermineStreamMode()
        {
            // Maps the LOD level to a stream mode: HD, LOD, SLOD1, SLOD2 and SLOD4 are not
            // streamed, ORPHANHD and SLOD3 are streamed unless the object is a MILO tri, and any
            // other level is Unknown.
            switch (Object.LODLevel)
            {
                case ObjectDef.LodLevel.HD:
                case ObjectDef.LodLevel.LOD:
                case ObjectDef.LodLevel.SLOD1:
                case ObjectDef.LodLevel.SLOD2:
                case ObjectDef.LodLevel.SLOD4:
                    {
                        StreamMode = StreamModeType.NotStreamed;
                        break;
                    }
                case ObjectDef.LodLevel.ORPHANHD:
                case ObjectDef.LodLevel.SLOD3:
                    {
                        if (Object.IsMiloTri())
                        {
                            // We've determined, by checking against a number of MILOs, that
                            // ALL MILO TRI objects are NOT STREAMED!
                            StreamMode = StreamModeType.NotStreamed;
                        }
                        else
                        {
                            StreamMode = StreamModeType.Streamed;
                        }
                        break;
                    }
                default:
                    {
                        StreamMode = StreamModeType.Unknown;
                        break;
                    }
            }
        }
        #endregion // Private Methods

        #region Enumerations
        /// <summary>
        /// Archetype streaming mode; constants match XML element values.
        /// </summary>
        public enum StreamModeType
        {
            /// <summary>
            /// Values are given explicitly because they are written into XML, so reordering the
            /// members would change the output.
            /// </summary>
            Streamed = 0,
            NotStreamed = 1,
            Unknown = 2,
        }
        #endregion // Enumerations
    }
}
