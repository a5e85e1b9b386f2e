using System.Collections.Generic;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Holds the variants of one icon and chooses between them by theme and size.
    /// </summary>
    public class IconResourceGroup
    {
        /// <summary>
        ///   The list of resources that make up this icon group.
        /// </summary>
        private readonly List<IconResource> _resources;

        /// <summary>
        ///   Initialises a new instance of the <see cref="IconResourceGroup" /> class.
        /// </summary>
        public IconResourceGroup()
        {
            // The group starts empty; selecting from it yields null.
            _resources = new List<IconResource>();
        }

        /// <summary>
        ///   Initialises a new instance of the <see cref="IconResourceGroup" /> class.
        /// </summary>
        /// <param name="resources">
        ///   A array containing the resources that are to make up this icon group.
        /// </param>
        public IconResourceGroup(IconResource[] resources)
        {
            // The array is copied into the list, so later changes to the caller's array have no
            // effect on the group.
            _resources = new List<IconResource>(resources);
        }

        public IconResource GetResource(BaseTheme theme, int size)
        {
            // The theme narrows the candidates first; size is chosen only among them.
            return
                GetResource(GetThemedIdentifiers(theme), size);
        }

        private static IconResource GetResource(
            IconResource[] resources,
            int size)
        {
            // Resources without a set size report zero, and any vector resource wins unless some
            // resource matches the size exactly.
            return resources.GetOptimalForSize(
                size,
                f => f.OptimizedSize,
                f => f.IsVectorResource);
        }

        private IconResource[] GetThemedIdentifiers(BaseTheme theme)
        {
            List<IconResource> matchingIdentifiers = new List<IconResource>();
            foreach (IconResource identifier in _resources)
            {
                if (identifier.OptimizedForTheme && identifier.OptimizedTheme == theme)
                {
                    matchingIdentifiers.Add(identifier);
                }
            }

            // If no resource targets the theme, all resources are candidates, including those made
            // for other themes.
            if (matchingIdentifiers.Count > 0)
            {
                return matchingIdentifiers.ToArray();
            }

            return _resources.ToArray();
        }
    }
}
