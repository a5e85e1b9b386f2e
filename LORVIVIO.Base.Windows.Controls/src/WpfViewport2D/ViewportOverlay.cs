/*
 * Describes a named 2D viewport overlay and holds its geometry items in a list. Callers read the
 * list through a lazy enumerator or look up one item by a decimal index. Each method has an
 * overload that takes an untyped userData argument, and here those overloads behave the same as
 * the others. Neither constructor creates the geometry list, so Geometry must be assigned before
 * any method reads it.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Base.Windows.Controls.WpfViewport2D.Geometry;
using System.ComponentModel;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D
{
    using Math = System.Math;

    public class ViewportOverlay
    {
        #region Fields

        private string m_name;

        private string m_description;

        /// <summary>
        /// Stays null until the Geometry setter is called, because the constructors only set the
        /// name and description.
        /// </summary>
        private ObservableCollection<Viewport2DGeometry> m_geometry;

        #endregion Fields

        #region Properties

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }

        public ObservableCollection<Viewport2DGeometry> Geometry
        {
            get
            {
                return m_geometry;
            }
            set
            {
                m_geometry = value;
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Puts placeholder text in Name and Description so that both have a value from the start.
        /// </summary>
        public ViewportOverlay()
        {
            Name = "Unknown Overlay";
            Description = "Description Missing";
        }

        public ViewportOverlay(string name, string description)
        {
            Name = name;
            Description = description;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// The method runs lazily, so Geometry is only read when enumeration starts and not when
        /// this method is called.
        /// </summary>
        public virtual IEnumerable<Viewport2DGeometry> GetEnumerableGeometry()
        {
            foreach (Viewport2DGeometry geometry in Geometry)
            {
                yield return geometry;
            }
        }

        /// <summary>
        /// This base version does not use userData. It yields the same sequence as the
        /// parameterless overload.
        /// </summary>
        public virtual IEnumerable<Viewport2DGeometry> GetEnumerableGeometry(object userData)
        {
            foreach (Viewport2DGeometry geometry in Geometry)
            {
                yield return geometry;
            }
        }

        /// <summary>
        /// The index is rounded up and falls back to the first item when it is past the end. For
        /// example, with 3 items, 1.2m becomes 2 and returns item 2, while 3.5m becomes 4 and
        /// returns item 0.
        /// </summary>
        public virtual Viewport2DGeometry GetGeometry(object index)
        {
            if ((Geometry.Count > 0) && (index is decimal))
            {
                int indexInt = (int)Math.Ceiling((decimal)index);
                if (Geometry.Count > indexInt)
                {
                    return Geometry[indexInt];
                }
                else
                {
                    return Geometry[0];
                }
            }
            // This is reached when the list is empty, or when index is not a boxed decimal, such
            // as an int.
            return null;
        }

        /// <summary>
        /// The lookup is the same as the one-argument overload, and userData is not read here.
        /// </summary>
        public virtual Viewport2DGeometry GetGeometry(object index, object userData)
        {
            if ((Geometry.Count > 0) && (index is decimal))
            {
                int indexInt = (int)Math.Ceiling((decimal)index);
                if (Geometry.Count > indexInt)
                {
                    return Geometry[indexInt];
                }
                else
                {
                    return Geometry[0];
                }
            }
            return null;
        }
        #endregion Public Methods
    }
}
