/*
 * Describes one overlay type by its id, name, category and description, and builds overlays of
 * that type on request. CreateOverlay uses reflection to find a constructor on T that takes an
 * OverlayCreationArgs, so a T without one still compiles and fails only when an overlay is
 * created.
 */
using System;

namespace LORVIVIO.MapViewer.Overlays
{
    /// <summary>
    /// The description of an overlay type whose constructor takes the creation arguments.
    /// </summary>
    public abstract class OverlayDescription<T> : IOverlayDescription where T : Overlay
    {
        #region Constructor
        /// <summary>
        /// The values are stored as given, without checks, and nothing else in the class changes
        /// them.
        /// </summary>
        protected OverlayDescription(Guid id, string name, string category, string description)
        {
            this.Id = id;
            this.Name = name;
            this.Category = category;
            this.Description = description;
        }
        #endregion // Constructor

        #region Properties
        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public string Category { get; private set; }

        public string Description { get; private set; }
        #endregion // Properties

        #region Methods
        public Overlay CreateOverlay(OverlayCreationArgs creationArgs)
        {
            return (T)Activator.CreateInstance(typeof(T), creationArgs);
        }
        #endregion // Methods
    } // LORVIVIO.MapViewer.Overlays.OverlayDescription{T} {Class}
} // LORVIVIO.MapViewer.Overlays {Namespace}
