/*
 * Converts docking layouts to XML elements and back. Two private registries do the work:
 * LayoutConverter handles the top-level CurrentLayout and UserLayout, and LayoutItemConverter
 * handles every node of the layout tree. Each registry picks a converter by the element's local
 * name when reading, compared case-insensitively, and by the object's exact runtime type when
 * writing. A BaseConverter<T> in each registry creates or casts the element, so the concrete
 * converters only map attributes and children. Nested items recurse through CreateLayoutItem and
 * CreateXml, and floating windows sit under a FloatingLayouts child. An element name or type with
 * no converter yields null, and that part is left out of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents the factory class containing the implementation for transforming a collection
    /// of layouts to and from xml.
    /// </summary>
    public static class LayoutXmlFactory
    {
        #region Methods
        /// <summary>
        /// Create an instance of a layout stored in the specified element.
        /// </summary>
        /// <param name="element">
        /// The element where the layout is stored.
        /// </param>
        /// <returns>
        /// A new layout instance that can be used.
        /// </returns>
        public static LayoutBase CreateLayout(XElement element)
        {
            // Returns null when the root element's local name is neither CurrentLayout nor
            // UserLayout. An element named "currentlayout" still matches, because names are
            // compared case-insensitively.
            return LayoutConverter.CreateLayout(element);
        }

        /// <summary>
        /// Transforms the specified layout to its xml representation.
        /// </summary>
        /// <param name="layout">
        /// The layout to create the xml representation of.
        /// </param>
        /// <returns>
        /// An element representing the layout.
        /// </returns>
        public static XElement ToXml(LayoutBase layout)
        {
            // The converter is chosen by exact runtime type, so only CurrentLayout and UserLayout
            // instances produce XML. A ResolvedLayout returned by LayoutBase.Resolve matches
            // neither type, and for it this returns null.
            return LayoutConverter.CreateXml(layout);
        }
        #endregion Methods

        #region Helper Classes
        /// <summary>
        /// Dispatcher for whole layouts. It holds one converter per supported layout type and
        /// routes each call to the first converter that claims the element name or the runtime
        /// type.
        /// </summary>
        private abstract class LayoutConverter
        {
            #region Fields
            /// <summary>
            /// Filled once by the static constructor and only read afterwards. The lookups return
            /// the first match, so the order of entries decides which converter wins if two ever
            /// claim the same name or type.
            /// </summary>
            private static readonly LayoutConverter[] Converters;
            #endregion Fields

            #region Constructors
            static LayoutConverter()
            {
                Converters = new LayoutConverter[]
                {
                    new CurrentLayoutConverter(),
                    new UserLayoutConverter()
                };
            }
            #endregion Constructors

            #region Methods
            public static LayoutBase CreateLayout(XElement element)
            {
                // The null-conditional call turns an unknown element name into a null layout
                // rather than an exception.
                return GetConverter(element.Name.LocalName)?.FromXml(element);
            }

            public static XElement CreateXml(LayoutBase layout)
            {
                // A layout type with no converter gives null here, which ToXml passes back to its
                // caller unchanged.
                return GetConverter(layout)?.ToXml(layout);
            }

            private static LayoutConverter GetConverter(string name)
            {
                return Converters.FirstOrDefault(c => c.IsCompatible(name));
            }

            private static LayoutConverter GetConverter(LayoutBase layout)
            {
                return Converters.FirstOrDefault(c => c.IsCompatible(layout.GetType()));
            }

            protected abstract LayoutBase FromXml(XElement element);

            protected abstract bool IsCompatible(string name);

            protected abstract bool IsCompatible(Type type);

            protected abstract XElement ToXml(LayoutBase layout);
            #endregion Methods

            #region Helper Classes
            /// <summary>
            /// Shared plumbing for the layout converters. T ties the element name given to the
            /// constructor to the one runtime type the converter accepts, so the casts in FromXml
            /// and ToXml line up with what GetConverter selected.
            /// </summary>
            private abstract class BaseConverter<T> : LayoutConverter
                where T : LayoutBase
            {
                #region Fields
                private readonly string _elementName;
                #endregion Fields

                #region Constructors
                protected BaseConverter(string elementName)
                {
                    _elementName = elementName;
                }
                #endregion Constructors

                #region Methods
                protected sealed override LayoutBase FromXml(XElement element)
                {
                    // The subclass returns the concrete layout type, and it is widened here to
                    // LayoutBase for the non-generic dispatcher.
                    return (LayoutBase)FromXmlOverride(element);
                }

                protected sealed override bool IsCompatible(string name)
                {
                    // StringComparison.OrdinalIgnoreCase makes reading tolerant of casing, while
                    // writing always uses _elementName exactly as it was given.
                    return string.Equals(name, _elementName, StringComparison.OrdinalIgnoreCase);
                }

                protected sealed override bool IsCompatible(Type type)
                {
                    // An exact comparison that ignores inheritance: a type derived from T is not
                    // compatible with this converter.
                    return type == typeof(T);
                }

                protected sealed override XElement ToXml(LayoutBase layout)
                {
                    XElement element = new XElement(_elementName);
                    // The cast cannot fail through normal dispatch, because GetConverter only
                    // picks this converter when the runtime type equals T. The override adds
                    // attributes and children to the element that was just created.
                    this.ToXmlOverride((T)layout, element);
                    return element;
                }

                protected abstract T FromXmlOverride(XElement element);

                protected abstract void ToXmlOverride(T layout, XElement element);
                #endregion Methods
            }

            /// <summary>
            /// Reads and writes the CurrentLayout element. It has no attributes of its own: just an
            /// optional root item and an optional FloatingLayouts child.
            /// </summary>
            private class CurrentLayoutConverter : LayoutConverter.BaseConverter<CurrentLayout>
            {
                #region Constructors
                public CurrentLayoutConverter()
                    : base("CurrentLayout")
                {
                }
                #endregion Constructors

                #region Methods
                protected override CurrentLayout FromXmlOverride(XElement element)
                {
                    // The first child element is taken as the root item. When the layout was
                    // written with a null root, the first child may be FloatingLayouts; no item
                    // converter has that name, so Root reads back as null.
                    XElement rootElement = element.Elements().FirstOrDefault();
                    return new CurrentLayout()
                    {
                        Root = LayoutItemConverter.CreateLayoutItem(rootElement),
                        Floating = FloatingLayoutConverter.Create(element, "FloatingLayouts"),
                    };
                }

                protected override void ToXmlOverride(CurrentLayout layout, XElement element)
                {
                    // The root is written before the floating layouts, which keeps it as the first
                    // child element that FromXmlOverride expects.
                    if (layout.Root != null)
                    {
                        element.Add(LayoutItemConverter.CreateXml(layout.Root));
                    }

                    // A null floating array is written like an empty one.
                    if (layout.Floating != null && layout.Floating.Length > 0)
                    {
                        // Create returns null when none of the floating layouts has a root, so in
                        // that case no empty FloatingLayouts element is added.
                        XElement floatingLayouts = FloatingLayoutConverter.Create(layout.Floating, "FloatingLayouts");
                        if (floatingLayouts != null)
                        {
                            element.Add(floatingLayouts);
                        }
                    }
                }
                #endregion Methods
            }

            /// <summary>
            /// Maps the array of floating windows to a container element and back. Each window
            /// becomes a FloatingLayout element carrying its bounds as attributes and its root item
            /// as the first child.
            /// </summary>
            private static class FloatingLayoutConverter
            {
                #region Fields
                private const string ElementName = "FloatingLayout";
                #endregion Fields

                #region Methods
                public static FloatingLayout[] Create(XElement element, XName name)
                {
                    // Only the first child with the given name is used. Any later FloatingLayouts
                    // elements are ignored.
                    XElement subElement = element?.Elements(name)?.FirstOrDefault();
                    if (subElement == null)
                    {
                        // A missing container gives an empty array rather than null, so callers
                        // can iterate the result without a null check.
                        return Array.Empty<FloatingLayout>();
                    }

                    List<FloatingLayout> layouts = new List<FloatingLayout>();
                    // Every child becomes a FloatingLayout whatever its element name, and a child
                    // without any item gets a null Root.
                    foreach (XElement child in subElement.Elements())
                    {
                        layouts.Add(FloatingLayoutConverter.CreateLayout(child));
                    }

                    return layouts.ToArray();
                }

                public static XElement Create(FloatingLayout[] layouts, XName name)
                {
                    XElement subElement = new XElement(name);
                    bool hasChildren = false;
                    // Windows with a null Root are skipped. For example, two layouts where only
                    // the first has a root produce a container with a single FloatingLayout child.
                    foreach (FloatingLayout layout in layouts)
                    {
                        if (layout.Root != null)
                        {
                            hasChildren = true;
                            subElement.Add(Create(layout));
                        }
                    }

                    // Returning null instead of an empty element lets callers skip the container,
                    // and XElement.Add ignores null content.
                    if (!hasChildren)
                    {
                        return null;
                    }

                    return subElement;
                }

                private static XElement Create(FloatingLayout layout)
                {
                    XElement element = new XElement(ElementName);
                    // All four bounds are always written, so on read the fallback values apply
                    // only to elements written by hand or by other code.
                    SetDouble(element, "Height", layout.Height);
                    SetDouble(element, "Left", layout.Left);
                    SetDouble(element, "Top", layout.Top);
                    SetDouble(element, "Width", layout.Width);
                    element.Add(LayoutItemConverter.CreateXml(layout.Root));
                    return element;
                }

                private static FloatingLayout CreateLayout(XElement element)
                {
                    // Missing or unparsable bounds fall back to an 800 by 600 window at 0,0; for
                    // example, an element with only Width="1024" gives a 1024 by 600 window at the
                    // origin.
                    FloatingLayout layout = new FloatingLayout()
                    {
                        Height = GetDouble(element, "Height", 600),
                        Left = GetDouble(element, "Left", 0),
                        Top = GetDouble(element, "Top", 0),
                        Width = GetDouble(element, "Width", 800)
                    };

                    // The first descendant in document order is the first child element, which is
                    // where Create(FloatingLayout) puts the root item.
                    XElement root = element.Descendants().FirstOrDefault();
                    if (root != null)
                    {
                        layout.Root = LayoutItemConverter.CreateLayoutItem(root);
                    }

                    return layout;
                }

                /// <summary>
                /// Returns fallback when the attribute is absent or when its text does not parse as
                /// a double.
                /// </summary>
                private static double GetDouble(XElement element, XName name, double fallback)
                {
                    XAttribute attribute = element.Attribute(name);
                    string value = attribute?.Value;
                    // double.TryParse without a provider uses the current culture, as does
                    // ToString("R") in SetDouble. A value written and read back under the same
                    // culture therefore round-trips exactly.
                    if (value != null && double.TryParse(value, out double result))
                    {
                        return result;
                    }

                    return fallback;
                }

                private static void SetDouble(XElement element, XName name, double value)
                {
                    // The "R" format keeps enough digits that parsing the text back gives the same
                    // double.
                    element.Add(new XAttribute(name, value.ToString("R")));
                }
                #endregion Methods
            }

            /// <summary>
            /// Reads and writes the UserLayout element. It adds a Name attribute to the root and
            /// floating data handled the same way as CurrentLayout.
            /// </summary>
            private class UserLayoutConverter : LayoutConverter.BaseConverter<UserLayout>
            {
                #region Constructors
                public UserLayoutConverter()
                    : base("UserLayout")
                {
                }
                #endregion Constructors

                #region Methods
                protected override UserLayout FromXmlOverride(XElement element)
                {
                    // Descendants().FirstOrDefault() is the first child element in document order,
                    // the same node CurrentLayoutConverter reads through Elements().
                    XElement rootElement = element.Descendants().FirstOrDefault();
                    return new UserLayout()
                    {
                        Root = LayoutItemConverter.CreateLayoutItem(rootElement),
                        Name = element.Attribute("Name")?.Value ?? "Missing Name",
                        Floating = FloatingLayoutConverter.Create(element, "FloatingLayouts"),
                    };
                }

                protected override void ToXmlOverride(UserLayout layout, XElement element)
                {
                    // A null or empty name is not written. On read, a missing Name attribute
                    // becomes the text "Missing Name".
                    if (!string.IsNullOrEmpty(layout.Name))
                    {
                        element.Add(new XAttribute("Name", layout.Name));
                    }

                    // As with CurrentLayout, the root is only written when it is not null.
                    if (layout.Root != null)
                    {
                        element.Add(LayoutItemConverter.CreateXml(layout.Root));
                    }

                    if (layout.Floating != null && layout.Floating.Length > 0)
                    {
                        // When no floating layout has a root, Create returns null and Add ignores
                        // it, so the result matches the explicit null check in
                        // CurrentLayoutConverter.
                        element.Add(FloatingLayoutConverter.Create(layout.Floating, "FloatingLayouts"));
                    }
                }
                #endregion Methods
            }
            #endregion Helper Classes
        }

        /// <summary>
        /// Dispatcher for the nodes of a layout tree. Group converters call back into
        /// CreateLayoutItem and CreateXml for their children, so whole trees are converted
        /// recursively through this class.
        /// </summary>
        private abstract class LayoutItemConverter
        {
            #region Fields
            private static readonly LayoutItemConverter[] Converters;
            #endregion Fields

            #region Constructors
            static LayoutItemConverter()
            {
                // There is one converter per item type, and every element name listed here is
                // distinct. An element name or item type that is not listed converts to null.
                Converters = new LayoutItemConverter[]
                {
                    new LayoutBookmarkConverter(),
                    new LayoutDocumentContainerConverter(),
                    new LayoutDocumentGroupConverter(),
                    new LayoutGroupConverter(),
                    new LayoutToolWindowConverter(),
                    new LayoutToolWindowGroupConverter(),
                    new LayoutDocumentConverter()
                };
            }
            #endregion Constructors

            #region Methods
            public static LayoutItem CreateLayoutItem(XElement element)
            {
                // A null element, such as a layout element with no children, gives a null item
                // rather than throwing.
                if (element == null)
                {
                    return null;
                }

                // For example, an element named "toolwindow" matches the "ToolWindow" converter
                // because names are compared case-insensitively.
                return GetConverter(element.Name.LocalName)?.FromXml(element);
            }

            public static XElement CreateXml(LayoutItem item)
            {
                // The item must not be null, because GetConverter reads its runtime type. Callers
                // in this file check Root for null before calling.
                return GetConverter(item)?.ToXml(item);
            }

            private static LayoutItemConverter GetConverter(string name)
            {
                return Converters.FirstOrDefault(c => c.IsCompatible(name));
            }

            private static LayoutItemConverter GetConverter(LayoutItem item)
            {
                // The type must match exactly, so an item whose class derives from one of the
                // registered types has no converter and yields null.
                return Converters.FirstOrDefault(c => c.IsCompatible(item.GetType()));
            }

            protected abstract LayoutItem FromXml(XElement element);

            protected abstract bool IsCompatible(string name);

            protected abstract bool IsCompatible(Type type);

            protected abstract XElement ToXml(LayoutItem item);
            #endregion Methods

            #region Helper Classes
            /// <summary>
            /// Shared helpers for the item converters. The static Get methods read optional
            /// attributes with fixed fallbacks, and the Set methods write only values that differ
            /// from those fallbacks (apart from Orientation), so a write followed by a read gives
            /// back the same values.
            /// </summary>
            private abstract class BaseConverter<T> : LayoutItemConverter
                where T : LayoutItem
            {
                #region Fields
                private readonly string _elementName;
                #endregion Fields

                #region Constructors
                protected BaseConverter(string elementName)
                {
                    _elementName = elementName;
                }
                #endregion Constructors

                #region Methods
                /// <summary>
                /// The sequence is lazy and recursive: each child element is converted when the
                /// caller enumerates it.
                /// </summary>
                protected static IEnumerable<LayoutItem> GetChildren(XElement element)
                {
                    foreach (XElement child in element.Elements())
                    {
                        LayoutItem item = LayoutItemConverter.CreateLayoutItem(child);
                        // Children with unknown element names come back as null and are dropped
                        // here, so one unrecognised child does not stop its siblings from loading.
                        if (item != null)
                        {
                            yield return item;
                        }
                    }
                }

                /// <summary>
                /// bool.TryParse ignores case, so "true" and "True" both give true; a missing or
                /// malformed value gives false.
                /// </summary>
                protected static bool GetHideTab(XElement element)
                {
                    string attribute = element.Attribute("HideTab")?.Value;
                    if (attribute != null && bool.TryParse(attribute, out bool result))
                    {
                        return result;
                    }

                    return false;
                }

                protected static bool GetIsHidden(XElement element)
                {
                    string attribute = element.Attribute("IsHidden")?.Value;
                    if (attribute != null && bool.TryParse(attribute, out bool result))
                    {
                        return result;
                    }

                    return false;
                }

                protected static bool GetIsSelected(XElement element)
                {
                    string attribute = element.Attribute("IsSelected")?.Value;
                    if (attribute != null && bool.TryParse(attribute, out bool result))
                    {
                        return result;
                    }

                    return false;
                }

                protected static string GetLayoutId(XElement element)
                {
                    return element.Attribute("Id")?.Value;
                }

                /// <summary>
                /// A missing Length gives SplitterStackPanelLength.UnitFill; text that is present
                /// is passed to SplitterStackPanelLengthConverter.FromString.
                /// </summary>
                protected static SplitterStackPanelLength GetLength(XElement element)
                {
                    string lengthString = element.Attribute("Length")?.Value;
                    if (lengthString != null)
                    {
                        return SplitterStackPanelLengthConverter.FromString(lengthString);
                    }

                    return SplitterStackPanelLength.UnitFill;
                }

                protected static Orientation GetOrientation(XElement element)
                {
                    string orientationString = element.Attribute("Orientation")?.Value;
                    // Enum.TryParse without the ignoreCase flag matches names case-sensitively, so
                    // "Horizontal" parses but "horizontal" falls back to Vertical.
                    if (orientationString != null && Enum.TryParse(orientationString, out Orientation orientation))
                    {
                        return orientation;
                    }

                    return Orientation.Vertical;
                }

                /// <summary>
                /// Writes the children in list order, which is the order GetChildren reads them
                /// back in. A child with no converter gives null, and XElement.Add ignores null.
                /// </summary>
                protected static void SetChildren(XElement element, IList<LayoutItem> children)
                {
                    foreach (LayoutItem child in children)
                    {
                        element.Add(CreateXml(child));
                    }
                }

                /// <summary>
                /// Only true is written, because a missing attribute already reads back as false in
                /// GetHideTab; SetIsHidden and SetIsSelected follow the same rule.
                /// </summary>
                protected static void SetHideTab(XElement element, bool value)
                {
                    if (value)
                    {
                        element.Add(new XAttribute("HideTab", bool.TrueString));
                    }
                }

                protected static void SetIsHidden(XElement element, bool value)
                {
                    if (value)
                    {
                        element.Add(new XAttribute("IsHidden", bool.TrueString));
                    }
                }

                protected static void SetIsSelected(XElement element, bool value)
                {
                    if (value)
                    {
                        element.Add(new XAttribute("IsSelected", bool.TrueString));
                    }
                }

                /// <summary>
                /// A null id leaves out the attribute, and GetLayoutId then reads it back as null.
                /// </summary>
                protected static void SetLayoutId(XElement element, string id)
                {
                    if (id != null)
                    {
                        element.Add(new XAttribute("Id", id));
                    }
                }

                protected static void SetLength(XElement element, SplitterStackPanelLength length)
                {
                    // A length whose text is "*" is left out, so only other lengths appear as a
                    // Length attribute.
                    if (length.ToString() != "*")
                    {
                        element.Add(new XAttribute("Length", length.ToString()));
                    }
                }

                /// <summary>
                /// Unlike the other setters, Orientation is always written, even when it is
                /// Vertical, the value GetOrientation falls back to.
                /// </summary>
                protected static void SetOrientation(XElement element, Orientation orientation)
                {
                    element.Add(new XAttribute("Orientation", orientation.ToString()));
                }

                protected sealed override LayoutItem FromXml(XElement element)
                {
                    return (LayoutItem)FromXmlOverride(element);
                }

                protected sealed override bool IsCompatible(string name)
                {
                    return string.Equals(name, this._elementName, StringComparison.OrdinalIgnoreCase);
                }

                protected sealed override bool IsCompatible(Type type)
                {
                    return type == typeof(T);
                }

                /// <summary>
                /// The element name is fixed per converter, and the cast relies on GetConverter
                /// having matched the exact type T.
                /// </summary>
                protected sealed override XElement ToXml(LayoutItem item)
                {
                    XElement element = new XElement(this._elementName);
                    this.ToXmlOverride((T)item, element);
                    return element;
                }

                protected abstract T FromXmlOverride(XElement element);

                protected abstract void ToXmlOverride(T item, XElement element);
                #endregion Methods
            }

            private class LayoutBookmarkConverter : BaseConverter<LayoutBookmark>
            {
                #region Constructors
                public LayoutBookmarkConverter()
                    : base("Bookmark")
                {
                }
                #endregion Constructors

                #region Methods
                /// <summary>
                /// A bookmark stores only its length and window id. Priority is not read or
                /// written.
                /// </summary>
                protected override LayoutBookmark FromXmlOverride(XElement element)
                {
                    return new LayoutBookmark()
                    {
                        Length = GetLength(element),
                        Id = GetLayoutId(element)
                    };
                }

                protected override void ToXmlOverride(LayoutBookmark item, XElement element)
                {
                    SetLength(element, item.Length);
                    SetLayoutId(element, item.Id);
                }
                #endregion Methods
            }

            private class LayoutDocumentContainerConverter : BaseConverter<LayoutDocumentContainer>
            {
                #region Constructors
                public LayoutDocumentContainerConverter()
                    : base("DocumentContainer")
                {
                }
                #endregion Constructors

                #region Methods
                /// <summary>
                /// Orientation and Length are read first; then the children are added in document
                /// order.
                /// </summary>
                protected override LayoutDocumentContainer FromXmlOverride(XElement element)
                {
                    LayoutDocumentContainer group = new LayoutDocumentContainer()
                    {
                        Orientation = GetOrientation(element),
                        Length = GetLength(element)
                    };

                    foreach (LayoutItem child in GetChildren(element))
                    {
                        // Children that the container does not accept are left out silently
                        // instead of failing the whole load. The other group converters filter
                        // their children the same way.
                        if (group.IsChildAllowed(child))
                        {
                            group.Add(child);
                        }
                    }

                    return group;
                }

                protected override void ToXmlOverride(LayoutDocumentContainer item, XElement element)
                {
                    SetLength(element, item.Length);
                    SetOrientation(element, item.Orientation);
                    SetChildren(element, item);
                }
                #endregion Methods
            }

            private class LayoutDocumentConverter : BaseConverter<LayoutDocument>
            {
                #region Constructors
                public LayoutDocumentConverter()
                    : base("Document")
                {
                }
                #endregion Constructors

                #region Methods
                /// <summary>
                /// IsSelected and HideTab are false unless the element sets them to a value that
                /// parses as true.
                /// </summary>
                protected override LayoutDocument FromXmlOverride(XElement element)
                {
                    return new LayoutDocument()
                    {
                        Length = GetLength(element),
                        Id = GetLayoutId(element),
                        IsSelected = GetIsSelected(element),
                        HideTab = GetHideTab(element),
                    };
                }

                protected override void ToXmlOverride(LayoutDocument item, XElement element)
                {
                    SetLength(element, item.Length);
                    SetLayoutId(element, item.Id);
                    SetIsSelected(element, item.IsSelected);
                    SetHideTab(element, item.HideTab);
                }
                #endregion Methods
            }

            private class LayoutDocumentGroupConverter : BaseConverter<LayoutDocumentGroup>
            {
                #region Constructors
                public LayoutDocumentGroupConverter()
                    : base("DocumentGroup")
                {
                }
                #endregion Constructors

                #region Methods
                /// <summary>
                /// A document group has no Orientation attribute; only its length and children are
                /// stored.
                /// </summary>
                protected override LayoutDocumentGroup FromXmlOverride(XElement element)
                {
                    LayoutDocumentGroup group = new LayoutDocumentGroup()
                    {
                        Length = GetLength(element)
                    };

                    foreach (LayoutItem child in GetChildren(element))
                    {
                        if (group.IsChildAllowed(child))
                        {
                            group.Add(child);
                        }
                    }

                    return group;
                }

                protected override void ToXmlOverride(LayoutDocumentGroup item, XElement element)
                {
                    SetLength(element, item.Length);
                    SetChildren(element, item);
                }
                #endregion Methods
            }

            private class LayoutGroupConverter : BaseConverter<LayoutGroup>
            {
                #region Constructors
                public LayoutGroupConverter()
                    : base("Group")
                {
                }
                #endregion Constructors

                #region Methods
                /// <summary>
                /// A general group stores Orientation, Length and its children, the same as
                /// DocumentContainer but under the element name "Group".
                /// </summary>
                protected override LayoutGroup FromXmlOverride(XElement element)
                {
                    LayoutGroup group = new LayoutGroup()
                    {
                        Orientation = GetOrientation(element),
                        Length = GetLength(element)
                    };

                    foreach (LayoutItem child in GetChildren(element))
                    {
                        if (group.IsChildAllowed(child))
                        {
                            group.Add(child);
                        }
                    }

                    return group;
                }

                protected override void ToXmlOverride(LayoutGroup item, XElement element)
                {
                    SetLength(element, item.Length);
                    SetOrientation(element, item.Orientation);
                    SetChildren(element, item);
                }
                #endregion Methods
            }

            private class LayoutToolWindowConverter : BaseConverter<LayoutToolWindow>
            {
                #region Constructors
                public LayoutToolWindowConverter()
                    : base("ToolWindow")
                {
                }
                #endregion Constructors

                #region Methods
                /// <summary>
                /// A tool window also keeps IsHidden, which documents do not have; all three flags
                /// read as false when their attribute is absent.
                /// </summary>
                protected override LayoutToolWindow FromXmlOverride(XElement element)
                {
                    return new LayoutToolWindow()
                    {
                        Length = GetLength(element),
                        Id = GetLayoutId(element),
                        IsSelected = GetIsSelected(element),
                        IsHidden = GetIsHidden(element),
                        HideTab = GetHideTab(element)
                    };
                }

                protected override void ToXmlOverride(LayoutToolWindow item, XElement element)
                {
                    SetLength(element, item.Length);
                    SetLayoutId(element, item.Id);
                    SetIsSelected(element, item.IsSelected);
                    SetIsHidden(element, item.IsHidden);
                    SetHideTab(element, item.HideTab);
                }
                #endregion Methods
            }

            private class LayoutToolWindowGroupConverter : BaseConverter<LayoutToolWindowGroup>
            {
                #region Constructors
                public LayoutToolWindowGroupConverter()
                    : base("ToolWindowGroup")
                {
                }
                #endregion Constructors

                #region Methods
                /// <summary>
                /// Children that are not allowed in a tool window group are dropped, as in the
                /// other groups.
                /// </summary>
                protected override LayoutToolWindowGroup FromXmlOverride(XElement element)
                {
                    LayoutToolWindowGroup group = new LayoutToolWindowGroup()
                    {
                        Length = GetLength(element)
                    };

                    foreach (LayoutItem child in GetChildren(element))
                    {
                        if (group.IsChildAllowed(child))
                        {
                            group.Add(child);
                        }
                    }

                    return group;
                }

                protected override void ToXmlOverride(LayoutToolWindowGroup item, XElement element)
                {
                    SetLength(element, item.Length);
                    SetChildren(element, item);
                }
                #endregion Methods
            }
            #endregion Helper Classes
        }
        #endregion Helper Classes
    }
}
