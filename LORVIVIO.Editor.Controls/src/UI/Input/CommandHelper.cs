/*
 * Builds the named WPF routed commands the editor binds to, optionally with display text, keyboard
 * gestures and an icon. Every overload ends in a constructor of one of three private command
 * classes, and all three register CommandHelper as the owner type. The Symbol, PlatformIcon,
 * SystemIcon and CommandIcon overloads first turn the icon value into a sealed IconTemplate
 * through the matching CreateTemplate method, then forward to the IconTemplate overload with the
 * same text and gestures. CallerMemberName supplies the name, so a call written in a static field
 * initializer, as in ApplicationCommands, names the command after that field, for example
 * "CopyCmd".
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// The <see cref="CommandHelper"/> static class.
    /// </summary>
    public static class CommandHelper
    {
        #region Methods
        /// <summary>
        /// Creates the specified version of <see cref="RoutedCommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedCommand"/> object.
        /// </summary>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedCommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedCommand Create([CallerMemberName] string name = "")
        {
            // The command built here has no text and no icon, and its gesture collection is empty
            // when queried. RoutedCommandImpl still answers ICommandWithGestures, so callers can
            // query it the same way as the richer variants.
            return new RoutedCommandImpl(name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedCommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedCommand"/> object.
        /// </summary>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <param name="gestures">
        /// The gestures to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedCommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedCommand Create(InputGestures gestures, [CallerMemberName] string name = "")
        {
            // gestures must not be null, because the RoutedCommandImpl constructor reads its
            // Collection to hand to the WPF base as the initial gesture list; a null argument
            // throws NullReferenceException before any command exists.
            return new RoutedCommandImpl(name, gestures);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text, [CallerMemberName] string name = "")
        {
            // ApplicationCommands uses this for items with neither icon nor shortcut, such as
            // ClearSelectionCmd and RestartCmd. The text becomes RoutedUICommand.Text, and
            // ICommandWithText reports that same value.
            return new RoutedUICommandImpl(name, text);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="icon">
        /// The symbol icon to assign to the command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(Symbol icon, [CallerMemberName] string name = "")
        {
            // name is passed on explicitly. If it were left out, CallerMemberName would fill it
            // with "CreateUI", the name of this method, and every command built through this path
            // would get that same name.
            return CreateUI(CreateTemplate(icon), name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="icon">
        /// The platform icon to assign to the command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(PlatformIcon icon, [CallerMemberName] string name = "")
        {
            // Same forwarding as the Symbol overload, except that the template wraps an
            // RsPlatformIcon. The resulting command has empty text, because the IconTemplate
            // overload uses the protected RoutedUICommandImpl constructor, which passes
            // string.Empty.
            return CreateUI(CreateTemplate(icon), name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="icon">
        /// The system icon to assign to the command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(SystemIcon icon, [CallerMemberName] string name = "")
        {
            // The template here wraps an RsSystemIcon. As with the other icon-only overloads, the
            // icon is fixed when the command is created: the template is sealed, and IconTemplate
            // on the command has no setter.
            return CreateUI(CreateTemplate(icon), name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="icon">
        /// The command icon to assign to the command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(CommandIcon icon, [CallerMemberName] string name = "")
        {
            // Unlike the other icon kinds, a CommandIcon template also fixes the icon size at 16
            // (see CreateTemplate for CommandIcon); the returned command is an
            // IconRoutedUICommandImpl with empty text.
            return CreateUI(CreateTemplate(icon), name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="icon">
        /// The command icon to assign to the command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(IconTemplate icon, [CallerMemberName] string name = "")
        {
            // Every icon-only overload ends here. IconRoutedUICommandImpl(name, icon) calls the
            // protected base constructor, so Text is string.Empty and the gesture collection
            // starts empty.
            return new IconRoutedUICommandImpl(name, icon);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="gestures">
        /// The gestures to assign to the created command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text,
            InputGestures gestures, [CallerMemberName] string name = "")
        {
            // ApplicationCommands uses this for SelectAllCmd and InvertSelectionCmd, which have a
            // shortcut but no icon. For SelectAllCmd the text is "Select All", the name is
            // "SelectAllCmd" and the gestures wrap "Ctrl+A". As with every gestures overload,
            // gestures must be non-null.
            return new RoutedUICommandImpl(name, text, gestures);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="icon">
        /// The symbol icon to assign to the command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text, Symbol icon, [CallerMemberName] string name = "")
        {
            // The Symbol value ends up on RsSymbolIcon.SymbolProperty, whereas the platform,
            // system and command icons are set through a ValueProperty on their own element types.
            // Text and name are passed on unchanged.
            return CreateUI(text, CreateTemplate(icon), name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="icon">
        /// The platform icon to assign to the command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text, PlatformIcon icon, [CallerMemberName] string name = "")
        {
            // Unlike the icon-only PlatformIcon overload, which yields empty text, this path keeps
            // the text and stores it on the command next to the icon template.
            return CreateUI(text, CreateTemplate(icon), name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="icon">
        /// The system icon to assign to the command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text, SystemIcon icon, [CallerMemberName] string name = "")
        {
            // Each call builds a fresh template, so two commands created from the same SystemIcon
            // value never share an IconTemplate instance.
            return CreateUI(text, CreateTemplate(icon), name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="icon">
        /// The command icon to assign to the command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text, CommandIcon icon, [CallerMemberName] string name = "")
        {
            // Traced for ApplicationCommands.AddCmd: CreateUI("Add", CommandIcon.Add) lands here
            // with name "AddCmd". CreateTemplate builds an RsCommandIcon template of size 16, and
            // the IconTemplate overload returns an IconRoutedUICommandImpl whose Text is "Add".
            return CreateUI(text, CreateTemplate(icon), name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="icon">
        /// The command icon to assign to the command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text, IconTemplate icon, [CallerMemberName] string name = "")
        {
            // The (name, text, icon) constructor goes through RoutedUICommandImpl(name, text), and
            // that constructor reorders the arguments into the (text, name, owner) order the WPF
            // base expects.
            return new IconRoutedUICommandImpl(name, text, icon);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="icon">
        /// The symbol icon to assign to the command.
        /// </param>
        /// <param name="gestures">
        /// The gestures to assign to the created command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text,
            Symbol icon, InputGestures gestures, [CallerMemberName] string name = "")
        {
            // gestures is passed through untouched. It is first dereferenced when
            // RoutedUICommandImpl reads gestures.Collection, so a null value fails there rather
            // than here.
            return CreateUI(text, CreateTemplate(icon), gestures, name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="icon">
        /// The platform icon to assign to the command.
        /// </param>
        /// <param name="gestures">
        /// The gestures to assign to the created command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text,
            PlatformIcon icon, InputGestures gestures, [CallerMemberName] string name = "")
        {
            // Produces the same kind of object as the CommandIcon variant, an
            // IconRoutedUICommandImpl. Consumers can therefore read text, gestures and icon
            // through ICommandWithText, ICommandWithGestures and ICommandWithIcon whatever the
            // icon kind.
            return CreateUI(text, CreateTemplate(icon), gestures, name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="icon">
        /// The system icon to assign to the command.
        /// </param>
        /// <param name="gestures">
        /// The gestures to assign to the created command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text,
            SystemIcon icon, InputGestures gestures, [CallerMemberName] string name = "")
        {
            // The RsSystemIcon template is built before the command, so an exception raised while
            // building the template means no command is created.
            return CreateUI(text, CreateTemplate(icon), gestures, name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="icon">
        /// The command icon to assign to the command.
        /// </param>
        /// <param name="gestures">
        /// The gestures to assign to the created command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text,
            CommandIcon icon, InputGestures gestures, [CallerMemberName] string name = "")
        {
            // Traced for ApplicationCommands.CopyCmd: text "Copy", CommandIcon.Copy and gestures
            // for "Ctrl+C" arrive here with name "CopyCmd". The icon becomes a size-16
            // RsCommandIcon template, and the IconTemplate overload builds a command that carries
            // all three.
            return CreateUI(text, CreateTemplate(icon), gestures, name);
        }

        /// <summary>
        /// Creates the specified version of <see cref="RoutedUICommand"/> class that wraps a
        /// <see cref="System.Windows.Input.RoutedUICommand"/> object.
        /// </summary>
        /// <param name="text">
        /// The text to assign to the created command.
        /// </param>
        /// <param name="icon">
        /// The command icon to assign to the command.
        /// </param>
        /// <param name="gestures">
        /// The gestures to assign to the created command.
        /// </param>
        /// <param name="name">
        /// The name to assign to the created command.
        /// </param>
        /// <returns>
        /// A new <see cref="RoutedUICommand"/> instance wrapping a
        /// <see cref="CommandHelper"/> object.
        /// </returns>
        public static RoutedUICommand CreateUI(string text,
            IconTemplate icon, InputGestures gestures, [CallerMemberName] string name = "")
        {
            // This is the only IconRoutedUICommandImpl constructor that takes gestures. It hands
            // them to RoutedUICommandImpl(name, text, gestures), which passes gestures.Collection
            // to the WPF base as the initial gesture list.
            return new IconRoutedUICommandImpl(name, text, icon, gestures);
        }

        /// <summary>
        /// Creates a new icon template that uses a rs symbol icon to show a bound symbol.
        /// </summary>
        /// <param name="icon">
        /// The symbol icon to create the template with.
        /// </param>
        /// <returns>
        /// A new icon template instance with a rs symbol icon defined in it.
        /// </returns>
        private static IconTemplate CreateTemplate(Symbol icon)
        {
            // The factory only describes the element to build; no RsSymbolIcon is created at this
            // point.
            IconTemplate template = new IconTemplate();
            template.VisualTree = new System.Windows.FrameworkElementFactory(typeof(RsSymbolIcon));
            // The symbol is set as a fixed value on the factory, so every element built from this
            // template shows the same symbol.
            template.VisualTree.SetValue(RsSymbolIcon.SymbolProperty, icon);
            // Sealing is the last step, after the visual tree and its property values are in
            // place.
            template.Seal();
            return template;
        }

        /// <summary>
        /// Creates a new icon template that uses a platform symbol icon to show a bound symbol.
        /// </summary>
        /// <param name="icon">
        /// The platform icon to create the template with.
        /// </param>
        /// <returns>
        /// A new icon template instance with a rs platform icon defined in it.
        /// </returns>
        private static IconTemplate CreateTemplate(PlatformIcon icon)
        {
            IconTemplate template = new IconTemplate();
            template.VisualTree = new System.Windows.FrameworkElementFactory(typeof(RsPlatformIcon));
            // RsPlatformIcon takes its icon through ValueProperty, not through a Symbol property
            // as the symbol template does.
            template.VisualTree.SetValue(RsPlatformIcon.ValueProperty, icon);
            template.Seal();
            return template;
        }

        /// <summary>
        /// Creates a new icon template that uses a system symbol icon to show a bound symbol.
        /// </summary>
        /// <param name="icon">
        /// The system icon to create the template with.
        /// </param>
        /// <returns>
        /// A new icon template instance with a rs system icon defined in it.
        /// </returns>
        private static IconTemplate CreateTemplate(SystemIcon icon)
        {
            IconTemplate template = new IconTemplate();
            template.VisualTree = new System.Windows.FrameworkElementFactory(typeof(RsSystemIcon));
            // Same steps as the other templates, with the SystemIcon value stored on
            // RsSystemIcon.ValueProperty.
            template.VisualTree.SetValue(RsSystemIcon.ValueProperty, icon);
            template.Seal();
            return template;
        }

        /// <summary>
        /// Creates a new icon template that uses a command symbol icon to show a bound symbol.
        /// </summary>
        /// <param name="icon">
        /// The command icon to create the template with.
        /// </param>
        /// <returns>
        /// A new icon template instance with a rs command icon defined in it.
        /// </returns>
        private static IconTemplate CreateTemplate(CommandIcon icon)
        {
            IconTemplate template = new IconTemplate();
            template.VisualTree = new System.Windows.FrameworkElementFactory(typeof(RsCommandIcon));
            template.VisualTree.SetValue(RsCommandIcon.ValueProperty, icon);
            // Only the CommandIcon template pins a size, 16; the symbol, platform and system
            // templates leave the size unset.
            template.VisualTree.SetValue(RsCommandIcon.SizeProperty, 16);
            template.Seal();
            return template;
        }
        #endregion // Methods

        #region Inner Classes
        /// <summary>
        /// Represents the implementation of a <see cref="RoutedCommand"/> for the
        /// <see cref="CommandHelper"/> static class.
        /// </summary>
        private class RoutedCommandImpl
            : System.Windows.Input.RoutedCommand, ICommandWithGestures
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RoutedCommandImpl"/> class.
            /// </summary>
            /// <param name="name">
            /// The name to assign to the created command.
            /// </param>
            internal RoutedCommandImpl(string name)
                : base(name, typeof(CommandHelper))
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RoutedCommandImpl"/> class.
            /// </summary>
            /// <param name="name">
            /// The name to assign to the created command.
            /// </param>
            /// <param name="gestures">
            /// The gestures to assign to the created command.
            /// </param>
            internal RoutedCommandImpl(string name, InputGestures gestures)
                : base(name, typeof(CommandHelper), gestures.Collection)
            {
            }

            /// <summary>
            /// Gets the input gestures associated with this command.
            /// </summary>
            InputGestureCollection ICommandWithGestures.InputGestures
            {
                // Explicit implementation that exposes the WPF base's own gesture collection.
                // RoutedCommand creates an empty collection on first read, so commands built
                // without gestures report an empty collection.
                get { return this.InputGestures; }
            }
        } // LORVIVIO.Editor.UI.Input.CommandHelper.RoutedCommandImpl {Class}

        /// <summary>
        /// Represents the implementation of a <see cref="RoutedUICommand"/> for the
        /// <see cref="CommandHelper"/> static class.
        /// </summary>
        private class RoutedUICommandImpl
            : System.Windows.Input.RoutedUICommand, ICommandWithGestures, ICommandWithText
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RoutedUICommandImpl"/> class.
            /// </summary>
            /// <param name="name">
            /// The name to assign to the created command.
            /// </param>
            /// <param name="text">
            /// The text to assign to the created command.
            /// </param>
            internal RoutedUICommandImpl(string name, string text)
                : base(text, name, typeof(CommandHelper))
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RoutedUICommandImpl"/> class.
            /// </summary>
            /// <param name="name">
            /// The name to assign to the created command.
            /// </param>
            /// <param name="text">
            /// The text to assign to the created command.
            /// </param>
            /// <param name="gestures">
            /// The gestures to assign to the created command.
            /// </param>
            internal RoutedUICommandImpl(string name, string text, InputGestures gestures)
                : base(text, name, typeof(CommandHelper), gestures.Collection)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RoutedUICommandImpl"/> class.
            /// </summary>
            /// <param name="name">
            /// The name to assign to the created command.
            /// </param>
            protected RoutedUICommandImpl(string name)
                : base(string.Empty, name, typeof(CommandHelper))
            {
            }

            /// <summary>
            /// Gets the input gestures associated with this command.
            /// </summary>
            InputGestureCollection ICommandWithGestures.InputGestures
            {
                // IconRoutedUICommandImpl inherits this implementation, so icon commands also
                // answer ICommandWithGestures without code of their own.
                get { return this.InputGestures; }
            }

            /// <summary>
            /// Gets the text associated with this command.
            /// </summary>
            string ICommandWithText.Text
            {
                // Returns RoutedUICommand.Text, which is string.Empty for commands from the
                // icon-only overloads because the protected constructor passes an empty string.
                get { return Text; }
            }
        } // LORVIVIO.Editor.UI.Input.CommandHelper.RoutedUICommandImpl {Class}

        /// <summary>
        /// Represents the implementation of a <see cref="RoutedUICommand"/> for the
        /// <see cref="CommandHelper"/> static class that has a associates frame work
        /// element.
        /// </summary>
        private class IconRoutedUICommandImpl : RoutedUICommandImpl, Controls.ICommandWithIcon
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="IconRoutedUICommandImpl"/> class.
            /// </summary>
            /// <param name="name">
            /// The name to assign to the created command.
            /// </param>
            /// <param name="icon">
            /// The icon to assign to the command.
            /// </param>
            internal IconRoutedUICommandImpl(string name, IconTemplate icon)
                : base(name)
            {
                // The template is stored as given and is not checked, so a null template gives a
                // command whose IconTemplate is null.
                IconTemplate = icon;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="IconRoutedUICommandImpl"/> class.
            /// </summary>
            /// <param name="name">
            /// The name to assign to the created command.
            /// </param>
            /// <param name="text">
            /// The text to assign to the created command.
            /// </param>
            /// <param name="icon">
            /// The icon to assign to the command.
            /// </param>
            internal IconRoutedUICommandImpl(string name, string text, IconTemplate icon)
                : base(name, text)
            {
                // Text flows through RoutedUICommandImpl(name, text), so this command carries both
                // the text and the icon.
                IconTemplate = icon;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="IconRoutedUICommandImpl"/> class.
            /// </summary>
            /// <param name="name">
            /// The name to assign to the created command.
            /// </param>
            /// <param name="text">
            /// The text to assign to the created command.
            /// </param>
            /// <param name="icon">
            /// The icon to assign to the command.
            /// </param>
            /// <param name="gestures">
            /// The gestures to assign to the created command.
            /// </param>
            internal IconRoutedUICommandImpl(
                string name, string text, IconTemplate icon, InputGestures gestures)
                : base(name, text, gestures)
            {
                // Assigned after the base constructor has run; the property is get-only, so it
                // cannot change afterwards.
                IconTemplate = icon;
            }

            /// <summary>
            /// Gets the frame work element acting as the icon for this command.
            /// </summary>
            public IconTemplate IconTemplate { get; }
        } // LORVIVIO.Editor.UI.Input.CommandHelper.IconRoutedUICommandImpl {Class}
        #endregion // Inner Classes
    } // LORVIVIO.Editor.UI.Input.CommandHelper {Class}
} // LORVIVIO.Editor.UI.Input {Namespace}
