/*
 * Holds a container LOD's name and index and gives value equality and ordering over that pair,
 * sorting by name and then by index.
 */
using LORVIVIO.Base.Collections;
using System;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Map Export Container LOD (e.g. ymap container LOD).
    /// </summary>
    public class ContainerLod : IComparable, IComparable<ContainerLod>
    {
        #region Properties
        public String Name { get; set; }
        public uint Index { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ContainerLod(String name, uint index)
        {
            this.Name = name;
            this.Index = index;
        }
        #endregion // Constructor(s)

        #region Object Overrides
        public override bool Equals(object obj)
        {
            // Equality is defined through CompareTo, so two instances are equal only when both
            // Name and Index match.
            return (0 == CompareTo(obj));
        }
        #endregion // Object Overrides

        #region IComparable Methods
        public int CompareTo(object obj)
        {
            // Anything that is not a ContainerLod, null included, sorts before this one instead of
            // throwing.
            if (!(obj is ContainerLod))
                return (-1);

            ContainerLod rhs = (obj as ContainerLod);
            return (CompareTo(rhs));
        }

        public int CompareTo(ContainerLod obj)
        {
            if (Index == obj.Index &&
                0 == String.Compare(Name, obj.Name))
                return (0);
            
            // Name orders first; Index breaks ties between values with the same Name.
            int nameCompare = String.Compare(Name, obj.Name);
            // For example "A"/2 against "A"/5 has equal names, so the index comparison decides and
            // the result is negative.
            return (0 != nameCompare ? nameCompare : Index.CompareTo(obj.Index));
        }
        #endregion // IComparable Methods
    }
}
