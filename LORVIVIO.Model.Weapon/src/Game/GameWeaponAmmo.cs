/*
 * Describes an ammo type a weapon can use: its name, model, effect names and an optional shared
 * archetype. ReferenceCount is kept by GameWeapon's Ammo setter, which also counts the ammo's
 * archetype. The texture and effects dictionary names come from that archetype.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Model.Weapon.Game
{
    [DebuggerDisplay("Name = {Name}, Model = {Model}")]
    public class GameWeaponAmmo
    {

        #region Constructor(s)

        public GameWeaponAmmo()
        {
            _effects = new List<string>();
        }

        #endregion // Constructor(s)

        #region Properties

        public GameWeaponArchetype Archetype
        {
            get
            {
                return (_archetype);
            }
            // Setting this changes no counts. GameWeapon counts this archetype when the ammo is
            // assigned, so a change made while the ammo is assigned isn't reflected in the
            // archetype counts.
            set
            {
                _archetype = value;
            }
        }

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

        public string Model
        {
            get
            {
                return (_model);
            }
            set
            {
                _model = value;
            }
        }

        public string TextureDictionaryName
        {
            get
            {
                if (null == _archetype)
                    return (null);

                return (_archetype.TextureDictionaryName);
            }
        }

        public string EffectsDictionaryName
        {
            get
            {
                if (null == _archetype)
                    return (null);

                // Gives null when no archetype is set, so callers must handle both dictionary
                // names being null.
                return(_archetype.EffectsDictionaryName);
            }
        }

        public IEnumerable<string> Effects
        {
            get
            {
                foreach (string effect in _effects)
                    yield return (effect);
            }
        }

        /// <summary>
        /// This counts GameWeapon instances whose Ammo is this object, added on assignment and
        /// removed on reassignment. The public setter lets any code change it, so it only stays
        /// accurate if all changes go through GameWeapon.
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
        /// No duplicate check, so the same effect name can be listed more than once.
        /// </summary>
        public void AddEffect(string effectName)
        {
            _effects.Add(effectName);
        }

        #endregion // Methods

        #region Member Data

        private string _name;
        private string _model;
        private readonly List<string> _effects;
        private GameWeaponArchetype _archetype;
        private int _referenceCount;

        #endregion // Member Data
    } // GameWeaponAmmo
} // LORVIVIO.Model.Weapon.Game
