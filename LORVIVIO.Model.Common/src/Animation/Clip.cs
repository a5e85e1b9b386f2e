/*
 * Models one clip whose only content is a collection of animations. Construction seeds that
 * collection with a single Animation that shares the clip's name. The collection can be replaced
 * only from inside the class, through the private setter. Ordering and equality both look at Name
 * alone, with null arguments sorting first and never equal.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// A clip asset model item. This corresponds to a single clip in a clip dictionary.
    /// </summary>
    [DataContract]
    [System.Runtime.Serialization.KnownType(typeof(Animation))]
    public class Clip : AssetBase, IClip
    {
        #region Private Field(s)
        /// <summary>
        /// Private field for the Animations collection.
        /// </summary>
        private IEnumerable<IAnimation> m_animations;
        #endregion // Private Field(s)
        
        #region Properties
        /// <summary>
        /// All of the animation assets that are contained inside the clip.
        /// </summary>
        [DataMember]
        public IEnumerable<IAnimation> Animations
        {
            get { return m_animations; }
            private set
            {
                // Assignment goes through SetPropertyValue with the property expression and a
                // delegate that stores the value, rather than writing m_animations directly.
                SetPropertyValue(value, () => this.Animations,
                    new PropertySetDelegate(delegate(Object newValue) { m_animations = (IEnumerable<IAnimation>)newValue; })
                );
            }
        }
        #endregion Properties

        #region Constructor(s)
        public Clip(String name)
            : base(name)
        {
            // Every new clip starts with exactly one animation; for example, new Clip("walk")
            // holds one Animation named "walk".
            List<IAnimation> temp = new List<IAnimation>();
            temp.Add(new Animation(name));
            this.Animations = temp;
        }
        #endregion // Constructor(s)

        #region Data Loading Methods
        public void LoadFromAssetData()
        {
        }
        #endregion // Data Loading Methods

        #region IComparable<IClip> Interface Method Implementations
        public int CompareTo(IClip other)
        {
            if (other == null)
                return 1;

            // String.CompareTo is culture-sensitive, whereas Equals below uses ordinal ==.
            return (this.Name.CompareTo(other.Name));
        }
        #endregion // IComparable<IClip> Interface Method Implementations

        #region IEquatable<IClip> Interface Method Implementations
        public bool Equals(IClip other)
        {
            if (other == null)
            {
                return false;
            }

            return (this.Name == other.Name);
        }
        #endregion // IEquatable<IClip> Interface Method Implementations
    } // Clip
} // LORVIVIO.Model.Common.Animation
