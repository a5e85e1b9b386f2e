/*
 * Builds an in-memory view of a branch's weapons by reading four metadata files under the branch's
 * common directory and linking their entries together. The constructor parses archetypes first,
 * then components, then animation sets, and finally the weapons file, which yields ammo
 * definitions before weapon definitions. Later stages look up earlier lists to attach archetypes,
 * components, ammo and animation sets by name or model. The public properties enumerate the parsed
 * lists, either as used texture dictionaries and models or as debugging reports of missing or
 * unreferenced definitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;

namespace LORVIVIO.Model.Weapon.Game
{
    /// <summary>
    /// Holds the parsed weapon lists for one branch and answers queries over them; all parsing
    /// happens once, in the constructor, and nothing here changes the lists afterwards.
    /// </summary>
    public class GameWeapons
    {
        #region Constants
        /// <summary>
        /// Path to data\ai\weapons.meta from the common directory
        /// </summary>
        private const String c_weaponFilename = "data\\ai\\weapons.meta";

        /// <summary>
        /// Path to data\ai\weaponcomponents.meta from the common directory;
        /// </summary>
        private const String c_componentFilename = "data\\ai\\weaponcomponents.meta";

        /// <summary>
        /// Path to data\weaponArchetypes.meta from the common directory;
        /// </summary>
        private const String c_archetypeFilename = "data\\weaponArchetypes.meta";

        /// <summary>
        /// Path to data\ai\weaponanimations.meta from the common directory;
        /// </summary>
        private const String c_animationFilename = "data\\ai\\weaponanimations.meta";
        #endregion // Constants
        #region Member Data
        /// <summary>
        /// The list of weapons contained within this game view.
        /// </summary>
        private List<GameWeapon> _weapons;
        
        /// <summary>
        /// The list of weapon components contained within this game view.
        /// </summary>
        private List<GameWeaponComponent> _weaponComponents;
        
        /// <summary>
        /// The list of weapon ammo definitions contained within this game view.
        /// </summary>
        private List<GameWeaponAmmo> _weaponAmmos;
        
        /// <summary>
        /// The list of weapon archetypes contained within this game view.
        /// </summary>
        private List<GameWeaponArchetype> _weaponArchetypes;

        /// <summary>
        /// The list of weapon animation definitions contained within this game
        /// view.
        /// </summary>
        private List<GameWeaponAnimationSet> _weaponAnimations;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Parses each metadata file only if it exists, so a missing file leaves its list null
        /// (weapons excepted, which start as an empty list). The order matters:
        /// ParseComponentMetadata and the ammo pass in ParseWeaponsMetadata search
        /// _weaponArchetypes by model, and ParseWeaponInfo searches _weaponComponents and
        /// _weaponAnimations. So archetypes, components and animations must be loaded before
        /// weapons.
        /// </summary>
        public GameWeapons(IBranch branch, StructureDictionary structures)
        {
            _weapons = new List<GameWeapon>();
            // Each path is the branch's common directory joined with a fixed relative path, e.g.
            // Common plus "data\ai\weapons.meta".
            String weaponPath = Path.Combine(branch.Common, c_weaponFilename);
            String componentPath = Path.Combine(branch.Common, c_componentFilename);
            String archetypePath = Path.Combine(branch.Common, c_archetypeFilename);
            String animationPath = Path.Combine(branch.Common, c_animationFilename);
            
            if (File.Exists(archetypePath))
            {
                this.ParseArchetypeMetadata(archetypePath, structures);
            }
            
            if (File.Exists(componentPath))
            {
                this.ParseComponentMetadata(componentPath, structures);
            }

            if (File.Exists(animationPath))
            {
                this.ParseAnimationMetadata(animationPath, structures);
            }

            if (File.Exists(weaponPath))
            {
                this.ParseWeaponsMetadata(weaponPath, structures);
            }
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Access to all the weapons in this game view.
        /// </summary>
        public IEnumerable<GameWeapon> Weapons
        {
            get 
            {
                if (_weapons != null)
                {
                    foreach (GameWeapon weapon in _weapons)
                    {
                        yield return weapon;
                    }
                }
            }
        }

        /// <summary>
        /// Returns all texture dictionaries associated with the weapons.
        /// </summary>
        public IEnumerable<String> UsedTextureDictionaries
        {
            // Lazily yields the texture dictionary name of every non-null archetype whose
            // ReferenceCount is non-zero. The name may be null when the archetype had no "txdName"
            // entry. Yields nothing if the archetype file was absent.
            get
            {
                if (_weaponArchetypes != null)
                {
                    foreach (GameWeaponArchetype weapon in _weaponArchetypes)
                    {
                        if (weapon == null || weapon.ReferenceCount == 0)
                        {
                            continue;
                        }

                        yield return weapon.TextureDictionaryName;
                    }
                }
            }
        }

        /// <summary>
        /// Returns all model names associated with the weapons.
        /// </summary>
        public IEnumerable<String> UsedModels
        {
            // Same filter as UsedTextureDictionaries, but yields the archetype's model name
            // instead.
            get
            {
                if (_weaponArchetypes != null)
                {
                    foreach (GameWeaponArchetype weapon in _weaponArchetypes)
                    {
                        if (weapon == null || weapon.ReferenceCount == 0)
                        {
                            continue;
                        }

                        yield return weapon.Model;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all weapon, ammo and component model names that did not have
        /// archetype definitions. This is not really used and is more for
        /// debugging purposes.
        /// </summary>
        public IEnumerable<String> UnfoundArchetypeDefinitions
        {
            // Enumerates weapons, then ammo, then components, and yields a model name only when it
            // is non-empty and no archetype was linked to it during parsing. Duplicates are not
            // removed, so two weapons sharing an unmatched model report it twice. Because the body
            // is an iterator, nothing runs until the caller enumerates it.
            get
            {
                if (_weapons != null)
                {
                    foreach (GameWeapon weapon in _weapons)
                    {
                        if (String.IsNullOrEmpty(weapon.Model))
                        {
                            continue;
                        }

                        if (weapon.Archetype != null)
                        {
                            continue;
                        }

                        yield return weapon.Model;
                    }
                }
                
                foreach (GameWeaponAmmo ammo in _weaponAmmos)
                {
                    if (String.IsNullOrEmpty(ammo.Model))
                    {
                        continue;
                    }

                    if (ammo.Archetype != null)
                    {
                        continue;
                    }

                    yield return ammo.Model;
                }
                
                foreach (GameWeaponComponent component in _weaponComponents)
                {
                    if (String.IsNullOrEmpty(component.Model))
                    {
                        continue;
                    }

                    if (component.Archetype != null)
                    {
                        continue;
                    }

                    yield return component.Model;
                }
            }
        }

        /// <summary>
        /// Returns all names for components that were referenced but where not
        /// component definitions were found. This is not really used and is
        /// more for debugging purposes.
        /// </summary>
        public IEnumerable<String> UnfoundComponentDefinitions
        {
            // Yields each component name that a weapon referenced but that has a null value in its
            // Components pairs. ParseWeaponInfo passes a null component to AddComponent whenever
            // no parsed component had exactly that name.
            get
            {
                if (_weapons != null)
                {
                    foreach (GameWeapon weapon in _weapons)
                    {
                        foreach (var pair in weapon.Components)
                        {
                            if (pair.Value != null)
                            {
                                continue;
                            }

                            yield return pair.Key;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all weapon archetype definitions that didn't have any
        /// references in the weapons metadata. This indicates possible missing
        /// components in the metadata.
        /// </summary>
        public IEnumerable<GameWeaponArchetype> UnreferencedArchetypeDefinitions
        {
            // Deferred LINQ filter: archetypes with ReferenceCount of zero. This class never
            // writes ReferenceCount itself, so the count reflects whatever the model types record
            // when they are linked.
            get
            {
                return (this._weaponArchetypes.Where(a => a.ReferenceCount == 0));
            }
        }

        /// <summary>
        /// Gets all weapon ammo definitions that didn't have any references
        /// in the weapon metadata. This indicates possible missing components
        /// in the metadata.
        /// </summary>
        public IEnumerable<GameWeaponAmmo> UnreferencedAmmoDefinitions
        {
            // Deferred filter over the ammo list, which ParseWeaponsMetadata fills only when the
            // weapons file exists.
            get
            {
                return (this._weaponAmmos.Where(a => a.ReferenceCount == 0));
            }
        }

        /// <summary>
        /// Gets all weapon component definitions that didn't have any
        /// references in the weapons metadata. This indicates possible missing
        /// weapon components in the metadata.
        /// </summary>
        public IEnumerable<GameWeaponComponent> UnreferencedComponentDefinitions
        {
            // Deferred filter over components whose ReferenceCount is zero.
            get
            {
                return (this._weaponComponents.Where(c => c.ReferenceCount == 0));
            }
        }

        /// <summary>
        /// Gets all weapon animation definitions that didn't have any
        /// references in the weapons metadata. This indicates possible missing
        /// weapon components or archetype references in the metadata.
        /// </summary>
        public IEnumerable<GameWeaponAnimationSet> UnreferencedAnimationDefinitions
        {
            // Deferred filter over animation sets whose ReferenceCount is zero; the list is
            // created only when the animation file exists.
            get
            {
                return (this._weaponAnimations.Where(a => a.ReferenceCount == 0));
            }
        }
        #endregion // Properties


        /// <summary>
        /// Linear search by exact, case-sensitive ordinal name comparison; returns the first weapon
        /// whose Name matches, or null if none does.
        /// </summary>
        public GameWeapon this[String name]
        {
            get
            {
                foreach (GameWeapon weapon in _weapons)
                {
                    if (String.CompareOrdinal(name, weapon.Name) == 0)
                    {
                        return weapon;
                    }
                }
                return null;
            }
        }

        #region Parsing
        /// <summary>
        /// Reads the weapons meta file in two passes over AllMembers. The first pass builds the
        /// ammo list and the second builds the weapon list. Ammo must be complete first, because
        /// ParseWeaponInfo resolves each weapon's "AmmoInfo" pointer against _weaponAmmos.
        /// </summary>
        private void ParseWeaponsMetadata(String filename, StructureDictionary structures)
        {
            MetaFile weaponMetaFile = new MetaFile(filename, structures);

            // Ammo Info
            Structure ammoInfo = structures["CAmmoInfo"];
            // Every structure tunable in the file is a candidate; only those whose member
            // definition satisfies IsA against the CAmmoInfo structure are kept.
            IEnumerable<StructureTunable> ammoTunables =
                weaponMetaFile.AllMembers.OfType<StructureTunable>();
            List<StructureTunable> ammoTunablesList = new List<StructureTunable>();
            foreach (StructureTunable tunable in ammoTunables)
            {
                StructMember member = tunable.Definition as StructMember;
                if (null != member && null != member.Definition && member.Definition.IsA(ammoInfo))
                {
                    ammoTunablesList.Add(tunable);
                }
            }
            _weaponAmmos = new List<GameWeaponAmmo>(ammoTunablesList.Count);
            for (int i = 0; i < ammoTunablesList.Count; ++i)
            {
                // For each ammo structure, "Name" and "Model" are matched case-insensitively. Any
                // other string whose name contains "Fx" (case-sensitive substring) becomes an
                // effect, e.g. a string named "TrailFx" is added but one named "trailfx" is not.
                GameWeaponAmmo ammo = new GameWeaponAmmo();
                foreach (StringTunable sTunable in ammoTunablesList[i].Values.OfType<StringTunable>())
                {
                    if (String.Compare(sTunable.Name, "Name", true) == 0)
                    {
                        ammo.Name = sTunable.Value;
                    }
                    else if (String.Compare(sTunable.Name, "Model", true) == 0)
                    {
                        ammo.Model = sTunable.Value;
                    }
                    else if (sTunable.Name.Contains("Fx"))
                    {
                        ammo.AddEffect(sTunable.Value);
                    }
                }
                if (ammo.Model != null)
                {
                    // Links the first archetype whose model equals the ammo's model ignoring case,
                    // e.g. "W_Ammo_01" matches an archetype model "w_ammo_01"; an ammo with no
                    // match keeps a null Archetype.
                    GameWeaponArchetype archetype = _weaponArchetypes.Where(a => String.Compare(a.Model, ammo.Model, true) == 0).FirstOrDefault();
                    if (archetype != null)
                    {
                        ammo.Archetype = archetype;
                    }
                }
                _weaponAmmos.Add(ammo);
            }

            // Weapon Info
            IEnumerable<StructureTunable> tunables = 
                weaponMetaFile.AllMembers.OfType<StructureTunable>();
            List<StructureTunable> tunablesList = new List<StructureTunable>();
            // Weapon definitions are selected by exact ordinal comparison of the definition's
            // DataType with "CWeaponInfo", unlike the IsA test used for ammo and components.
            foreach (StructureTunable tunable in tunables)
            {
                StructMember member = tunable.Definition as StructMember;
                if (null != member && null != member.Definition &&
                    String.CompareOrdinal(member.Definition.DataType, "CWeaponInfo") == 0)
                {
                    tunablesList.Add(tunable);
                }
            }

            _weapons = new List<GameWeapon>(tunablesList.Count);
            for (int n = 0; n < tunablesList.Count; ++n)
            {
                // The empty weapon is appended before ParseWeaponInfo runs, because that method
                // fetches it from _weapons by the same index n; list position and index must stay
                // in step.
                _weapons.Add(new GameWeapon());
                ParseWeaponInfo(n, tunablesList[n]);
            }
        }

        /// <summary>
        /// Collects every structure tunable whose definition satisfies IsA against
        /// CWeaponComponentInfo and turns each into a GameWeaponComponent with its name, model,
        /// effects and archetype.
        /// </summary>
        private void ParseComponentMetadata(String filename, StructureDictionary structures)
        {
            MetaFile weaponComponentMetaFile = new MetaFile(filename, structures);

            IEnumerable<StructureTunable> tunables =
                weaponComponentMetaFile.AllMembers.OfType<StructureTunable>();
            List<StructureTunable> tunablesList = new List<StructureTunable>();
            
            // If the structure lookup yields null, the method returns before _weaponComponents is
            // created, so the list stays null; ParseWeaponInfo copes with that by substituting an
            // empty sequence.
            Structure weaponComponentInfo = structures["CWeaponComponentInfo"];
            if (weaponComponentInfo == null)
            {
                return;
            }

            foreach (StructureTunable tunable in tunables)
            {
                StructMember member = tunable.Definition as StructMember;
                if (null != member && null != member.Definition && member.Definition.IsA(weaponComponentInfo))
                {
                    tunablesList.Add(tunable);
                }
            }

            _weaponComponents = new List<GameWeaponComponent>(tunablesList.Count);
            for (int n = 0; n < tunablesList.Count; ++n)
            {
                // Get the component name
                GameWeaponComponent component = new GameWeaponComponent();
                // Same field rules as ammo: "Name" and "Model" are matched ignoring case, and any
                // other string whose name contains "Fx" adds an effect. A later string with the
                // same name overwrites an earlier one.
                foreach (StringTunable sTunable in tunablesList[n].Values.OfType<StringTunable>())
                {
                    if (String.Compare(sTunable.Name, "Name", true) == 0)
                    {
                        component.Name = sTunable.Value;
                    }
                    else if (String.Compare(sTunable.Name, "Model", true) == 0)
                    {
                        component.Model = sTunable.Value;
                    }
                    else if (sTunable.Name.Contains("Fx"))
                    {
                        component.AddEffect(sTunable.Value);
                    }
                }
                if (component.Model != null)
                {
                    // Links the first archetype whose model matches the component's model,
                    // ignoring case.
                    GameWeaponArchetype archetype = _weaponArchetypes.Where(a => String.Compare(a.Model, component.Model, true) == 0).FirstOrDefault();
                    if (archetype != null)
                    {
                        component.Archetype = archetype;
                    }
                }

                _weaponComponents.Add(component);
            }
        }

        /// <summary>
        /// Retrieves all weapon archetypes out of the archetype meta file.
        /// </summary>
        private void ParseArchetypeMetadata(String filename, StructureDictionary structures)
        {
            // Keeps only structures whose DataType is exactly "CWeaponModelInfo::InitData" and
            // builds one archetype per structure, in file order.
            MetaFile weaponArchetypesMeta = new MetaFile(filename, structures);
            IEnumerable<StructureTunable> tunables =
                weaponArchetypesMeta.AllMembers.OfType<StructureTunable>();
            List<StructureTunable> tunablesList = new List<StructureTunable>();
            foreach (StructureTunable tunable in tunables)
            {
                StructMember member = tunable.Definition as StructMember;
                if (null != member && null != member.Definition &&
                    String.CompareOrdinal(member.Definition.DataType, "CWeaponModelInfo::InitData") == 0)
                {
                    tunablesList.Add(tunable);
                }
            }
            _weaponArchetypes = new List<GameWeaponArchetype>(tunablesList.Count);
            for (int n = 0; n < tunablesList.Count; ++n)
            {
                String model = null;
                String textureDictionary = null;
                String effectsDictionary = null;
                // "modelName", "txdName" and "ptfxAssetName" are matched ignoring case. If a name
                // repeats within one structure, the last value wins.
                foreach (StringTunable sTunable in tunablesList[n].Values.OfType<StringTunable>())
                {
                    if (String.Compare(sTunable.Name, "modelName", true) == 0)
                    {
                        model = sTunable.Value;
                    }
                    else if (String.Compare(sTunable.Name, "txdName", true) == 0)
                    {
                        textureDictionary = sTunable.Value;
                    }
                    else if (String.Compare(sTunable.Name, "ptfxAssetName", true) == 0 &&
                        sTunable.Value != "null")
                    {
                        effectsDictionary = sTunable.Value;
                    }
                }

                // Fields that never appeared remain null on the archetype; nothing is filtered
                // out, so an archetype without a model is still added.
                GameWeaponArchetype archetype = new GameWeaponArchetype();
                archetype.Model = model;
                archetype.TextureDictionaryName = textureDictionary;
                archetype.EffectsDictionaryName = effectsDictionary;
                _weaponArchetypes.Add(archetype);
            }
        }

        /// <summary>
        /// Retrieves all weapon animation definitions from the metadata file.
        /// </summary>
        /// <param name="filename">
        /// Filename to parse the weapon animation files from.
        /// </param>
        private void ParseAnimationMetadata(String filename, StructureDictionary structures)
        {
            // Every map tunable named exactly "WeaponAnimations" contributes all of its items.
            // Each item becomes one animation set named after the item's key, so two maps
            // containing the same key produce two sets with that name.
            MetaFile weaponAnimationsMeta = new MetaFile(filename, structures);

            // Find the WeaponAnimations map tunables.
            IEnumerable<MapTunable> tunables =
                weaponAnimationsMeta.AllMembers.OfType<MapTunable>();
            List<MapTunable> weaponAnimationMaps = new List<MapTunable>();
            foreach (MapTunable t in tunables)
            {
                if (String.CompareOrdinal(t.Name, "WeaponAnimations") == 0)
                {
                    weaponAnimationMaps.Add(t);
                }
            }

            // Create the weapon animation set containers
            this._weaponAnimations = new List<GameWeaponAnimationSet>(weaponAnimationMaps.Count);
            foreach (MapTunable animsTunable in weaponAnimationMaps)
            {
                foreach (MapItemTunable item in animsTunable.Items)
                {
                    GameWeaponAnimationSet set = new GameWeaponAnimationSet();
                    set.Name = item.Key;

                    // An item whose value is not a structure still produces a set, with its name
                    // but no clip sets.
                    StructureTunable st =item.Value as StructureTunable;
                    if (st != null)
                    {
                        foreach (StringTunable s in st.Values.OfType<StringTunable>())
                        {
                            // Empty clip-set values are skipped; any other string whose name
                            // contains "ClipSet" (case-sensitive) is added to the set.
                            if (String.IsNullOrEmpty(s.Value))
                                continue;

                            if (s.Name.Contains("ClipSet"))
                            {
                                set.AddClipSet(s.Value);
                            }
                        }
                    }

                    this._weaponAnimations.Add(set);
                }
            }
        }

        /// <summary>
        /// Parses a weapon given an index into the list of weapons.
        /// </summary>
        private void ParseWeaponInfo(int index, StructureTunable tunable)
        {
            // Fills the weapon already placed at this index by ParseWeaponsMetadata. It sets the
            // name and model, effects, attached components, ammo, animation sets and archetype, in
            // that order.
            GameWeapon weapon = _weapons[index];
            foreach (StringTunable sTunable in tunable.Values.OfType<StringTunable>())
            {
                // "Name" and "Model" are matched ignoring case. The name must be read here, before
                // the animation-set step below compares it.
                if (String.Compare(sTunable.Name, "Name", true) == 0)
                {
                    weapon.Name = sTunable.Value;
                }
                else if (String.Compare(sTunable.Name, "Model", true) == 0)
                {
                    weapon.Model = sTunable.Value;
                }
            }

            // Only the first child structure named "Fx" (ignoring case) is read; the break stops
            // at it. Inside it, every string whose name contains "Fx" is added as an effect.
            foreach (StructureTunable fxListTunable in tunable.Values.OfType<StructureTunable>())
            {
                if (String.Compare(fxListTunable.Name, "Fx", true) == 0)
                {
                    foreach (StringTunable fxTunable in fxListTunable.Values.OfType<StringTunable>())
                    {
                        if (fxTunable.Name.Contains("Fx"))
                        {
                            weapon.AddEffect(fxTunable.Value);
                        }
                    }
                    break;
                }
            }

            List<StructureTunable> componentTunablesList = new List<StructureTunable>();
            // Only the first array named "AttachPoints" is processed. Within each attach-point
            // structure, every array named "Components" is scanned for items whose DataType is
            // exactly "CWeaponComponentPoint::sComponent".
            foreach (ArrayTunable arrayTunable in tunable.Values.OfType<ArrayTunable>())
            {
                if (String.Compare(arrayTunable.Name, "AttachPoints", true) == 0)
                {
                    foreach (StructureTunable structureTunable in arrayTunable.Items.OfType<StructureTunable>())
                    {
                        foreach (ArrayTunable structureArrayTunable in structureTunable.Values.OfType<ArrayTunable>())
                        {
                            if (String.Compare(structureArrayTunable.Name, "Components", true) == 0)
                            {
                                foreach (StructureTunable st in structureArrayTunable.Items.OfType<StructureTunable>())
                                {
                                    StructMember member = st.Definition as StructMember;
                                    if (String.CompareOrdinal(member.Definition.DataType, "CWeaponComponentPoint::sComponent") == 0)
                                    {
                                        componentTunablesList.Add(st);
                                    }
                                }
                            }
                        }
                    }
                    break;
                }
            }
            
            foreach (StructureTunable componentTunable in componentTunablesList)
            {
                // Only the first "Name" string of each component entry is used. The lookup uses
                // ==, which is case-sensitive, unlike most other matches here. A missing component
                // list or an unmatched name passes null to AddComponent, which is what
                // UnfoundComponentDefinitions later reports.
                foreach (StringTunable child in componentTunable.Values.OfType<StringTunable>())
                {
                    if (String.Compare(child.Name, "Name", true) == 0)
                    {
                        GameWeaponComponent component = 
                            (_weaponComponents ?? Enumerable.Empty<GameWeaponComponent>()).Where(
                            c => c.Name == (child.Value)).FirstOrDefault();

                        weapon.AddComponent(child.Value, component);
                        break;
                    }
                }
            }

            // Handles only the first pointer named "AmmoInfo". The literal string "NULL" means no
            // ammo and leaves Ammo unset. Any other value is matched against ammo names ignoring
            // case, and Ammo becomes null when nothing matches.
            foreach (PointerTunable pTunable in tunable.Values.OfType<PointerTunable>())
            {
                if (String.Compare(pTunable.Name, "AmmoInfo", true) == 0)
                {
                    string ammoInfo = pTunable.Value as string;
                    if (ammoInfo == "NULL")
                        break;

                    weapon.Ammo =
                        _weaponAmmos.Where(a => String.Compare(a.Name,
                            ammoInfo, true) == 0)
                        .FirstOrDefault();
                    break;
                }
            }

            // Attaches every animation set whose name equals the weapon name under a
            // case-sensitive, culture-aware comparison, so a weapon can gain several sets; a
            // missing animation file yields none.
            foreach (GameWeaponAnimationSet animSet in this._weaponAnimations ?? Enumerable.Empty<GameWeaponAnimationSet>())
            {
                if (String.Compare(animSet.Name, weapon.Name) == 0)
                {
                    weapon.AddAnimationSet(animSet);
                }
            }

            // Archetype linking is skipped when no model was read; otherwise the first
            // case-insensitive model match is used, or null if there is none.
            if (weapon.Model != null)
            {
                weapon.Archetype =
                    _weaponArchetypes.Where(a =>
                    String.Compare(a.Model, weapon.Model, true) == 0)
                    .FirstOrDefault();
            }
        }
        #endregion // Parsing
    }

} // LORVIVIO.Model.Weapon.Game namespace
