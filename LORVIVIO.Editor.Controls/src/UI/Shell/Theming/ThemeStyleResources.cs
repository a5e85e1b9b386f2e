/*
 * Loads a ResourceDictionary from a URI and keeps every implicit Style in it, meaning a Style
 * stored under a Type key. It searches merged dictionaries recursively. The result is an array of
 * ThemeStyleResource keyed by each style's TargetType. The parameterless constructor gives an
 * empty set.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    public class ThemeStyleResources
    {
        private readonly ThemeStyleResource[] _resources;

        public ThemeStyleResources()
        {
            _resources = Array.Empty<ThemeStyleResource>();
        }
        
        public ThemeStyleResources(Uri source)
        {
            _resources = Load(source);
        }

        public int Count => _resources.Length;

        /// <summary>
        /// Gets the style resource at the specified index.
        /// </summary>
        /// <param name="index">The index of the resource.</param>
        public ThemeStyleResource this[int index] => _resources[index];
        
        private static void CollectStyles(
            ResourceDictionary dictionary,
            Dictionary<Type, Style> resources)
        {
            // Merged dictionaries are walked before this dictionary's own entries, so own entries
            // replace merged ones for the same Type. For example, a merged Button style A and an
            // own Button style B leave B. Among merged dictionaries, a later one wins.
            foreach (ResourceDictionary subDictionary in dictionary.MergedDictionaries)
            {
                CollectStyles(subDictionary, resources);
            }

            foreach (System.Collections.DictionaryEntry entry in dictionary)
            {
                // Styles stored under string or other non-Type keys are skipped.
                if (entry.Value is Style style && entry.Key is Type systemType)
                {
                    resources[systemType] = style;
                }
            }
        }

        private static DependencyObjectType CreateKey(Style style)
        {
            // The key comes from the style's TargetType, not from the dictionary key it was stored
            // under. FromSystemType throws for a type that does not derive from DependencyObject.
            return DependencyObjectType.FromSystemType(style.TargetType);
        }

        private static ThemeStyleResource[] CreateResources(
            Dictionary<Type, Style> loadedStyles)
        {
            // One slot per distinct Type. The order follows the Dictionary's enumeration.
            var resources = new ThemeStyleResource[loadedStyles.Count];

            int index = 0;
            foreach (Style style in loadedStyles.Values)
            {
                resources[index++] = new ThemeStyleResource(CreateKey(style), style);
            }

            return resources;
        }

        private static ThemeStyleResource[] Load(Uri source)
        {
            var dictionary = new ResourceDictionary();
            // Setting Source loads the dictionary at once, so load errors propagate out of the
            // constructor.
            dictionary.Source = source;
            
            var loadedStyles = new Dictionary<Type, Style>();
            CollectStyles(dictionary, loadedStyles);
            
            return CreateResources(loadedStyles);
        }
    }
}
