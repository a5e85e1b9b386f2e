using System;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Base;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides the members shared by all command actions: the object an action works on is
    /// resolved from the command data, the definition of the command is registered with
    /// <see cref="SolvitraCommandManager"/> the first time the action is bound, and services
    /// come from the action's service provider or the running application.
    /// </summary>
    public abstract class CommandActionBase : ICommandAction
    {
        #region Fields
        private readonly ICommandServiceProvider _serviceProvider;
        #endregion

        #region Constructors
        internal CommandActionBase(ICommandServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new SmartArgumentNullException(() => serviceProvider);
            }

            _serviceProvider = serviceProvider;
        }

        internal CommandActionBase()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the definition of the command currently being executed or queried.
        /// </summary>
        protected CommandDefinition CurrentDefinition { get; private set; }

        /// <summary>
        /// Gets the element whose command binding is handling the command.
        /// </summary>
        protected UIElement CurrentSender { get; private set; }

        /// <summary>
        /// Gets or sets the handler given the exceptions thrown by asynchronous executions.
        /// </summary>
        public IActionExceptionHandler ExceptionHandler { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Binds this action to the command on the specified element.
        /// </summary>
        public void AddBinding(ICommand command, UIElement element)
        {
            if (element == null)
            {
                throw new SmartArgumentNullException(() => element);
            }

            this.EnsureDefinition(command);
            this.Bind(command, element, null);
        }

        /// <summary>
        /// Binds this action to the command on every element of the specified type.
        /// </summary>
        public void AddBinding(ICommand command, Type type)
        {
            if (type == null)
            {
                throw new SmartArgumentNullException(() => type);
            }

            this.EnsureDefinition(command);
            this.Bind(command, null, type);
        }

        /// <summary>
        /// Gets a service from the action's service provider, or else from the running
        /// application when it provides typed services.
        /// </summary>
        protected TService GetService<TService>() where TService : class
        {
            TService service = _serviceProvider?.GetService<TService>();
            if (service != null)
            {
                return service;
            }

            return (Application.Current as ITypedServiceProvider)?.GetService<TService>();
        }

        /// <summary>
        /// Gives the exception to <see cref="ExceptionHandler"/>.
        /// </summary>
        /// <returns>True if the exception was handled; otherwise false.</returns>
        protected bool InternalHandleException(Exception e)
        {
            IActionExceptionHandler handler = this.ExceptionHandler;
            return handler != null && handler.HandleException(e);
        }

        /// <summary>
        /// Resolves the parameter the action works on: from the resolver given to the action,
        /// or else the data context of the sender when it is of that type.
        /// </summary>
        internal T ResolveParameter<T>(ParameterResolverDelegate<T> resolver, CommandData data)
        {
            if (resolver != null)
            {
                return resolver(data);
            }

            object context = (data.Sender as FrameworkElement)?.DataContext;
            return context is T ? (T)context : default(T);
        }

        /// <summary>
        /// Records the sender and definition of the command being handled.
        /// </summary>
        internal void SetCurrent(CommandData data)
        {
            this.CurrentSender = data.Sender;
            this.CurrentDefinition = SolvitraCommandManager.GetDefinition(data.Command);
        }

        /// <summary>
        /// Adds the bindings of this action to the element, or to the type when the element is
        /// null.
        /// </summary>
        internal abstract void Bind(ICommand command, UIElement element, Type type);

        /// <summary>
        /// Creates the definition registered for a command this action is bound to.
        /// </summary>
        internal abstract CommandDefinition CreateDefinitionCore(SolvitraRoutedCommand command);

        /// <summary>
        /// Registers the definition of the command unless one is registered already.
        /// </summary>
        private void EnsureDefinition(ICommand command)
        {
            if (command == null)
            {
                throw new SmartArgumentNullException(() => command);
            }

            SolvitraRoutedCommand routedCommand = command as SolvitraRoutedCommand;
            if (routedCommand == null || SolvitraCommandManager.GetDefinition(command) != null)
            {
                return;
            }

            CommandDefinition definition = this.CreateDefinitionCore(routedCommand);
            if (definition != null)
            {
                SolvitraCommandManager.AddCommandDefinition(definition);
            }
        }
        #endregion
    } // LORVIVIO.Editor.CommandActionBase {Class}

    /// <summary>
    /// Provides a base class for actions run by a command with the object they work on.
    /// </summary>
    /// <typeparam name="T">The type of the object the action works on.</typeparam>
    public abstract class CommandAction<T> : CommandActionBase
    {
        #region Fields
        private readonly ParameterResolverDelegate<T> _resolver;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises an action whose object is resolved by the specified resolver.
        /// </summary>
        protected CommandAction(ParameterResolverDelegate<T> resolver)
        {
            if (resolver == null)
            {
                throw new SmartArgumentNullException(() => resolver);
            }

            _resolver = resolver;
        }

        /// <summary>
        /// Initialises an action that takes its services from the provider and works on the
        /// sender's data context.
        /// </summary>
        protected CommandAction(ICommandServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines whether the action can run on the specified object.
        /// </summary>
        public virtual bool CanExecute(T parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action on the specified object.
        /// </summary>
        public abstract void Execute(T parameter);

        /// <summary>
        /// Creates the definition registered for the command; a button by default.
        /// </summary>
        protected virtual CommandDefinition CreateDefinition(SolvitraRoutedCommand command)
        {
            return new ButtonCommand(command);
        }

        internal override void Bind(ICommand command, UIElement element, Type type)
        {
            if (element != null)
            {
                SolvitraCommandManager.AddBinding(element, command, this.OnExecute, this.OnCanExecute);
            }
            else
            {
                SolvitraCommandManager.AddBinding(type, command, this.OnExecute, this.OnCanExecute);
            }
        }

        internal override CommandDefinition CreateDefinitionCore(SolvitraRoutedCommand command)
        {
            return this.CreateDefinition(command);
        }

        private bool OnCanExecute(CanExecuteCommandData data)
        {
            this.SetCurrent(data);
            return this.CanExecute(this.ResolveParameter(_resolver, data));
        }

        private void OnExecute(ExecuteCommandData data)
        {
            this.SetCurrent(data);
            this.Execute(this.ResolveParameter(_resolver, data));
        }
        #endregion
    } // LORVIVIO.Editor.CommandAction{T} {Class}

    /// <summary>
    /// Provides a base class for actions run by a command with the object they work on and the
    /// command's parameter.
    /// </summary>
    /// <typeparam name="T">The type of the object the action works on.</typeparam>
    /// <typeparam name="TSecondary">The type of the command parameter.</typeparam>
    public abstract class CommandAction<T, TSecondary> : CommandActionBase
    {
        #region Fields
        private readonly ParameterResolverDelegate<T> _resolver;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises an action whose object is resolved by the specified resolver.
        /// </summary>
        protected CommandAction(ParameterResolverDelegate<T> resolver)
        {
            if (resolver == null)
            {
                throw new SmartArgumentNullException(() => resolver);
            }

            _resolver = resolver;
        }

        /// <summary>
        /// Initialises an action that takes its services from the provider and works on the
        /// sender's data context.
        /// </summary>
        protected CommandAction(ICommandServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines whether the action can run on the object with the parameter.
        /// </summary>
        public virtual bool CanExecute(T parameter, TSecondary secondaryParameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action on the object with the parameter.
        /// </summary>
        public abstract void Execute(T parameter, TSecondary secondaryParameter);

        /// <summary>
        /// Creates the definition registered for the command; a button by default.
        /// </summary>
        protected virtual CommandDefinition CreateDefinition(SolvitraRoutedCommand command)
        {
            return new ButtonCommand(command);
        }

        internal override void Bind(ICommand command, UIElement element, Type type)
        {
            if (element != null)
            {
                SolvitraCommandManager.AddBinding<TSecondary>(element, command, this.OnExecute, this.OnCanExecute);
            }
            else
            {
                SolvitraCommandManager.AddBinding<TSecondary>(type, command, this.OnExecute, this.OnCanExecute);
            }
        }

        internal override CommandDefinition CreateDefinitionCore(SolvitraRoutedCommand command)
        {
            return this.CreateDefinition(command);
        }

        private bool OnCanExecute(CanExecuteCommandData<TSecondary> data)
        {
            this.SetCurrent(data);
            return this.CanExecute(this.ResolveParameter(_resolver, data), data.Parameter);
        }

        private void OnExecute(ExecuteCommandData<TSecondary> data)
        {
            this.SetCurrent(data);
            this.Execute(this.ResolveParameter(_resolver, data), data.Parameter);
        }
        #endregion
    } // LORVIVIO.Editor.CommandAction{T, TSecondary} {Class}

    /// <summary>
    /// Provides a base class for actions run by a command away from the UI thread.
    /// </summary>
    /// <typeparam name="T">The type of the object the action works on.</typeparam>
    public abstract class CommandActionAsync<T> : CommandActionBase
    {
        #region Fields
        private readonly ParameterResolverDelegate<T> _resolver;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises an action whose object is resolved by the specified resolver.
        /// </summary>
        protected CommandActionAsync(ParameterResolverDelegate<T> resolver)
        {
            if (resolver == null)
            {
                throw new SmartArgumentNullException(() => resolver);
            }

            _resolver = resolver;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines whether the action can run on the specified object.
        /// </summary>
        public virtual bool CanExecute(T parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action on the specified object; called on a worker thread.
        /// </summary>
        public abstract void Execute(T parameter);

        /// <summary>
        /// Creates the definition registered for the command; a button by default.
        /// </summary>
        internal virtual CommandDefinition CreateDefinition(SolvitraRoutedCommand command)
        {
            return new ButtonCommand(command);
        }

        internal override void Bind(ICommand command, UIElement element, Type type)
        {
            if (element != null)
            {
                SolvitraCommandManager.AddBindingAsync(element, command, this.OnExecute, this.OnCanExecute);
            }
            else
            {
                SolvitraCommandManager.AddBindingAsync(type, command, this.OnExecute, this.OnCanExecute);
            }
        }

        internal override CommandDefinition CreateDefinitionCore(SolvitraRoutedCommand command)
        {
            return this.CreateDefinition(command);
        }

        private bool OnCanExecute(CanExecuteCommandData data)
        {
            this.SetCurrent(data);
            return this.CanExecute(this.ResolveParameter(_resolver, data));
        }

        private void OnExecute(ExecuteCommandData data)
        {
            this.SetCurrent(data);
            this.Execute(this.ResolveParameter(_resolver, data));
        }
        #endregion
    } // LORVIVIO.Editor.CommandActionAsync{T} {Class}

    /// <summary>
    /// Provides a base class for actions run by a command, with the command's parameter, away
    /// from the UI thread.
    /// </summary>
    /// <typeparam name="T">The type of the object the action works on.</typeparam>
    /// <typeparam name="TSecondary">The type of the command parameter.</typeparam>
    public abstract class CommandActionAsync<T, TSecondary> : CommandActionBase
    {
        #region Fields
        private readonly ParameterResolverDelegate<T> _resolver;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises an action whose object is resolved by the specified resolver.
        /// </summary>
        protected CommandActionAsync(ParameterResolverDelegate<T> resolver)
        {
            if (resolver == null)
            {
                throw new SmartArgumentNullException(() => resolver);
            }

            _resolver = resolver;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines whether the action can run on the object with the parameter.
        /// </summary>
        public virtual bool CanExecute(T parameter, TSecondary secondaryParameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action on the object with the parameter; called on a worker thread.
        /// </summary>
        public abstract void Execute(T parameter, TSecondary secondaryParameter);

        /// <summary>
        /// Creates the definition registered for the command; a button by default.
        /// </summary>
        internal virtual CommandDefinition CreateDefinition(SolvitraRoutedCommand command)
        {
            return new ButtonCommand(command);
        }

        internal override void Bind(ICommand command, UIElement element, Type type)
        {
            if (element != null)
            {
                SolvitraCommandManager.AddBindingAsync<TSecondary>(element, command, this.OnExecute, this.OnCanExecute);
            }
            else
            {
                SolvitraCommandManager.AddBindingAsync<TSecondary>(type, command, this.OnExecute, this.OnCanExecute);
            }
        }

        internal override CommandDefinition CreateDefinitionCore(SolvitraRoutedCommand command)
        {
            return this.CreateDefinition(command);
        }

        private bool OnCanExecute(CanExecuteCommandData<TSecondary> data)
        {
            this.SetCurrent(data);
            return this.CanExecute(this.ResolveParameter(_resolver, data), data.Parameter);
        }

        private void OnExecute(ExecuteCommandData<TSecondary> data)
        {
            this.SetCurrent(data);
            this.Execute(this.ResolveParameter(_resolver, data), data.Parameter);
        }
        #endregion
    } // LORVIVIO.Editor.CommandActionAsync{T, TSecondary} {Class}

    /// <summary>
    /// Provides a base class for actions shown as buttons.
    /// </summary>
    /// <typeparam name="T">The type of the object the action works on.</typeparam>
    public abstract class ButtonAction<T> : CommandAction<T>
    {
        protected ButtonAction(ParameterResolverDelegate<T> resolver)
            : base(resolver)
        {
        }

        protected ButtonAction(ICommandServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }
    } // LORVIVIO.Editor.ButtonAction{T} {Class}

    /// <summary>
    /// Provides a base class for actions shown as buttons that take the command's parameter.
    /// </summary>
    /// <typeparam name="T">The type of the object the action works on.</typeparam>
    /// <typeparam name="TSecondary">The type of the command parameter.</typeparam>
    public abstract class ButtonAction<T, TSecondary> : CommandAction<T, TSecondary>
    {
        protected ButtonAction(ParameterResolverDelegate<T> resolver)
            : base(resolver)
        {
        }

        protected ButtonAction(ICommandServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }
    } // LORVIVIO.Editor.ButtonAction{T, TSecondary} {Class}

    /// <summary>
    /// Provides a base class for actions shown as combo boxes; they run with the item chosen.
    /// </summary>
    /// <typeparam name="T">The type of the object the action works on.</typeparam>
    /// <typeparam name="TItem">The type of the item values.</typeparam>
    public abstract class ComboAction<T, TItem> : CommandAction<T, MultiCommandParameter<TItem>>
    {
        protected ComboAction(ParameterResolverDelegate<T> resolver)
            : base(resolver)
        {
        }

        protected ComboAction(ICommandServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        protected override CommandDefinition CreateDefinition(SolvitraRoutedCommand command)
        {
            return new Definition(command);
        }

        /// <summary>
        /// The combo definition registered for the command.
        /// </summary>
        private class Definition : ComboCommand
        {
            private readonly SolvitraRoutedCommand _command;

            public Definition(SolvitraRoutedCommand command)
            {
                _command = command;
            }

            public override SolvitraRoutedCommand Command
            {
                get { return _command; }
            }
        }
    } // LORVIVIO.Editor.ComboAction{T, TItem} {Class}
} // LORVIVIO.Editor {Namespace}
