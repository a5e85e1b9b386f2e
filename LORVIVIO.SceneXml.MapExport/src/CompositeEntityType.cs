using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Composite entity type: a stated animation group of a scene. Its animation proxy and the
    /// group's objects share the proxy's group name; each object's anim state says whether it is
    /// the Start, the End or an Animation object.
    /// </summary>
    public class CompositeEntityType
    {
        #region Constants
        private static readonly String STATE_START = "Start";
        private static readonly String STATE_END = "End";
        private static readonly String STATE_ANIMATION = "Animation";
        #endregion // Constants

        #region Properties
        /// <summary>Group name.</summary>
        public String Name { get; private set; }

        /// <summary>Animation proxy object of the group.</summary>
        public TargetObjectDef ProxyObject { get; private set; }

        /// <summary>Object shown before the animation.</summary>
        public TargetObjectDef StartObject { get; private set; }

        /// <summary>Object shown after the animation.</summary>
        public TargetObjectDef EndObject { get; private set; }

        /// <summary>Animated objects.</summary>
        public TargetObjectDef[] AnimationObjects { get; private set; }

        /// <summary>Particle effect asset of the group's effects (empty when none).</summary>
        public String PtfxAssetName { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        private CompositeEntityType(String name, TargetObjectDef proxy, TargetObjectDef start,
            TargetObjectDef end, TargetObjectDef[] animations, String ptfxAssetName)
        {
            this.Name = name;
            this.ProxyObject = proxy;
            this.StartObject = start;
            this.EndObject = end;
            this.AnimationObjects = animations;
            this.PtfxAssetName = ptfxAssetName;
        }
        #endregion // Constructor(s)

        #region Static Methods
        /// <summary>
        /// Composite entity types of every complete group (proxy, Start and End) in the scene;
        /// incomplete groups are left out.
        /// </summary>
        public static CompositeEntityType[] CreateAll(Scene scene, EffectCollection effectCollection)
        {
            List<TargetObjectDef> all = scene.Walk(Scene.WalkMode.DepthFirst).ToList();
            List<CompositeEntityType> types = new List<CompositeEntityType>();
            foreach (TargetObjectDef proxy in all.Where(o => o.IsAnimProxy()))
            {
                String group = proxy.GetAttribute(AttrNames.OBJ_GROUP_NAME, AttrDefaults.OBJ_GROUP_NAME);
                if (String.IsNullOrEmpty(group))
                    continue;
                List<TargetObjectDef> members = all.Where(o => o != proxy &&
                    String.Equals(o.GetAttribute(AttrNames.OBJ_GROUP_NAME, AttrDefaults.OBJ_GROUP_NAME), group,
                    StringComparison.OrdinalIgnoreCase)).ToList();
                TargetObjectDef start = members.FirstOrDefault(o => State(o) == STATE_START);
                TargetObjectDef end = members.FirstOrDefault(o => State(o) == STATE_END);
                if (null == start || null == end)
                    continue;
                TargetObjectDef[] animations = members.Where(o => State(o) == STATE_ANIMATION).ToArray();

                String ptfxAssetName = String.Empty;
                if (null != effectCollection)
                {
                    foreach (TargetObjectDef effect in animations.SelectMany(a => a.GetChildrenRecursive()).Where(c => c.Is2dfxParticleEffect()))
                    {
                        String asset = effectCollection.GetAssetNameForEffect(
                            effect.GetAttribute(AttrNames.TWODFX_PARTICLE_NAME, AttrDefaults.TWODFX_PARTICLE_NAME));
                        if (!String.IsNullOrEmpty(asset))
                        {
                            ptfxAssetName = asset;
                            break;
                        }
                    }
                }
                types.Add(new CompositeEntityType(group, proxy, start, end, animations, ptfxAssetName));
            }
            return (types.ToArray());
        }

        private static String State(TargetObjectDef obj)
        {
            return (obj.GetAttribute(AttrNames.OBJ_ANIM_STATE, AttrDefaults.OBJ_ANIM_STATE));
        }
        #endregion // Static Methods
    }

} // LORVIVIO.SceneXml.MapExport namespace
