using System.Windows;

namespace LORVIVIO.Editor.UI
{
    /// <summary>
    /// Represents a method that handles a routed event raised by a user interface element.
    /// </summary>
    /// <typeparam name="TSender">
    /// The type this handler will be associated with.
    /// </typeparam>
    /// <param name="sender">
    /// The object where the handler is attached.
    /// </param>
    /// <param name="args">
    /// The event-specific data associated with the event.
    /// </param>
    public delegate void UIEventHandler<TSender>(TSender sender, UIRoutedEventArgs args)
        where TSender : UIElement;

    /// <summary>
    /// Represents a method that handles a routed event whose data is of the type
    /// <typeparamref name="TResult"/>.
    /// </summary>
    /// <typeparam name="TSender">
    /// The type this handler will be associated with.
    /// </typeparam>
    /// <typeparam name="TResult">
    /// The type of argument that this delegate will handle.
    /// </typeparam>
    /// <param name="sender">
    /// The object where the handler is attached.
    /// </param>
    /// <param name="args">
    /// The event-specific data associated with the event.
    /// </param>
    public delegate void UIEventHandler<TSender, TResult>(TSender sender, TResult args)
        where TSender : UIElement
        where TResult : UIRoutedEventArgs;
} // LORVIVIO.Editor.UI {Namespace}
