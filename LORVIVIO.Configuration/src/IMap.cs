namespace LORVIVIO.Configuration
{
    using System;
    using System.Windows;

    /// <summary>
    /// 
    /// </summary>
    public interface IMap
    {
        /// <summary>
        /// Gets the description for this map.
        /// </summary>
        String Description { get; }

        /// <summary>
        /// Gets the source for the image to use when showing the map.
        /// </summary>
        string ImageSource { get; }

        /// <summary>
        /// Gets the maximum bounds for this map.
        /// </summary>
        Point MaxBounds { get; }

        /// <summary>
        /// Gets the minimum bounds for this map.
        /// </summary>
        Point MinBounds { get; }

        /// <summary>
        /// Gets the name of this map.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Gets the source for the thumbnail image to use when allow the user to choice.
        /// </summary>
        string ThumbnailSource { get; }
    } // IMap 
} // LORVIVIO.Configuration
