using System.Collections.ObjectModel;
using System.Windows;
using LORVIVIO.Editor.Resources;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// When implemented represents a command that is used to perform a search via text based
    /// input from the user.
    /// </summary>
    public abstract class SearchCommand :
        CommandDefinition, ICommandWithScopes, ICommandWithParameter, ICommandWithSearchParameters
    {
        #region Fields
        /// <summary>
        /// The private field used for the <see cref="CanFilterResults"/> property.
        /// </summary>
        private bool _canFilterResults;

        /// <summary>
        /// The private field used for the <see cref="CanUseMatchCase"/> property.
        /// </summary>
        private bool _canUseMatchCase;

        /// <summary>
        /// The private field used for the <see cref="CanUseMatchWholeWord"/> property.
        /// </summary>
        private bool _canUseMatchWholeWord;

        /// <summary>
        /// The private field used for the <see cref="CanUseRegularExpressions"/> property.
        /// </summary>
        private bool _canUseRegularExpressions;

        /// <summary>
        /// The private field used for the <see cref="Scopes"/> property.
        /// </summary>
        private ObservableCollection<string> _scopes;

        /// <summary>
        /// The private field used for the <see cref="SearchIconType"/> property.
        /// </summary>
        private SearchIconType _searchIconType;

        /// <summary>
        /// Backing field for TrimWhiteSpaceFromSearch. The constructor defaults it to true.
        /// </summary>
        private bool _trimWhiteSpaceFromSearch;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SearchCommand"/> class.
        /// </summary>
        protected SearchCommand()
        {
            // Every capability starts enabled and the scope list starts empty rather than null. A
            // derived command only has to switch off what it does not support.
            _scopes = new ObservableCollection<string>();
            _canFilterResults = true;
            _canUseMatchCase = true;
            _canUseMatchWholeWord = true;
            _canUseRegularExpressions = true;
            _searchIconType = SearchIconType.Search;
            _trimWhiteSpaceFromSearch = true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether or not this search command supports filtering of
        /// the returned results.
        /// </summary>
        public virtual bool CanFilterResults
        {
            // The getters are virtual, so a subclass that overrides only the getter ignores the
            // value stored by this setter.
            get { return _canFilterResults; }
            set { _canFilterResults = value; }
        }

        /// <summary>
        /// Gets a value indicating whether or not this search command supports specifying whether or
        /// not to match the case of the text string.
        /// </summary>
        public virtual bool CanUseMatchCase
        {
            get { return _canUseMatchCase; }
            set { _canUseMatchCase = value; }
        }

        /// <summary>
        /// Gets a value indicating whether or not this search command supports the whole word
        /// functionality.
        /// </summary>
        public virtual bool CanUseMatchWholeWord
        {
            get { return _canUseMatchWholeWord; }
            set { _canUseMatchWholeWord = value; }
        }

        /// <summary>
        /// Gets a value indicating whether or not this search command supports using regular
        /// expressions in its input.
        /// </summary>
        public virtual bool CanUseRegularExpressions
        {
            get { return _canUseRegularExpressions; }
            set { _canUseRegularExpressions = value; }
        }

        /// <summary>
        /// Gets the additional parameter to be passed to the search command as its third
        /// argument.
        /// </summary>
        public virtual object CommandParameter
        {
            // Null unless overridden. The explicit ICommandWithParameter implementation forwards
            // here, so overriding this property alone supplies the value through both paths.
            get { return null; }
        }

        /// <summary>
        /// Gets the scopes that are supported by this search command.
        /// </summary>
        public ObservableCollection<string> Scopes
        {
            // The setter is internal, so outside code can change the contents of the collection
            // but cannot replace it.
            get { return _scopes; }
            internal set { _scopes = value; }
        }

        /// <summary>
        /// Gets the interval of time passed between the last time a search was started and the
        /// next search is shouled be started.
        /// </summary>
        public virtual int SearchDelay
        {
            // Zero unless overridden, so there is no delay between successive searches by default.
            get { return 0; }
        }

        /// <summary>
        /// Gets or sets a value indicating what icon to use for the search.
        /// </summary>
        public SearchIconType SearchIconType
        {
            get { return _searchIconType; }
            set { _searchIconType = value; }
        }

        /// <summary>
        /// Not virtual, unlike the Can* flags, so a derived command changes it by assignment rather
        /// than by override.
        /// </summary>
        public bool TrimWhiteSpaceFromSearch
        {
            get { return _trimWhiteSpaceFromSearch; }
            set { _trimWhiteSpaceFromSearch = value; }
        }
        #endregion

        #region ICommandWithParameter Interface
        /// <summary>
        /// Gets the additional parameter to be passed to the search command as its third
        /// argument.
        /// </summary>
        object ICommandWithParameter.CommandParameter
        {
            // Forwards to the virtual property so an override is honoured through the interface as
            // well.
            get { return this.CommandParameter; }
        }
        #endregion
    }
}
