/*
 * Holds scene object definitions sorted into category lists, together with a dictionary that pairs
 * one object definition with another and a set of object lists keyed by string. The class only
 * creates the containers. Callers fill them in, and because the setters are protected, only
 * subclasses can swap in different collections.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.SceneXml;

namespace LORVIVIO.Model.Map3.Util
{
    public class CategorisedObjects
    {
        public List<TargetObjectDef> Drawables { get; protected set; }

        public List<TargetObjectDef> Interiors { get; protected set; }

        public List<TargetObjectDef> Fragments { get; protected set; }

        public List<TargetObjectDef> FragmentRoots { get; protected set; }

        public Dictionary<TargetObjectDef, TargetObjectDef> FragmentsWithRoots { get; protected set; }

        public Dictionary<String, List<TargetObjectDef>> AnimGroups { get; protected set; }

        public List<TargetObjectDef> Entities { get; protected set; }

        /// <summary>
        /// Every collection starts out empty rather than null, so callers can add to them straight
        /// away without checks.
        /// </summary>
        public CategorisedObjects()
        {
            this.Drawables = new List<TargetObjectDef>();
            this.Interiors = new List<TargetObjectDef>();
            this.Fragments = new List<TargetObjectDef>();
            this.AnimGroups = new Dictionary<String, List<TargetObjectDef>>();
            this.Entities = new List<TargetObjectDef>();

            this.FragmentRoots = new List<TargetObjectDef>();
            this.FragmentsWithRoots = new Dictionary<TargetObjectDef, TargetObjectDef>();
        }
    }
}
