/*
 * Models a weapon as the game defines it, holding its name, model, effects group and effect names,
 * plus links to a shared archetype, ammo, named components and animation sets. Setting Archetype
 * or Ammo, or adding a component or animation set, also changes the ReferenceCount of the linked
 * objects. So one archetype, ammo, component or animation set shared by several weapons ends up
 * counting its users. The texture and effects dictionary names are not stored here; they are read
 * from the archetype.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace LORVIVIO.Model.Weapon.Game
{
    [DebuggerDisplay("Name = {Name}, Model = {Model}")]
    public class GameWeapon
    {
        #region Constructor(s)

        public GameWeapon()
        {
            // The collections are created up front, so the Add methods and the enumerating
            // properties never need a null check.
            _effects = new List<string>();
            _components = new Dictionary<string, GameWeaponComponent>();
            _animations = new List<GameWeaponAnimationSet>();
        }

        #endregion // Constructor(s)

        #region Properties

        public GameWeaponArchetype Archetype
        {
            get
            {
                return (_archetype);
            }
            // Moves one reference from the old archetype to the new one. Assigning the archetype
            // the weapon already has takes one away and adds one back, so its count is unchanged.
            // Assigning null only takes one away.
            set
            {
                if (null != _archetype)
                    _archetype.ReferenceCount -= 1;
                _archetype = value;
                if (null != _archetype)
                    _archetype.ReferenceCount += 1;
            }
        }

        public IEnumerable<GameWeaponAnimationSet> Animations
        {
            get
            {
                // Callers get an iterator, not the list, so they can't add to it. The iterator
                // reads the live list, so calling AddAnimationSet while enumerating makes List<T>
                // throw InvalidOperationException.
                foreach (GameWeaponAnimationSet animationSet in _animations)
                    yield return (animationSet);
            }
        }

        public GameWeaponAmmo Ammo
        {
            get
            {
                return (_ammo);
            }
            // The ammo's archetype is counted too, using whatever archetype the ammo holds at the
            // time of assignment. To keep the decrement balanced with the earlier increment, set
            // the ammo's Archetype before assigning the ammo, and don't change it while the weapon
            // holds that ammo.
            set
            {
                if (null != _ammo)
                {
                    _ammo.ReferenceCount -= 1;
                    if (null != _ammo.Archetype)
                      _ammo.Archetype.ReferenceCount -= 1;
                }
                _ammo = value;
                if (null != _ammo)
                {
                    _ammo.ReferenceCount += 1;
                    if (null != _ammo.Archetype)
                      _ammo.Archetype.ReferenceCount += 1;
                }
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
                // Read through the archetype on every call, so it follows archetype changes. It
                // gives null when no archetype is set.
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

                return (_archetype.EffectsDictionaryName);
            }
        }

        public string EffectsGroup
        {
            get
            {
                return (_effectsGroup);
            }
            set
            {
                _effectsGroup = value;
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

        public IEnumerable<KeyValuePair<string, GameWeaponComponent>> Components
        {
            get
            {
                foreach (KeyValuePair<string, GameWeaponComponent> component in _components)
                    yield return (component);
            }
        }

        #endregion // Properties

        #region Methods

        public void AddEffect(string effectName)
        {
            _effects.Add(effectName);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate or null name before any count changes. A null
        /// component is stored but nothing is counted for it. The key is the name passed in, not
        /// the component's Name.
        /// </summary>
        public void AddComponent(string name, GameWeaponComponent component)
        {
            _components.Add(name, component);
            if (null != component)
            {
                component.ReferenceCount += 1;
                if (null != component.Archetype)
                  component.Archetype.ReferenceCount += 1;
            }
        }

        public void AddAnimationSet(GameWeaponAnimationSet animationSet)
        {
            // Unlike AddComponent there is no null check, so animationSet must not be null. Adding
            // the same set twice stores it twice and counts 2.
            _animations.Add(animationSet);
            animationSet.ReferenceCount += 1;
        }

        #endregion // Methods

        #region Member Data

        private string _name;
        private string _model;
        private string _effectsGroup;
        private readonly List<string> _effects;
        private readonly Dictionary<string, GameWeaponComponent> _components;
        private GameWeaponArchetype _archetype;
        private readonly List<GameWeaponAnimationSet> _animations;
        private GameWeaponAmmo _ammo;

        #endregion // Member Data
    } // GameWeapon
} // LORVIVIO.Model.Weapon.Game
