/*
 * Searches and names nodes in a tree of tunables, where arrays hold child tunables by position and
 * structures hold them by string key. The two FindFirst methods call each other, so a search
 * started at either kind of node walks down through nested arrays and structures depth-first and
 * stops at the first hit, while FindAllStucturesNamed collects every match instead. The two path
 * methods go the other way. They climb ParentModel links from a node until a parent is not an
 * ITunable, and build a slash-separated path from what they meet on the way.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.Metadata.Data;

namespace LORVIVIO.Metadata.Util
{

    /// <summary>
    /// 
    /// </summary>
    public static class Tunable
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="tunableArray"></param>
        /// <returns></returns>
        public static ITunable FindFirstArrayNamed(string name, ITunableArray tunableArray)
        {
            // An array matches on its own Name, and it is tested before any child, so a matching
            // outer array wins over matching descendants.
            if (tunableArray.Name == name)
                return tunableArray;

            // Children are searched in index order, each one fully before the next; children that
            // are neither arrays nor structures are skipped and their names are never compared.
            foreach (ITunable child in tunableArray)
            {
                ITunable found = null;
                if (child is ITunableArray)
                    found = FindFirstArrayNamed(name, (child as ITunableArray));
                else if (child is ITunableStructure)
                    found = FindFirstStuctureNamed(name, (child as ITunableStructure));
                // The first non-null result ends the loop, so later siblings are not searched.
                if (found != null)
                    return found;
            }

            // Reached when neither this array nor anything beneath it matches, which includes an
            // empty array.
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="tunableStructure"></param>
        public static ITunable FindFirstStuctureNamed(string name, ITunableStructure tunableStructure)
        {
            ITunable result = null;

            // Unlike the array search, a structure matches by the key of one of its members, not
            // by its own Name, and a direct member is preferred over any deeper match.
            if (tunableStructure.ContainsKey(name))
            {
                return tunableStructure[name];
            }
            else
            {
                foreach (KeyValuePair<String, ITunable> kvp in tunableStructure)
                {
                    // Once a match is found the remaining members are skipped without searching,
                    // which keeps the first hit in enumeration order.
                    if (result != null)
                        continue;

                    // Only structure and array members are descended into; other members are
                    // leaves whose keys were already covered by the direct lookup above.
                    if (kvp.Value is ITunableStructure)
                        result = FindFirstStuctureNamed(name, (kvp.Value as ITunableStructure));
                    else if (kvp.Value is ITunableArray)
                        result = FindFirstArrayNamed(name, (kvp.Value as ITunableArray));
                }
            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="td"></param>
        /// <returns></returns>
        public static List<ITunableStructure> FindAllStucturesNamed(string name, ITunableStructure td)
        {
            // Collects every structure stored under the key name anywhere below td; td itself is
            // never tested.
            List<ITunableStructure> result = new List<ITunableStructure>();

            foreach (KeyValuePair<String, ITunable> kvp in td)
            {
                // A matching structure is added without searching inside it, so a structure of the
                // same name nested within a match is not collected.
                if (kvp.Value is ITunableStructure)
                {
                    // Structures
                    if (kvp.Key == name)
                        result.Add(kvp.Value as ITunableStructure);
                    else
                        result.AddRange(FindAllStucturesNamed(name, kvp.Value as ITunableStructure));
                }
                else if (kvp.Value is ITunableArray)
                {
                    //Check to see if the array contains any structure tunables
                    foreach (ITunable arrayChild in (kvp.Value as ITunableArray))
                    {
                        // When the array's own key equals name, every structure element is added,
                        // so a member "wheels" holding three structures yields all three;
                        // otherwise each structure element is searched in turn, and non-structure
                        // elements, nested arrays included, are skipped.
                        if (arrayChild is ITunableStructure)
                        {
                            // Structures
                            if (kvp.Key == name)
                                result.Add(arrayChild as ITunableStructure);
                            else
                                result.AddRange(FindAllStucturesNamed(name, arrayChild as ITunableStructure));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the path of the tunable and all of its parents
        /// </summary>
        /// <param name="tunable"></param>
        /// <returns></returns>
        public static String GetPath(ITunable tunable)
        {
            // The path starts with the node's own name and grows leftwards; for leaf "c" under "b"
            // under root "a", the loop yields "b/c" and then "a/b/c".
            String result = tunable.Name;

            // Move up through the parents, storing the full path as we go                                
            ITunable parent = tunable.ParentModel as ITunable;
            // The walk ends at the first ParentModel that is null or not an ITunable, so that
            // object's name is not part of the path.
            while (parent != null)
            {
                result = parent.Name + "/" + result;

                parent = parent.ParentModel as ITunable;
            }

            return result;
        }

        /// <summary>
        /// Gets the full path of this tunable.  Include the array indices or the
        ///  map key in the path.
        /// </summary>
        /// <returns></returns>
        public static string GetFullPath(ITunable tunable)
        {
            // Unlike GetPath, array parents contribute their element index and map parents the
            // item key, while pointer, structure and map-item parents contribute nothing at all.
            string result = tunable.Name;
            // currentTunable trails one step behind parent so each level can find which of its
            // children the walk came from.
            ITunable currentTunable = tunable;

            ITunable parent = tunable.ParentModel as ITunable;
            while (parent != null)
            {
                ArrayTunable parentArray = parent as ArrayTunable;
                if (parentArray != null)
                {
                    // The child is located by comparing each element with ==, and the index is
                    // inserted only when one matches; element "item" at index 2 of array "list"
                    // gives "list/2/item".
                    for (int i = 0; i < parentArray.Length; i++)
                    {
                        if (parentArray[i] == currentTunable)
                        {
                            result = parent.Name + "/" + i + "/" + result;
                            break;
                        }
                    }
                }
                else
                {
                    MapTunable parentMap = parent as MapTunable;
                    if (parentMap != null)
                    {
                        // Items are compared with the map-item node reached on the previous step;
                        // leaf "v" inside the item with key "k" of map "m" gives "m/k/v", since
                        // the map-item level itself adds nothing.
                        foreach (MapItemTunable item in parentMap.Items)
                        {
                            if (item == currentTunable)
                            {
                                result = parent.Name + "/" + item.Key + "/" + result;
                                break;
                            }
                        }
                    }
                    else if (!(parent is PointerTunable) &&
                        !(parent is StructureTunable) &&
                        !(parent is MapItemTunable))
                    {
                        // Any other kind of tunable parent adds just its name, as in GetPath.
                        result = parent.Name + "/" + result;
                    }
                }

                // Advancing both together keeps currentTunable the direct child of the next parent
                // examined, which the index and key lookups depend on.
                currentTunable = parent;
                parent = parent.ParentModel as ITunable;
            }

            return result;
        }
    } // Tunable
} // LORVIVIO.Metadata.Util
