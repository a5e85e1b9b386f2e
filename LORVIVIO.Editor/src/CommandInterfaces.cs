using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// When implemented represents an action that can be bound to a command on an element.
    /// </summary>
    public interface ICommandAction
    {
        /// <summary>
        /// Binds the action to the command on the specified element.
        /// </summary>
        void AddBinding(ICommand command, UIElement element);

        /// <summary>
        /// Binds the action to the command on every element of the specified type.
        /// </summary>
        void AddBinding(ICommand command, Type type);
    } // LORVIVIO.Editor.ICommandAction {Interface}

    /// <summary>
    /// When implemented gives the services command actions use.
    /// </summary>
    public interface ICommandServiceProvider : LORVIVIO.Base.ITypedServiceProvider
    {
    } // LORVIVIO.Editor.ICommandServiceProvider {Interface}

    /// <summary>
    /// When implemented by a command item or definition gives the parameter sent with it.
    /// </summary>
    public interface ICommandWithParameter
    {
        /// <summary>Gets the parameter sent when the command runs.</summary>
        object CommandParameter { get; }
    } // LORVIVIO.Editor.ICommandWithParameter {Interface}

    /// <summary>
    /// When implemented by a command item gives its own icon.
    /// </summary>
    public interface ICommandWithIcon
    {
        /// <summary>Gets the icon.</summary>
        BitmapSource Icon { get; }
    } // LORVIVIO.Editor.ICommandWithIcon {Interface}

    /// <summary>
    /// When implemented by a command item gives the moniker of its own image.
    /// </summary>
    public interface ICommandWithMoniker
    {
        /// <summary>Gets the moniker of the image.</summary>
        ImageMoniker Moniker { get; }
    } // LORVIVIO.Editor.ICommandWithMoniker {Interface}

    /// <summary>
    /// When implemented by a definition represents a command that is on or off.
    /// </summary>
    public interface ICommandWithToggle
    {
        /// <summary>Gets or sets a value indicating whether the command is on.</summary>
        bool IsToggled { get; set; }
    } // LORVIVIO.Editor.ICommandWithToggle {Interface}

    /// <summary>
    /// When implemented by a definition gives the scopes a search can run in.
    /// </summary>
    public interface ICommandWithScopes
    {
        /// <summary>Gets the scopes.</summary>
        ObservableCollection<string> Scopes { get; }
    } // LORVIVIO.Editor.ICommandWithScopes {Interface}

    /// <summary>
    /// When implemented by a definition gives the options of a search box.
    /// </summary>
    public interface ICommandWithSearchParameters
    {
        bool CanFilterResults { get; }

        bool CanUseMatchCase { get; }

        bool CanUseMatchWholeWord { get; }

        bool CanUseRegularExpressions { get; }

        int SearchDelay { get; }

        SearchIconType SearchIconType { get; }

        bool TrimWhiteSpaceFromSearch { get; }
    } // LORVIVIO.Editor.ICommandWithSearchParameters {Interface}

    /// <summary>
    /// When implemented represents a command that runs asynchronously.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>Runs the command and returns the task doing the work.</summary>
        System.Threading.Tasks.Task ExecuteAsync(object parameter);
    } // LORVIVIO.Editor.IAsyncCommand {Interface}

    /// <summary>
    /// When implemented represents a menu or toolbar the user created, saved with the user's
    /// command customisations.
    /// </summary>
    internal interface IUserCreatedCommandBarItem
    {
        /// <summary>Gets the id of the item.</summary>
        Guid Id { get; }

        /// <summary>Writes the item's attributes.</summary>
        void SerialiseCommand(XmlWriter writer, IFormatProvider provider);
    } // LORVIVIO.Editor.IUserCreatedCommandBarItem {Interface}
} // LORVIVIO.Editor {Namespace}
