using System;
using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents a class that contains a collection of colour resources that are be used when
    /// generating a colour/brush for a specific property in an object.
    /// </summary>
    public class ColourResources
    {
        #region Fields

        /// <summary>
        /// The internal private collection of colour resources owned by this instance.
        /// </summary>
        private readonly ColourResource[] _resources;
        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="ColourResources"/> class.
        /// </summary>
        /// <param name="source">
        /// The relative path to the file containing all the resources.
        /// </param>
        public ColourResources(Uri source)
            : this(source, core: false)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ColourResources"/> class.
        /// </summary>
        /// <param name="source">
        /// The relative path to the file containing all the resources.
        /// </param>
        /// <param name="core">
        /// A value indicating whether the source is define the core resource required by the code;
        /// therefore there are no fall back options if the resource doesn't exist.
        /// </param>
        internal ColourResources(Uri source, bool core)
        {
            // There is one slot per enum value, indexed by the id's numeric value, so
            // ThemeResourceId values must run contiguously from 0.
            int count = Enum.GetValues(typeof(ThemeResourceId)).Length;
            _resources = new ColourResource[count];
            this.Load(source, core);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ColourResources"/> class.
        /// </summary>
        /// <param name="other">
        /// The colour resources object whose values we want to clone.
        /// </param>
        private ColourResources(ColourResources other)
        {
            int count = other._resources.Length;
            _resources = new ColourResource[count];
            // Only references are copied, so the clone shares the same ColourResource instances as
            // the original.
            Array.Copy(other._resources, _resources, count);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of resources being stored in this instance.
        /// </summary>
        public int Count
        {
            get { return _resources.Length; }
        }

        /// <summary>
        /// Gets the colour resource defined for the theme resource id with the specified value;
        /// null when none is defined.
        /// </summary>
        /// <param name="index">The numeric value of the theme resource id.</param>
        public ColourResource this[int index]
        {
            get { return _resources[index]; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Clones the values set in the current instance and returns a new object.
        /// </summary>
        /// <returns>
        /// A new instance of the <see cref="ColourResources"/> class with all the same resource
        /// values as this instance.
        /// </returns>
        public ColourResources Clone()
        {
            return new ColourResources(this);
        }

        /// <summary>
        /// Overrides the resource values with values from the specified source.
        /// </summary>
        /// <param name="source">
        /// The source whose values we want to override our values with.
        /// </param>
        public void OverrideResources(ColourResources source)
        {
            // The source must have at least as many slots as this instance. Null slots in the
            // source keep the existing value.
            for (int i = 0; i < _resources.Length; i++)
            {
                if (source._resources[i] != null)
                {
                    _resources[i] = source._resources[i];
                }
            }
        }

        /// <summary>
        /// Loads all the resources in the specified file.
        /// </summary>
        /// <param name="source">
        /// The relative path to the file containing all the resources.
        /// </param>
        /// <param name="core">
        /// A value indicating whether to set the resource to black.
        /// </param>
        private void Load(Uri source, bool core)
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            // Setting Source loads the dictionary at this point, so load failures surface from the
            // constructor.
            dictionary.Source = source;
            this.Load(dictionary, core);
        }

        /// <summary>
        /// Loads all the resources in the specified dictionary.
        /// </summary>
        /// <param name="dictionary">
        /// The dictionary whose resources we want to load for this instance.
        /// </param>
        /// <param name="core">
        /// A value indicating whether to set the resource to black.
        /// </param>
        private void Load(ResourceDictionary dictionary, bool core)
        {
            for (int i = 0; i < _resources.Length; i++)
            {
                this.LoadValue((ThemeResourceId)(ushort)i, dictionary, core);
            }
        }

        /// <summary>
        /// Loads a single resource from the specified dictionary using the supplied id.
        /// </summary>
        /// <param name="id">
        /// The id to use to look up the resource in the dictionary.
        /// </param>
        /// <param name="dictionary">
        /// The dictionary whose resources we want to load for this instance.
        /// </param>
        /// <param name="core">
        /// Indicates whether the function is being used to load core resources only.
        /// </param>
        private void LoadValue(ThemeResourceId id, ResourceDictionary dictionary, bool core)
        {
            // Keys are matched against the ThemeResourceId value itself, not its name as a string.
            if (dictionary.Contains(id))
            {
                // An entry under this id that is not a ColourResource is treated as absent.
                if (dictionary[id] is ColourResource resource)
                {
                    _resources[(ushort)id] = resource;
                    return;
                }
            }

            // Core sets fill every missing id with black. Non-core sets leave the slot null, so
            // OverrideResources keeps the base value for that id.
            if (core)
            {
                _resources[(ushort)id] = new SolidColourResource { Colour = Colors.Black };
            }
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Media
