/*
 * A named group of clip-set names used by weapons. GameWeapon.AddAnimationSet adds one to
 * ReferenceCount on each add, and nothing shown ever lowers it.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Model.Weapon.Game
{
    [DebuggerDisplay("Name = {Name}")]
    public class GameWeaponAnimationSet
    {
        #region Constructor(s)

        public GameWeaponAnimationSet()
        {
            _clipSets = new List<string>();
        }

        #endregion // Constructor(s)

        #region Properties

        public string Name
        {
            get
            {
                return (_name);
            }
            set
            {
                _name = value;
            }
        }

        public IEnumerable<string> ClipSets
        {
            get
            {
                foreach (string clipSet in _clipSets)
                    yield return (clipSet);
            }
        }

        /// <summary>
        /// Counts adds, not distinct weapons. A set added twice to one weapon counts 2.
        /// </summary>
        public int ReferenceCount
        {
            get
            {
                return (_referenceCount);
            }
            set
            {
                _referenceCount = value;
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Clip-set names are kept in insertion order, with duplicates allowed.
        /// </summary>
        public void AddClipSet(string clipSet)
        {
            _clipSets.Add(clipSet);
        }

        #endregion // Methods

        #region Member Data

        private string _name;
        private readonly List<string> _clipSets;
        private int _referenceCount;

        #endregion // Member Data
    } // GameWeaponAnimationSet
} // LORVIVIO.Model.Weapon.Game
