using System;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Behaviours
{
    /// <summary>
    /// Represents the base class for behaviours that trigger a command on a certain routed
    /// event being triggered.
    /// </summary>
    public abstract class RoutedEventToCommandBehaviourBase : Behaviour
    {
        /// <summary>
        /// Identifies the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.RoutedEventToCommandBehaviourBase.CommandParameter"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.RoutedEventToCommandBehaviourBase.Command"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.RoutedEventToCommandBehaviourBase.CommandTarget"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty;

        /// <summary>
        /// Typed wrappers over the public dependency properties; the static constructor copies
        /// their Property into the public fields.
        /// </summary>
        private static readonly DependencyProperty<RoutedEventToCommandBehaviourBase, ICommand>
            _command;

        private static readonly DependencyProperty<RoutedEventToCommandBehaviourBase, object>
            _commandParameter;

        private static readonly DependencyProperty<RoutedEventToCommandBehaviourBase, IInputElement>
            _commandTarget;

        /// <summary>
        /// Non-null only while a handler is hooked to the target, and used as the flag that a
        /// removal is still owed.
        /// </summary>
        private RoutedEventHandler _handler;
        private RoutedEvent _routedEvent;

        /// <summary>
        /// Initialises the static properties and field of the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.RoutedEventToCommandBehaviourBase"/> class.
        /// </summary>
        static RoutedEventToCommandBehaviourBase()
        {
            _command.Initialise(nameof(Command));
            CommandProperty = _command.Property;
            _commandParameter.Initialise(nameof(CommandParameter));
            CommandParameterProperty = _commandParameter.Property;
            _commandTarget.Initialise(nameof(CommandTarget));
            CommandTargetProperty = _commandTarget.Property;
        }

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.RoutedEventToCommandBehaviourBase"/> class.
        /// </summary>
        /// <param name="type">
        /// The type that the behaviour can be attached to.
        /// </param>
        protected RoutedEventToCommandBehaviourBase(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// Gets or sets the command that will be executed when the routed event has been
        /// triggered.
        /// </summary>
        public ICommand Command
        {
            get { return _command.GetValue(this); }
            set { _command.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the parameter value that will be passed into the command when it is
        /// triggered.
        /// </summary>
        public object CommandParameter
        {
            get { return _commandParameter.GetValue(this); }
            set { _commandParameter.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the command source of the behaviour.
        /// </summary>
        public IInputElement CommandTarget
        {
            get { return _commandTarget.GetValue(this); }
            set { _commandTarget.SetValue(this, value); }
        }

        /// <summary>
        /// Performs the cleanup of the targeted object.
        /// </summary>
        /// <param name="target">
        /// The object that the behaviour is being detached from.
        /// </param>
        protected sealed override void Cleanup(FrameworkElement target)
        {
            // Leaves _routedEvent set, so a later Initialise (for example on Loaded again) hooks
            // the same event back up.
            if (_handler != null)
            {
                RemoveHandler(_routedEvent, target);
            }
        }

        /// <summary>
        /// Gets the currently configured
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.RoutedEventToCommandBehaviourBase.RoutedEvent"/>
        /// value.
        /// </summary>
        /// <returns>
        /// The currently configured
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.RoutedEventToCommandBehaviourBase.RoutedEvent"/>
        /// value.
        /// </returns>
        protected RoutedEvent GetRoutedEvent()
        {
            return _routedEvent;
        }

        /// <summary>
        /// Performs the initialisation of the targeted object.
        /// </summary>
        /// <param name="target">
        /// The object that the behaviour is being attached to.
        /// </param>
        protected sealed override void Initialise(FrameworkElement target)
        {
            // With no event configured yet, attaching does nothing; SetEvent hooks it later if the
            // target is already present.
            if (_routedEvent != null)
            {
                AddHandler(_routedEvent, target);
            }
        }

        /// <summary>
        /// Sets the routed event for this instance.
        /// This is not a dependency property.
        /// </summary>
        protected void SetEvent(RoutedEvent value)
        {
            // Reference comparison; setting the same event again neither unhooks nor re-adds the
            // handler.
            if (_routedEvent != value)
            {
                RoutedEvent oldEvent = _routedEvent;
                _routedEvent = value;
                OnRoutedEventChanged(oldEvent, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the command should be executed.
        /// </summary>
        /// <param name="e">
        /// The event instance containing the event source.
        /// </param>
        /// <returns>
        /// True to execute the command; otherwise, false.
        /// </returns>
        protected virtual bool ShouldExecuteCommand(RoutedEventArgs e)
        {
            // Override to filter events, for example by source; returning false skips the command
            // without marking the event handled.
            return true;
        }

        /// <summary>
        /// Adds the event handler to the specified element so that it will be hooked up to
        /// the specified routed event.
        /// </summary>
        /// <param name="routedEvent">
        /// The routed event that the event handler will be hooked up to.
        /// </param>
        /// <param name="target">
        /// The element that the handler will be added to.
        /// </param>
        private void AddHandler(RoutedEvent routedEvent, FrameworkElement target)
        {
            // The delegate is kept so RemoveHandler can pass the identical instance back to the
            // element.
            _handler = OnEventFired;
            target.AddHandler(routedEvent, _handler);
        }

        /// <summary>
        /// Executes the referenced <see cref="System.Windows.Input.ICommand"/> instance.
        /// </summary>
        /// <param name="element">
        /// The element that the command should be executed on if no command target has been
        /// set.
        /// </param>
        private void ExecuteCommand(FrameworkElement element)
        {
            ICommand command = Command;
            if (command != null)
            {
                object parameter = CommandParameter;
                // A routed command needs an element to route from: CommandTarget when set,
                // otherwise the element the behaviour is attached to.
                RoutedCommand routedCommand = command as RoutedCommand;
                if (routedCommand != null)
                {
                    IInputElement target = CommandTarget ?? element;
                    if (routedCommand.CanExecute(parameter, target))
                    {
                        routedCommand.Execute(parameter, target);
                    }

                    // Routed commands never fall through to the plain ICommand path, even when
                    // CanExecute returns false.
                    return;
                }

                // Plain commands run only when CanExecute agrees with the same parameter.
                if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }

        /// <summary>
        /// Called when the routed event has been fired.
        /// </summary>
        /// <param name="sender">
        /// The object that is triggering this event.
        /// </param>
        /// <param name="e">
        /// The event information for the routed event that was triggered.
        /// </param>
        private void OnEventFired(object sender, RoutedEventArgs e)
        {
            if (ShouldExecuteCommand(e))
            {
                // Uses the attached element rather than sender, so the command target stays the
                // same whichever element raised the event.
                ExecuteCommand(Target);
            }
        }

        /// <summary>
        /// Called when the routed event has been changed and either needs adding, updating
        /// or removing from the current source element.
        /// </summary>
        /// <param name="oldRoutedEvent">
        /// The old routed event that the behaviour was watching.
        /// </param>
        /// <param name="newRoutedEvent">
        /// The new routed event that should be watched.
        /// </param>
        private void OnRoutedEventChanged(RoutedEvent oldRoutedEvent, RoutedEvent newRoutedEvent)
        {
            // Without a live target only the field changes; Initialise hooks the new event on the
            // next attach or load.
            FrameworkElement target = Target;
            if (target != null)
            {
                // If _handler is null the old event was never hooked (for example before Loaded),
                // so there is nothing to remove.
                if (oldRoutedEvent != null && _handler != null)
                {
                    RemoveHandler(oldRoutedEvent, target);
                }

                if (newRoutedEvent != null)
                {
                    AddHandler(newRoutedEvent, target);
                }
            }
        }

        /// <summary>
        /// Removes the event handler from the specified element so that it will be unhooked
        /// from the routed event.
        /// </summary>
        /// <param name="routedEvent">
        /// The routed event that the event handler is hooked up to.
        /// </param>
        /// <param name="target">
        /// The element that the handler is currently attached to.
        /// </param>
        private void RemoveHandler(RoutedEvent routedEvent, FrameworkElement target)
        {
            // Clearing _handler marks that no handler is hooked any more and keeps Cleanup from
            // removing it twice.
            target.RemoveHandler(routedEvent, _handler);
            _handler = null;
        }
    }
}
