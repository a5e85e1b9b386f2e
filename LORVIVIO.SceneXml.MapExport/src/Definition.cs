using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Math;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Object definition written to IDE (item definition) files and META files: one line (or
    /// element) per object, in the section of its kind.
    /// </summary>
    public class Definition
    {
        #region Constants
        private static readonly String ATTR_ANIM = "anim";
        private static readonly String ATTR_AUDIO_MATERIAL = "audio material";
        private static readonly String NULL_NAME = "null";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Scene the object comes from.
        /// </summary>
        public Scene Scene { get; private set; }

        /// <summary>
        /// Defined object.
        /// </summary>
        public TargetObjectDef Object { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public Definition(Scene scene, TargetObjectDef obj)
        {
            this.Scene = scene;
            this.Object = obj;
        }
        #endregion // Constructor(s)

        #region IDE Methods
        /// <summary>
        /// objs line: name, txd, lod distance, flags, special attribute, bounding box min/max,
        /// bounding sphere centre and radius, lod parent name.
        /// </summary>
        public String ToIDEObject()
        {
            return (String.Join(", ", CommonFields(false)));
        }

        /// <summary>
        /// tobj line: an objs line followed by the hour flags.
        /// </summary>
        public String ToIDETimeObject()
        {
            List<String> fields = CommonFields(false);
            fields.Add(Flags.GetTimeFlags(this.Object).ToString(CultureInfo.InvariantCulture));
            return (String.Join(", ", fields));
        }

        /// <summary>
        /// anim line: an objs line with the animation dictionary after the txd.
        /// </summary>
        public String ToIDEAnimObject()
        {
            return (String.Join(", ", CommonFields(true)));
        }

        /// <summary>
        /// tanm line: an anim line followed by the hour flags.
        /// </summary>
        public String ToIDETimeAnimObject()
        {
            List<String> fields = CommonFields(true);
            fields.Add(Flags.GetTimeFlags(this.Object).ToString(CultureInfo.InvariantCulture));
            return (String.Join(", ", fields));
        }

        /// <summary>
        /// mlo line: name, flags, number of rooms and portals in the scene.
        /// </summary>
        public String ToIDEMilo(Scene scene)
        {
            TargetObjectDef[] all = this.Object.GetChildrenRecursive();
            int rooms = all.Count(o => o.IsMloRoom());
            int portals = all.Count(o => o.IsMloPortal());
            return (String.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}",
                this.Object.GetObjectName(), Flags.GetMiloFlags(this.Object), rooms, portals));
        }

        /// <summary>
        /// 2dfx line: owner name, position relative to the owner, effect type, rotation.
        /// </summary>
        public String ToIDE2dfx()
        {
            TargetObjectDef owner = this.Object.Parent;
            Vector3f pos = this.Object.NodeTransform.Translation;
            if (null != owner)
                pos = pos - owner.NodeTransform.Translation;
            Quaternionf rot = new Quaternionf(this.Object.NodeTransform);
            return (String.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}",
                (null != owner) ? owner.GetObjectName() : NULL_NAME, pos.X, pos.Y, pos.Z, EffectType(this.Object),
                rot.X, rot.Y, rot.Z, rot.W));
        }

        /// <summary>
        /// audio material line: name and audio material.
        /// </summary>
        public String ToIDEAudioMaterial()
        {
            return (String.Format("{0}, {1}", this.Object.GetObjectName(),
                this.Object.GetAttribute(ATTR_AUDIO_MATERIAL, String.Empty)));
        }
        #endregion // IDE Methods

        #region META Methods
        /// <summary>
        /// Effect element of an animated object's effects data; null for an object that is not a
        /// 2dfx.
        /// </summary>
        public XNode ToMETA2dfx(TargetObjectDef rootObject)
        {
            if (!this.Object.Is2dfx())
                return (null);
            XElement item = new XElement("Item");
            Xml.CreateElementWithText(item, "effectType", EffectType(this.Object).ToString(CultureInfo.InvariantCulture));
            Xml.CreateElementWithText(item, "name", this.Object.Name);
            Vector3f pos = this.Object.NodeTransform.Translation;
            if (null != rootObject)
                pos = pos - rootObject.NodeTransform.Translation;
            Xml.CreateElementWithVectorAttributes(item, "fxOffsetPos", pos);
            Xml.CreateElementWithVectorAttributes(item, "fxOffsetRot", new Quaternionf(this.Object.NodeTransform));
            Xml.CreateElementWithValueAttribute(item, "flags", Flags.GetParticleFlags(this.Object));
            return (item);
        }

        /// <summary>
        /// Composite entity type of a stated anim group, from its Start object: the start and end
        /// objects and the animated objects of the same group; null when the group has no End.
        /// </summary>
        public XNode ToMETAStatedAnimObject(List<Definition> statedAnims, Scene scene, TargetObjectDef obj)
        {
            String group = obj.GetAttribute(AttrNames.OBJ_GROUP_NAME, AttrDefaults.OBJ_GROUP_NAME);
            List<TargetObjectDef> members = statedAnims.Select(d => d.Object).Where(o =>
                o.GetAttribute(AttrNames.OBJ_GROUP_NAME, AttrDefaults.OBJ_GROUP_NAME) == group).ToList();
            TargetObjectDef end = members.FirstOrDefault(o =>
                o.GetAttribute(AttrNames.OBJ_ANIM_STATE, AttrDefaults.OBJ_ANIM_STATE) == "End");
            if (null == end)
                return (null);

            XElement item = new XElement("Item");
            Xml.CreateElementWithText(item, "Name", group);
            Xml.CreateElementWithValueAttribute(item, "lodDist", obj.GetLODDistance());
            Xml.CreateElementWithValueAttribute(item, "flags", Flags.GetFlags(obj));
            Xml.CreateElementWithText(item, "StartModel", obj.GetObjectName());
            Xml.CreateElementWithText(item, "EndModel", end.GetObjectName());
            XElement animations = new XElement("Animations");
            BoundingBox3f bbox = new BoundingBox3f();
            bbox.Expand(obj.WorldBoundingBox);
            bbox.Expand(end.WorldBoundingBox);
            foreach (TargetObjectDef anim in members.Where(o =>
                o.GetAttribute(AttrNames.OBJ_ANIM_STATE, AttrDefaults.OBJ_ANIM_STATE) == "Animation"))
            {
                XElement animItem = new XElement("Item");
                Xml.CreateElementWithText(animItem, "AnimatedModel", anim.GetObjectName());
                Xml.CreateElementWithValueAttribute(animItem, "animLength", anim.AnimLength);
                animations.Add(animItem);
                bbox.Expand(anim.WorldBoundingBox);
            }
            item.Add(animations);
            Xml.CreateElementWithVectorAttributes(item, "bbMin", bbox.Min);
            Xml.CreateElementWithVectorAttributes(item, "bbMax", bbox.Max);
            return (item);
        }
        #endregion // META Methods

        #region Private Methods
        private List<String> CommonFields(bool withAnim)
        {
            TargetObjectDef obj = this.Object;
            BoundingBox3f box = obj.GetLocalBoundingBox() ?? new BoundingBox3f();
            Vector3f min = box.IsEmpty ? new Vector3f() : box.Min;
            Vector3f max = box.IsEmpty ? new Vector3f() : box.Max;
            Vector3f centre = new Vector3f((min.X + max.X) / 2.0f, (min.Y + max.Y) / 2.0f, (min.Z + max.Z) / 2.0f);
            float radius = (max - centre).Magnitude();
            String lodParent = obj.HasLODParent() ? obj.LOD.Parent.GetObjectName() : NULL_NAME;

            List<String> fields = new List<String>();
            fields.Add(obj.GetObjectName());
            fields.Add(obj.GetAttribute(AttrNames.OBJ_TXD, AttrDefaults.OBJ_TXD));
            if (withAnim)
                fields.Add(obj.GetAttribute(ATTR_ANIM, String.Empty));
            fields.Add(F(obj.GetLODDistance()));
            fields.Add(Flags.GetFlags(obj).ToString(CultureInfo.InvariantCulture));
            fields.Add(obj.GetAttribute(AttrNames.OBJ_ATTRIBUTE, AttrDefaults.OBJ_ATTRIBUTE).ToString(CultureInfo.InvariantCulture));
            fields.AddRange(new[] { F(min.X), F(min.Y), F(min.Z), F(max.X), F(max.Y), F(max.Z),
                F(centre.X), F(centre.Y), F(centre.Z), F(radius) });
            fields.Add(lodParent);
            return (fields);
        }

        private static String F(float value)
        {
            return (value.ToString("0.######", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 2dfx effect type number: light 0, particle 1, script 6, spawn point 8, other 19.
        /// </summary>
        private static int EffectType(TargetObjectDef obj)
        {
            if (obj.Is2dfxLightEffect()) return (0);
            if (obj.Is2dfxParticleEffect()) return (1);
            if (obj.Is2dfxScript()) return (6);
            if (obj.Is2dfxSpawnPoint()) return (8);
            return (19);
        }
        #endregion // Private Methods
    }

    /// <summary>
    /// Orders definitions by object name (case-insensitive), then by scene filename.
    /// </summary>
    public class DefinitionIDEComparer : IComparer<Definition>
    {
        public int Compare(Definition x, Definition y)
        {
            int result = String.Compare(x.Object.GetObjectName(), y.Object.GetObjectName(), StringComparison.OrdinalIgnoreCase);
            if (0 != result)
                return (result);
            return (String.Compare(x.Scene.Filename, y.Scene.Filename, StringComparison.OrdinalIgnoreCase));
        }
    }

} // LORVIVIO.SceneXml.MapExport namespace
