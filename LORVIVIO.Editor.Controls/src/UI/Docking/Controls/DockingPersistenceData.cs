using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Editor.UI.Docking.Layout;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Provides the persisted data used to save and restore docking layouts.
    /// </summary>
    public class DockingPersistenceData
    {
        #region Fields
        /// <summary>
        /// The element names below form the persisted schema; renaming any of them makes previously
        /// saved data unreadable, because the deserializer looks them up by these exact names.
        /// </summary>
        private const string CurrentLayoutElementName = "LastUsedLayout";
        private const string KnownToolWindowElementName = "Item";
        private const string KnownToolWindowsElementName = "KnownToolWindows";
        private const string UserLayoutsElementName = "UserLayouts";

        /// <summary>
        /// Contains information that is used to deserialize layouts.
        /// </summary>
        private readonly Deserializer _deserializer;

        /// <summary>
        /// Contains the base element that this docking persistence object works
        /// with; initialised during
        /// <see cref="DockingPersistenceData(XElement)"/>.
        /// </summary>
        private readonly XElement _element;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="DockingPersistenceData"/>
        /// class.
        /// </summary>
        /// <param name="element">
        /// The element that contains the xml data this docking persistence
        /// object will work with.
        /// </param>
        public DockingPersistenceData(XElement element)
        {
            // Defaults to true, so a saved layout is discarded whenever a tool window appears that
            // the saved data does not list.
            this.ResetLayoutOnNewToolWindows = true;
            this._element = element;
            // The deserializer reads lazily, so nothing in the element is parsed until a layout or
            // the known tool windows are first requested.
            this._deserializer = new Deserializer(element);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the layout is allowed to be
        /// reset if a new tool window is detected.
        /// </summary>
        public bool ResetLayoutOnNewToolWindows { get; set; }

        /// <summary>
        /// Gets a value indicating whether this object has an element to work with.
        /// </summary>
        internal Boolean IsValid
        {
            get { return this._element != null; }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Serializes the current state using the specified manager.
        /// </summary>
        /// <param name="manager">
        /// The manager that provides the data to serialize.
        /// </param>
        /// <param name="name">
        /// The name to use for the root element.
        /// </param>
        /// <returns>
        /// The root element containing the serialized state.
        /// </returns>
        internal static XElement CaptureState(RsMainDockingManager manager, XName name)
        {
            return new Serializer(manager).Serialize(name);
        }

        /// <summary>
        /// Serializes the current state using the specified manager.
        /// </summary>
        /// <param name="manager">
        /// The manager that provides the data to serialize.
        /// </param>
        /// <param name="element">
        /// The root element that will be used to add child elements to.
        /// </param>
        internal static void CaptureState(RsMainDockingManager manager, XElement element)
        {
            new Serializer(manager).Serialize(element);
        }

        /// <summary>
        /// Gets the layout that should be applied to the specified docking manager.
        /// </summary>
        /// <param name="manager">
        /// The manager that provides information about the current state.
        /// </param>
        /// <returns>
        /// The layout that should be applied to the specified manager.
        /// </returns>
        internal CurrentLayout GetInitialLayoutToSet(RsMainDockingManager manager)
        {
            // A null result means no saved layout should be applied; that happens only when
            // resetting is allowed and at least one current tool window is missing from the saved
            // known set.
            if (this.ResetLayoutOnNewToolWindows)
            {
                if (!this.HasNewToolWindows(manager))
                {
                    return this.GetLayoutUsedOnExit();
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // With resetting disabled, the saved layout is used even if new tool windows
                // exist; they are simply absent from that layout.
                return this.GetLayoutUsedOnExit();
            }
        }
        #endregion

        #region Static Methods
        private static Guid GuidFromString(String input)
        {
            // Expects the braced form written by StringFromGuid, for example
            // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}"; any other format throws FormatException,
            // which propagates out of the known tool window read.
            return Guid.ParseExact(input, "B");
        }

        private static String StringFromGuid(Guid id)
        {
            // The "B" format must stay in step with GuidFromString, which parses only this form.
            return id.ToString("B");
        }
        #endregion

        #region Methods
        private CurrentLayout GetLayoutUsedOnExit()
        {
            return this._deserializer.GetCurrentLayout();
        }

        /// <summary>
        /// Only additions count: tools that were saved but are no longer present do not trigger a
        /// reset.
        /// </summary>
        private bool HasNewToolWindows(RsMainDockingManager manager)
        {
            HashSet<Guid> previouslyActiveTools = this._deserializer.GetKnownToolWindows();
            // With no saved data the known set is empty, so any registered tool window counts as
            // new, while an empty tool list never does.
            Guid[] toolIds = manager.GetAllToolWindowIdentifiers();
            foreach (Guid toolId in toolIds)
            {
                if (!previouslyActiveTools.Contains(toolId))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Classes
        /// <summary>
        /// Deserializes the data so that the layouts can be reloaded.
        /// </summary>
        private class Deserializer
        {
            #region Fields
            /// <summary>
            /// Represents the root element of the data that this object can deserialize.
            /// </summary>
            private readonly XElement _element;

            /// <summary>
            /// Represents the current <see cref="LayoutBase"/> that has been deserialized.
            /// </summary>
            private LayoutBase _currentLayout;

            /// <summary>
            /// Represents the <see cref="HashSet{T}"/> that contains the identifier of
            /// every known <see cref="RsToolWindow"/>; this field is initialised by the
            /// <see cref="InitialiseKnownToolWindows()"/> method.
            /// </summary>
            private HashSet<Guid> _knownToolWindows;

            /// <summary>
            /// Represents the <see cref="UserLayout"/> objects that have been deserialized.
            /// </summary>
            private UserLayout[] _userLayouts;

            /// <summary>
            /// Represents the <see cref="HashSet{T}"/> that contains all unique user
            /// layout names; this field is initialised within the
            /// <see cref="InitialiseUserLayouts()"/> method and is used within the
            /// <see cref="GetUniqueUserLayoutName(string)"/> method.
            /// </summary>
            private readonly HashSet<String> _userLayoutNames;
            #endregion

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="Deserializer"/> class.
            /// </summary>
            /// <param name="element">
            /// The container element that contains the deserialized data.
            /// </param>
            public Deserializer(XElement element)
            {
                this._userLayoutNames = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
                this._element = element;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Gets the current layout that has been deserialized.
            /// </summary>
            /// <returns>
            /// The <see cref="CurrentLayout"/> object that contains the deserialized data.
            /// </returns>
            public CurrentLayout GetCurrentLayout()
            {
                // The result is cached after the first call, so later changes to the element are
                // not seen by this instance.
                if (this._currentLayout == null)
                {
                    this.InitialiseCurrentLayout();
                }

                // The factory may return a layout of another type, in which case the cast yields
                // null and the caller treats it like a reset.
                return this._currentLayout as CurrentLayout;
            }

            /// <summary>
            /// Gets the collection of all known tool window identifiers that have been
            /// deserialized.
            /// </summary>
            /// <returns>
            /// A collection of all known tool window identifiers.
            /// </returns>
            public HashSet<Guid> GetKnownToolWindows()
            {
                if (this._knownToolWindows == null)
                {
                    this.InitialiseKnownToolWindows();
                }

                return this._knownToolWindows;
            }

            /// <summary>
            /// Gets the array of <see cref="UserLayout"/> objects that have been deserialized.
            /// </summary>
            /// <returns>
            /// The array of <see cref="UserLayout"/> objects that were deserialized.
            /// </returns>
            public UserLayout[] GetUserLayouts()
            {
                if (this._userLayouts == null)
                {
                    this.InitialiseUserLayouts();
                }

                return this._userLayouts;
            }

            /// <summary>
            /// Gets a unique user layout name from the specified base name.
            /// </summary>
            /// <param name="baseName">
            /// The base name to use.
            /// </param>
            /// <returns>
            /// The unique name based off the specified base name.
            /// </returns>
            private String GetUniqueUserLayoutName(String baseName)
            {
                String result = baseName;
                Int32 index = 1;
                // Names are compared case-insensitively, so "Main" and "main" collide; for
                // example, three layouts named "A" become "A", "A_Duplicate_1" and
                // "A_Duplicate_2".
                while (this._userLayoutNames.Contains(result))
                {
                    // The suffix is built from the original base name each time, so suffixes never
                    // stack into names such as "A_Duplicate_1_Duplicate_2".
                    result = String.Format("{0}_Duplicate_{1}", baseName, index++);
                }

                return result;
            }

            /// <summary>
            /// Intialises the current layout by looking for the last layout used on exit.
            /// </summary>
            private void InitialiseCurrentLayout()
            {
                String layoutPath = "./" + CurrentLayoutElementName;
                XElement layoutElement = this._element.XPathSelectElement(layoutPath);
                // Only the first child element under the last-used container is read; any further
                // children are ignored.
                XElement dataElement = layoutElement != null ? layoutElement.Elements().FirstOrDefault() : null;

                // Attempt to figure out if we have a reasonable enough layout so that we can
                // produce a LayoutBase object from it.
                if (dataElement != null)
                {
                    this._currentLayout = LayoutXmlFactory.CreateLayout(dataElement);
                }
                else
                {
                    // When there is no saved layout, an empty CurrentLayout is used instead of
                    // null, so callers always receive an object on this path.
                    this._currentLayout = new CurrentLayout();
                }
            }

            /// <summary>
            /// Intialises the known tool window collection by looking for the known tool
            /// window data.
            /// </summary>
            private void InitialiseKnownToolWindows()
            {
                this._knownToolWindows = new HashSet<Guid>();

                // Attempt to find the element that contains the collection of known tool windows.
                String containerPath = "./" + KnownToolWindowsElementName;
                XElement container = this._element.XPathSelectElement(containerPath);
                if (container != null)
                {
                    String itemPath = "./" + KnownToolWindowElementName;
                    foreach (XElement item in container.XPathSelectElements(itemPath))
                    {
                        // Duplicate identifiers collapse in the set, and a single malformed value
                        // throws, which abandons the whole read.
                        this._knownToolWindows.Add(GuidFromString(item.Value));
                    }
                }
            }

            /// <summary>
            /// Intialises the user layouts collection by looking for all tool layout data.
            /// </summary>
            private void InitialiseUserLayouts()
            {
                // Attempt to find the element that contains the user layouts.
                String containerPath = "./" + UserLayoutsElementName;
                XElement container = this._element.XPathSelectElement(containerPath);
                if (container != null)
                {
                    List<UserLayout> layouts = new List<UserLayout>();
                    foreach (XElement item in container.Elements())
                    {
                        // Elements that do not produce a UserLayout are skipped silently rather
                        // than failing the load.
                        UserLayout layout = LayoutXmlFactory.CreateLayout(item) as UserLayout;
                        if (layout != null)
                        {
                            // Renaming must happen before the name is recorded, so that later
                            // layouts are checked against the final names already taken.
                            layout.Name = this.GetUniqueUserLayoutName(layout.Name);
                            this._userLayoutNames.Add(layout.Name);
                            layouts.Add(layout);
                        }
                    }

                    this._userLayouts = layouts.ToArray();
                }
                else
                {
                    // A missing container gives an empty array, never null, so callers can iterate
                    // without checking.
                    this._userLayouts = new UserLayout[0];
                }
            }
            #endregion
        }

        /// <summary>
        /// Serializes the data so that it can reload the layouts.
        /// </summary>
        private class Serializer
        {
            #region Fields
            /// <summary>
            /// Represents the <see cref="RsMainDockingManager"/> that provides the data that
            /// is stored during the serialization process.
            /// </summary>
            private readonly RsMainDockingManager _manager;
            #endregion

            #region Constructors
            /// <summary>
            /// Initialises a new instance of the <see cref="Serializer"/> class.
            /// </summary>
            /// <param name="manager">
            /// The manager that provides the data to serialize.
            /// </param>
            public Serializer(RsMainDockingManager manager)
            {
                this._manager = manager;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Serializes the current state using the specified manager.
            /// </summary>
            /// <param name="name">
            /// The name to use for the root element.
            /// </param>
            /// <returns>
            /// The root element containing the serialized state.
            /// </returns>
            public XElement Serialize(XName name)
            {
                XElement element = new XElement(name);
                this.Serialize(element);
                return element;
            }

            /// <summary>
            /// Serializes the current state using the specified manager.
            /// </summary>
            /// <param name="element">
            /// The root element that will be used to add child elements to.
            /// </param>
            public void Serialize(XElement element)
            {
                // Currently only interested in storing the following things:
                // Set of known tool windows (no layout required as the tools will be
                // provided by LORVIVIO tool applications).
                // The last layout displayed should be stored as well and should only be
                // displayed for the application if no new tools are accessed.
                // Note that if a layout is the default layout then it is not stored at this
                // point as the layout instance gets recreated every time.
                // The serialization steps will work by looking for required managed controls
                // as this will guarantee a location based on how the root control is managed.
                element.Add(this.CreateKnownToolWindowsElement());
                // The current layout element is always written, even when it is empty, while the
                // user layouts container is written only when at least one layout exists; the
                // reader treats a missing container as no layouts.
                element.Add(this.CreateCurrentLayoutElement());
                if (this._manager.UserLayouts.Count > 0)
                {
                    element.Add(this.CreateUserLayoutsElement());
                }
            }

            /// <summary>
            /// Creates the part of the docking persistence data that describes the
            /// current layout.
            /// </summary>
            /// <returns>
            /// The element that defines the current layout.
            /// </returns>
            private XElement CreateCurrentLayoutElement()
            {
                CurrentLayout layout = this._manager.CreateLayout();
                return new XElement(CurrentLayoutElementName, LayoutXmlFactory.ToXml(layout));
            }

            /// <summary>
            /// Creates the part of the docking persistence data that describes the
            /// known tool windows.
            /// </summary>
            /// <returns>
            /// The element that defines the known tool windows.
            /// </returns>
            private XElement CreateKnownToolWindowsElement()
            {
                XElement knownToolWindows = new XElement(KnownToolWindowsElementName);
                foreach (Object tool in this._manager.ToolWindows)
                {
                    // This assumes every item resolves to a tool window; an item the generator
                    // does not know about gives null here.
                    RsToolWindow toolWindow = this._manager.GetToolWindowFromItem(tool);
                    knownToolWindows.Add(
                        new XElement(KnownToolWindowElementName)
                        {
                            Value = StringFromGuid(toolWindow.Id)
                        });
                }

                return knownToolWindows;
            }

            /// <summary>
            /// Creates the part of the docking persistence data that describes the
            /// user layouts.
            /// </summary>
            /// <returns>
            /// The element that defines the user layouts.
            /// </returns>
            private XElement CreateUserLayoutsElement()
            {
                XElement userLayouts = new XElement(UserLayoutsElementName);
                foreach (UserLayout layout in this._manager.UserLayouts)
                {
                    userLayouts.Add(LayoutXmlFactory.ToXml(layout));
                }

                return userLayouts;
            }
            #endregion
        }
        #endregion
    }
}
