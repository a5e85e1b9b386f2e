using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Editor.Controls.MapViewport.Annotations
{
    /// <summary>
    /// Annotations that load from and save to XML, with one Annotation child element per item.
    /// </summary>
    public class AnnotationCollection : ModelCollection<Annotation>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="AnnotationCollection"/> class.
        /// </summary>
        public AnnotationCollection()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="AnnotationCollection"/> class.
        /// </summary>
        /// <param name="undoEngineProvider">
        /// The object to use for registering undo and redo operations.
        /// </param>
        public AnnotationCollection(IUndoEngineProvider undoEngineProvider)
            : base(undoEngineProvider)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="AnnotationCollection"/> class.
        /// </summary>
        public AnnotationCollection(XElement annotationsElement, IUndoEngineProvider undoEngineProvider)
            : base(undoEngineProvider)
        {
            // Only direct children named Annotation are read; other elements are ignored. Each
            // annotation shares the collection's undo provider.
            foreach (XElement child in annotationsElement.Elements("Annotation"))
            {
                this.Add(new Annotation(child, undoEngineProvider));
            }
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Public so that new annotations can be created with the collection's own provider.
        /// </summary>
        public IUndoEngineProvider UndoEngineProvider
        {
            get { return base.UndoEngineProvider; }
        }
        #endregion // Properties

        #region Methods
        public XElement ToXElement(string name)
        {
            // The caller names the outer element; children are written as Annotation, the name the
            // XML constructor reads back.
            return new XElement(name, this.Select(item => item.ToXElement("Annotation")));
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.Annotations.AnnotationCollection {Class}
} // LORVIVIO.Editor.Controls.MapViewport.Annotations {Namespace}
