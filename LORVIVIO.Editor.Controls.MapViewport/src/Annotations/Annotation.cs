using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using LORVIVIO.Editor;
using LORVIVIO.Editor.Model;

namespace LORVIVIO.Editor.Controls.MapViewport.Annotations
{
    /// <summary>
    /// A note placed on the map at a position, holding the comments users add to it.
    /// </summary>
    public class Annotation : UndoablePropertyChangedBase
    {
        #region Fields
        /// <summary>
        /// Private field for the <see cref="Comments"/> property.
        /// </summary>
        private readonly ModelCollection<AnnotationComment> _comments;

        /// <summary>
        /// Private field for the <see cref="Position"/> property.
        /// </summary>
        private Point _position;

        /// <summary>
        /// The object new comments register their undo and redo operations with.
        /// </summary>
        private readonly IUndoEngineProvider _undoEngineProvider;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="Annotation"/> class at the given map
        /// position, with no comments.
        /// </summary>
        public Annotation(Point position, IUndoEngineProvider undoEngineProvider)
            : base(undoEngineProvider)
        {
            this._position = position;
            this._undoEngineProvider = undoEngineProvider;
            this._comments = new ModelCollection<AnnotationComment>(undoEngineProvider);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Annotation"/> class from the element
        /// <see cref="ToXElement"/> writes: X, Y and a Comments element of Comment children.
        /// </summary>
        public Annotation(XElement elem, IUndoEngineProvider undoEngineProvider)
            : base(undoEngineProvider)
        {
            double x = Double.Parse(elem.Element("X").Value, CultureInfo.InvariantCulture);
            double y = Double.Parse(elem.Element("Y").Value, CultureInfo.InvariantCulture);
            this._position = new Point(x, y);
            this._undoEngineProvider = undoEngineProvider;

            XElement commentsElement = elem.Element("Comments");
            this._comments = new ModelCollection<AnnotationComment>(undoEngineProvider);
            if (commentsElement != null)
            {
                foreach (XElement child in commentsElement.Elements("Comment"))
                {
                    this._comments.Add(new AnnotationComment(child, undoEngineProvider));
                }
            }
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the comments added to this annotation, oldest first.
        /// </summary>
        public ModelCollection<AnnotationComment> Comments
        {
            get { return this._comments; }
        }

        /// <summary>
        /// Gets or sets the position of the annotation in map units; a change is undoable.
        /// </summary>
        public Point Position
        {
            get { return this._position; }
            set { this.SetUndoableProperty(ref this._position, value, "Position"); }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Adds a comment with the given message by the current user.
        /// </summary>
        public void AddComment(string message)
        {
            this._comments.Add(new AnnotationComment(message, this._undoEngineProvider));
        }

        /// <summary>
        /// Removes the given comment.
        /// </summary>
        public void RemoveComment(AnnotationComment comment)
        {
            this._comments.Remove(comment);
        }

        /// <summary>
        /// Writes the annotation to an element of the given name.
        /// </summary>
        public XElement ToXElement(string name)
        {
            return new XElement(name,
                new XElement("X", this._position.X.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("Y", this._position.Y.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("Comments", this._comments.Select(item => item.ToXElement("Comment"))));
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.Annotations.Annotation {Class}
} // LORVIVIO.Editor.Controls.MapViewport.Annotations {Namespace}
