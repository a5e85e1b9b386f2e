/*
 * A part attached to a weapon under a name. It holds its own model, effect names and optional
 * archetype, from which the texture and effects dictionary names are read. GameWeapon.AddComponent
 * adds one to this component's ReferenceCount and to its archetype's. No method shown removes a
 * component, so these counts only grow.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Model.Weapon.Game
{
    [DebuggerDisplay("Name = {Name}, Model = {Model}")]
    public class GameWeaponComponent
    {

        #region Constructor(s)

        public GameWeaponComponent()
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
            // Setting this adjusts no counts. The archetype is counted only if it is set before
            // the component is passed to AddComponent.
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
                // Gives null when no archetype is set, the same as the texture dictionary name.
                if (null == _archetype)
                    return (null);

                return (_archetype.EffectsDictionaryName);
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
        /// Counts calls to AddComponent with this object. Adding it under two names, to one weapon
        /// or to two, gives 2.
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
    } // GameWeaponComponent
} // LORVIVIO.Model.Weapon.Game
