/*
 * Uses MEF to collect overlay descriptions. The constructor catalogues the matching assemblies in
 * the program's base directory, builds a container over them and composes this object. Composition
 * fills OverlayDescriptions with every exported IOverlayDescription. Dispose releases the
 * container and then the catalog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace LORVIVIO.MapViewer.Overlays
{
    /// <summary>
    /// Gathers the overlay descriptions that the overlay plug-ins beside the program
    /// (LORVIVIO.MapViewer.Overlays.*.dll) export.
    /// </summary>
    public class OverlayComposer : IDisposable
    {
        #region Fields
        private readonly DirectoryCatalog _catalog;

        private readonly CompositionContainer _container;
        #endregion // Fields

        #region Constructor
        public OverlayComposer()
        {
            _catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.MapViewer.Overlays.*.dll");
            _container = new CompositionContainer(_catalog);
            // The import is satisfied here, so OverlayDescriptions is filled before the
            // constructor returns. With no matching plug-ins it is an empty sequence rather than
            // null.
            _container.ComposeParts(this);
        }
        #endregion // Constructor

        #region Properties
        [ImportMany(typeof(IOverlayDescription))]
        public IEnumerable<IOverlayDescription> OverlayDescriptions { get; private set; }
        #endregion // Properties

        #region Methods
        public void Dispose()
        {
            // The container is disposed before the catalog it was built from.
            _container.Dispose();
            _catalog.Dispose();
        }
        #endregion // Methods
    } // LORVIVIO.MapViewer.Overlays.OverlayComposer {Class}
} // LORVIVIO.MapViewer.Overlays {Namespace}
