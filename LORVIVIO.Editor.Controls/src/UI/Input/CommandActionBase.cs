/*
 * Adapts WPF command routing for a chosen element type T: subclasses attach handlers to this
 * binding's Executed and CanExecute events and call CreateRoutedArguments to wrap the WPF event
 * data into one ICommandRoutedArgs shape. BindCore then attaches the binding either to the class T
 * as a whole or to a single element. The static helpers read the parameter and sender from those
 * wrapped arguments.
 */
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides a base class for defining actions that are executed when a particular command is
    /// executed on a WPF element.
    /// </summary>
    public abstract class CommandActionBase<T> : CommandBinding
       where T : UIElement
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandActionBase{T}"/> class.
        /// </summary>
        protected CommandActionBase(RoutedCommand command)
            : base(command)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Uses an as cast, so the result is null when the command parameter is null or is not a
        /// TParameter; callers must check for null rather than expect an exception.
        /// </summary>
        protected static TParameter GetParameter<TParameter>(ICommandRoutedArgs e)
            where TParameter : class
        {
            return (e.Parameter as TParameter);
        }

        /// <summary>
        /// Returns the view sending the request.
        /// </summary>
        protected static T GetSender(ICommandRoutedArgs e)
        {
            // Null when the handling element is not a T, by the same as cast rule.
            return (e.Sender as T);
        }

        /// <summary>
        /// Returns if the sender is the original source.
        /// </summary>
        protected static bool IsOriginalSender(ICommandRoutedArgs e)
        {
            // Uses object reference equality: true only when the element handling the command is
            // the very object on which it was first raised.
            return e.Sender == e.OriginalSource;
        }

        /// <summary>
        /// Class-level registration makes this binding apply to every instance of T, not to one
        /// element.
        /// </summary>
        protected void BindCore()
        {
            CommandManager.RegisterClassCommandBinding(typeof(T), this);
        }

        /// <summary>
        /// Attaches the binding only to this element's own CommandBindings collection.
        /// </summary>
        protected void BindCore(T element)
        {
            element.CommandBindings.Add(this);
        }

        protected ICommandRoutedArgs CreateRoutedArguments(object sender, ExecutedRoutedEventArgs e)
        {
            return new ExecuteCommandRoutedArgs(sender, e);
        }

        protected ICommandRoutedArgs CreateRoutedArguments(
            object sender,
            CanExecuteRoutedEventArgs e
        )
        {
            return new ExecuteCommandRoutedArgs(sender, e);
        }
        #endregion

        #region Interfaces
        /// <summary>
        /// Gives derived handlers the same four values whether they are answering Executed or
        /// CanExecute.
        /// </summary>
        protected interface ICommandRoutedArgs
        {
            ICommand Command { get; }
            object OriginalSource { get; }
            object Parameter { get; }
            object Sender { get; }
        }
        #endregion

        #region Classes
        private class ExecuteCommandRoutedArgs : ICommandRoutedArgs
        {
            /// <summary>
            /// Sender comes from the handler's sender argument, which is the element whose binding
            /// is running, not from the event args.
            /// </summary>
            public ExecuteCommandRoutedArgs(object source, CanExecuteRoutedEventArgs args)
            {
                Command = args.Command;
                OriginalSource = args.OriginalSource;
                Parameter = args.Parameter;
                Sender = source;
            }

            public ExecuteCommandRoutedArgs(object source, ExecutedRoutedEventArgs args)
            {
                Command = args.Command;
                OriginalSource = args.OriginalSource;
                Parameter = args.Parameter;
                Sender = source;
            }

            public ICommand Command { get; }

            public object OriginalSource { get; }

            public object Parameter { get; }

            public object Sender { get; }
        }
        #endregion
    } // LORVIVIO.Editor.UI.Input.CommandActionBase {Class} {Abstract}
} // LORVIVIO.Editor.UI.Input {Namespace}
