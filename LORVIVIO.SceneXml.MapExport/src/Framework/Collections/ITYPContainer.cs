/*
 * Holds a sorted, duplicate-free set of archetypes and a duplicate-free list of dependency names,
 * under a name and a DLC name that can each be set once. All range and merge methods pass each
 * item through AddArchetype or AddDependency, so the same duplicate and self-reference rules apply
 * everywhere. Reset creates both lists, and both constructors call it before anything is added.
 * Reset leaves the names alone.
 */
using System;
using System.Collections.Generic;

namespace LORVIVIO.SceneXml.MapExport.Framework.Collections
{
    public class ITYPContainer
    {
        #region Properties

        public string Name
        {
            get { return m_sName; }
            set 
            {
                // The value is assigned only while the stored name is null or empty. For example,
                // after new ITYPContainer("a"), any later assignment throws NotSupportedException.
                if (string.IsNullOrEmpty(m_sName))
                    m_sName = value;
                else
                    throw new NotSupportedException();
            }
        }
        protected string m_sName;


        public string DLCName
        {
            get { return m_sDLCName; }
            set
            {
                // Same set-once rule as Name: a second assignment throws once a non-empty value is
                // stored.
                if (string.IsNullOrEmpty(m_sDLCName))
                    m_sDLCName = value;
                else
                    throw new NotSupportedException();
            }
        }
        protected string m_sDLCName;

        public string[] Dependencies
        {
            // ToArray returns a copy, so changing the result leaves the stored list unchanged.
            get { return m_Dependencies.ToArray(); }
        }
        protected List<string> m_Dependencies;

        public Archetype[] Archetypes
        {
            get { return m_Archetypes.ToArray(); }
        }
        protected List<Archetype> m_Archetypes;

        /// <summary>
        /// Get the number of archetypes in this collection
        /// </summary>
        /// This property exists so we don't construct a new array of archetypes when only the
        /// count is required.
        public int ArchetypeCount
        {
            get { return m_Archetypes.Count; }
        }
        #endregion // Properties

        #region Class Construction
        public ITYPContainer()
        {
            this.Reset();
        }

        public ITYPContainer(string name)
        {
            // Setting the name before Reset is harmless, since Reset only replaces the two lists.
            this.Name = name;
            this.Reset();
        }
        #endregion // Class Construction

        #region Public Functions
        public virtual void Reset()
        {
            this.m_Dependencies = new List<string>();
            this.m_Archetypes = new List<Archetype>();
        }
        public virtual void MergeWith(ITYPContainer sourceContainer)
        {
            // Only the source's contents are copied. The source's own name is not added as a
            // dependency.
            this.AddArchetypeRange(sourceContainer.Archetypes);
            this.AddDependencyRange(sourceContainer.Dependencies);
        }

        public void AddDependency(ITYPContainer container)
        {
            AddDependency(container.Name);
        }
        public void AddDependency(string name)
        {
            // A container never lists its own name as a dependency. This also drops such names
            // when they arrive through MergeWith.
            if (name == Name)
                return;

            if (m_Dependencies.Contains(name))
                return;

            m_Dependencies.Add(name);
        }
        public void AddDependencyRange(IEnumerable<ITYPContainer> containers)
        {
            foreach (ITYPContainer container in containers)
            {
                AddDependency(container);
            }
        }
        public void AddDependencyRange(IEnumerable<string> containers)
        {
            foreach (string name in containers)
            {
                AddDependency(name);
            }
        }

        public virtual void AddArchetype(Archetype archetype)
        {
            if (this.m_Archetypes.Contains(archetype))
            {
                return;
            }
            else
            {
                this.m_Archetypes.Add(archetype);
                // The whole list is re-sorted after each insertion, so a range add sorts once per
                // new item. Sort uses the default comparer for Archetype.
                this.m_Archetypes.Sort();
            }
        }
        public virtual void AddArchetypeRange(IEnumerable<Archetype> archetypes)
        {
            foreach (Archetype archetype in archetypes)
            {
                this.AddArchetype(archetype);
            }
        }
        public virtual Boolean ContainsArchetype(Archetype archetype)
        {
            return this.m_Archetypes.Contains(archetype);
        }

        public Archetype FindArchetype(ObjectDef obj)
        {
            // Linear scan that returns the first archetype whose Object equals obj, or null if
            // none matches.
            foreach (Archetype arch in m_Archetypes)
            {
                if (arch.Object.Equals(obj))
                    return arch;
            }
            return null;
        }
        #endregion // Public Functions
    }
}
