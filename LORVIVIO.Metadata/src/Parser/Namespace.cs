/*
 * Builds and searches a tree of namespaces for data type names, converting between the "::" form
 * used for display and the "__" form used for serialisation. A node with no parent is the root,
 * and its FullName is empty; every other node's FullName joins the names below the root with "::".
 * Create builds a chain of nodes for one data type and links each node after the first into the
 * previous node's Children. Find walks the tree depth-first and matches either the whole name or
 * its namespace part against FullName.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using LORVIVIO.Base;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Parser namespace object.
    /// </summary>
    public class Namespace
    {
        #region Static Variables

        /// <summary>
        /// Both separators are plain substrings, so Replace converts every "__" in a name,
        /// including one inside an identifier such as a__b, which becomes a::b.
        /// </summary>
        public static readonly String NAMESPACE_SEPARATOR_FRIENDLY = "::";
        public static readonly String NAMESPACE_SEPARATOR_SERIALISATION = "__";

        #endregion // Static Variables

        #region Properties

        /// <summary>
        /// Namespace name.
        /// </summary>
        public String Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Full namespace name.
        /// </summary>
        public String FullName
        {
            get
            {
                // Only a parentless node counts as root, so the Name "Root" never appears in any
                // FullName.
                if (null == Parent)
                {
                    return (String.Empty);
                }
                else
                {
                    String fullname = String.Empty;
                    // A child of the root sees an empty parent FullName and gets just its own
                    // Name; for example root, then rage, then Foo gives "rage" and then
                    // "rage::Foo". The value is rebuilt on each access by walking up the parents.
                    if ((null != Parent) && (String.Empty != Parent.FullName))
                        fullname = String.Format("{0}{1}{2}", Parent.FullName, NAMESPACE_SEPARATOR_FRIENDLY, Name);
                    else
                        fullname = Name;

                    return (fullname);
                }
            }
        }

        /// <summary>
        /// Parent namespace.
        /// </summary>
        public Namespace Parent
        {
            get;
            private set;
        }

        /// <summary>
        /// Serialisation Name.
        /// </summary>
        public String SerialisationName
        {
            get
            {
                // Derived from FullName, so rage::Foo becomes rage__Foo.
                return (Namespace.ConvertDataTypeToSerialisationName(this.FullName));
            }
        }

        /// <summary>
        /// Child namespaces.
        /// </summary>
        public ObservableCollection<Object> Children
        {
            // Typed as Object, so entries that are not Namespace can be held here; Find skips
            // them.
            get;
            private set;
        }

        #endregion // Properties

        #region Constructor(s)

        public Namespace()
        {
            this.Parent = null;
            // With a null Parent this node is a root, so its FullName is empty whatever its Name
            // is.
            this.Name = "Root";
            this.Children = new ObservableCollection<Object>();
        }

        public Namespace(String token, Namespace parent)
        {
            this.Parent = parent;
            // A null token throws here because Clone is called on it.
            this.Name = (token.Clone() as String);
            // The new node is not added to parent.Children here; Create links every node after the
            // first itself.
            this.Children = new ObservableCollection<Object>();
        }

        #endregion // Constructor(s)

        #region Public Methods

        /// <summary>
        /// Find a namespace given an absolute data type or Namespace.
        /// </summary>
        /// <param name="datatypeOrNamespace"></param>
        /// <returns></returns>
        public Namespace Find(String datatypeOrNamespace)
        {
            // For a bare type such as Foo the namespace part is empty, which equals the root's
            // empty FullName, so Find returns the root.
            String ns = Namespace.GetNamespaceName(datatypeOrNamespace);

            // Trying both the full string and its namespace part means rage::Foo finds the
            // rage::Foo node, and so does rage::Foo::Bar, a type inside it.
            if (datatypeOrNamespace.Equals(this.FullName) || ns.Equals(this.FullName))
                return (this);

            Namespace nsFind = null;
            foreach (Object o in this.Children)
            {
                if (!(o is Namespace))
                    continue;

                // The first match in Children order is returned, searching depth-first; null means
                // no node in this subtree matched.
                nsFind = (o as Namespace).Find(datatypeOrNamespace);
                if (null != nsFind)
                    return (nsFind);
            }
            return (null);
        }

        #endregion // Public Methods

        #region Static Methods

        /// <summary>
        /// Create new child namespaces for provided data type.
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns>Last namespace created (used to acquire definition).</returns>
        public static Namespace Create(String datatype, Namespace parent)
        {
            // Null or whitespace input is rejected: the assert stops debug builds, and the
            // exception covers the rest.
            Debug.Assert(!String.IsNullOrWhiteSpace(datatype));
            if (String.IsNullOrWhiteSpace(datatype))
                throw (new ArgumentException());

            String datatypeFriendly = ConvertDataTypeToFriendlyName(datatype);
            // RemoveEmptyEntries drops empty segments, so "a::::b" yields just "a" and "b".
            String[] namespaces = datatypeFriendly.Split(new String[] { NAMESPACE_SEPARATOR_FRIENDLY }, StringSplitOptions.RemoveEmptyEntries);
            Debug.Assert(namespaces.Length > 0);

            // The first node is given parent as its Parent but is not added to parent.Children;
            // only the later nodes are linked into their predecessor's Children.
            Namespace first = new Namespace(namespaces[0], parent);
            Namespace prev = first;
            Namespace current = first;
            for (int n = 1; n < namespaces.Length; ++n)
            {
                current = new Namespace(namespaces[n], prev);
                prev.Children.Add(current);
                prev = current;
            }

            // Returns the deepest node: rage__Foo__Bar builds rage, Foo and Bar and returns Bar,
            // while a single token returns that one node.
            return (current);
        }

        /// <summary>
        /// Convert datatype from serialisation to friendly name format.
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns></returns>
        public static String ConvertDataTypeToFriendlyName(String datatype)
        {
            // Leading separators are stripped in a loop, so __rage__Foo and ::::rage::Foo both
            // become rage::Foo.
            String datatypeFriendly = datatype.Replace(NAMESPACE_SEPARATOR_SERIALISATION, NAMESPACE_SEPARATOR_FRIENDLY);
            while (datatypeFriendly.StartsWith(NAMESPACE_SEPARATOR_FRIENDLY))
                datatypeFriendly = datatypeFriendly.Remove(0, NAMESPACE_SEPARATOR_FRIENDLY.Length);
            return (datatypeFriendly);
        }

        /// <summary>
        /// Convert datatype from friendly name to serialisation format.
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns></returns>
        public static String ConvertDataTypeToSerialisationName(String datatype)
        {
            // Only "::" is replaced, so a name already in serialisation form comes back unchanged.
            return (datatype.Replace(NAMESPACE_SEPARATOR_FRIENDLY, NAMESPACE_SEPARATOR_SERIALISATION));
        }

        /// <summary>
        /// Return just the short serialisation name part, e.g. CutsceneHairOverrides
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns></returns>
        public static String GetShortName(String datatype)
        {
            String datatypeFriendly = ConvertDataTypeToFriendlyName(datatype);
            String[] namespaces = datatypeFriendly.Split(new String[] { NAMESPACE_SEPARATOR_FRIENDLY }, StringSplitOptions.RemoveEmptyEntries);
            Debug.Assert(namespaces.Length > 0);
            // Takes the last segment, so rage__Foo__Bar gives Bar, and a name with no separator
            // comes back as it is once leading separators are stripped.
            return (namespaces[namespaces.Length - 1]);
        }

        /// <summary>
        /// Return just the namespace part, e.g. for rage::CutsceneTaskAttrs the namespace is "rage::"
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns></returns>
        public static String GetNamespaceName(String datatype)
        {
            String ns = ConvertDataTypeToFriendlyName(datatype);
            String[] namespaces = ns.Split(new String[] { NAMESPACE_SEPARATOR_FRIENDLY }, StringSplitOptions.RemoveEmptyEntries);
            Debug.Assert(namespaces.Length > 0);
            ns = String.Empty;
            // Joins every segment except the last, putting the separator only between segments:
            // rage::Foo::Bar gives rage::Foo, rage::CutsceneTaskAttrs gives rage with no trailing
            // separator, and a single segment gives an empty string.
            for (Int32 i=0; i < namespaces.Length-1; ++i)
            {
                if (i == namespaces.Length-2)
                {
                    ns += namespaces[i];
                }
                else
                {
                    ns += String.Format("{0}{1}", namespaces[i], NAMESPACE_SEPARATOR_FRIENDLY);
                }
            }
            return (ns);
        }

        #endregion // Static Methods
    } // Namespace

} // LORVIVIO.Metadata.Parser namespace
