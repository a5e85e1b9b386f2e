using System;
using System.Threading;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Defines the data that is passed to a search commands execute handler.
    /// </summary>
    public class SearchData
    {
        #region Events
        /// <summary>
        /// These events are internal, so only the search infrastructure subscribes. A search
        /// handler raises them through the public Register methods.
        /// </summary>
        internal event EventHandler<SearchErrorEventArgs> GeneralErrorDetected;

        internal event EventHandler<SearchErrorEventArgs> ParseErrorDetected;

        internal event EventHandler<SearchFinishedEventArgs> SearchFinished;

        internal event EventHandler SearchStarting;
        #endregion

        #region Fields
        /// <summary>
        /// The private field used for the <see cref="Cleared"/> property.
        /// </summary>
        private bool _cleared;

        /// <summary>
        /// The private field used for the <see cref="CancellationTokenSource"/> property.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The private field used for the <see cref="FilteringResults"/> property.
        /// </summary>
        private bool _filteringResults;

        /// <summary>
        /// The private field used for the <see cref="MatchCase"/> property.
        /// </summary>
        private bool _matchCase;

        /// <summary>
        /// The private field used for the <see cref="MatchWord"/> property.
        /// </summary>
        private bool _matchWord;

        /// <summary>
        /// The private field used for the <see cref="RegularExpressions"/> property.
        /// </summary>
        private bool _regularExpressions;

        /// <summary>
        /// The private field used for the <see cref="SearchText"/> property.
        /// </summary>
        private string _searchText;
        #endregion

        #region Constructors
        /// <summary>
        /// Instances are built by the search infrastructure, which fills the internal setters and
        /// the cancellation source before the handler sees them.
        /// </summary>
        internal SearchData()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the search has been cleared.
        /// </summary>
        public bool Cleared
        {
            get { return _cleared; }
            internal set { _cleared = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the user is just filtering the search results.
        /// </summary>
        public bool FilteringResults
        {
            get { return _filteringResults; }
            internal set { _filteringResults = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the user is searching using case sensitive search.
        /// </summary>
        public bool MatchCase
        {
            get { return _matchCase; }
            internal set { _matchCase = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the user is searching using whole word search.
        /// </summary>
        public bool MatchWord
        {
            get { return _matchWord; }
            internal set { _matchWord = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the user is using regular expressions.
        /// </summary>
        public bool RegularExpressions
        {
            get { return _regularExpressions; }
            internal set { _regularExpressions = value; }
        }

        /// <summary>
        /// Gets the search text that the user has entered.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            internal set { _searchText = value; }
        }

        /// <summary>
        /// Must be assigned before ThrowIfCancellationRequested is called, because that method
        /// dereferences it without a null check.
        /// </summary>
        internal CancellationTokenSource CancellationTokenSource
        {
            get { return _cancellationTokenSource; }
            set { _cancellationTokenSource = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Registers a error that occured while the search was being carried out.
        /// </summary>
        /// <param name="message">
        /// The message for the error.
        /// </param>
        public void RegisterError(string message)
        {
            // The delegate is copied to a local before the null check, so a subscriber detaching
            // in between cannot cause a null call. With no subscribers the error is dropped.
            EventHandler<SearchErrorEventArgs> handler = this.GeneralErrorDetected;
            if (handler == null)
            {
                return;
            }

            SearchErrorEventArgs args = new SearchErrorEventArgs();
            args.Message = message;
            // False marks a general error. RegisterParseError raises a separate event with this
            // flag set to true.
            args.ParsingError = false;
            handler(this, args);
        }

        /// <summary>
        /// Registers a error that occured while the was being parsed for the search.
        /// </summary>
        /// <param name="message">
        /// The message for the error.
        /// </param>
        public void RegisterParseError(string message)
        {
            EventHandler<SearchErrorEventArgs> handler = this.ParseErrorDetected;
            if (handler == null)
            {
                return;
            }

            SearchErrorEventArgs args = new SearchErrorEventArgs();
            args.Message = message;
            args.ParsingError = true;
            handler(this, args);
        }

        /// <summary>
        /// Registers the fact that the search has finished.
        /// </summary>
        /// <param name="foundResults">
        /// A value indicating whether the search was successfully.
        /// </param>
        public void RegisterSearchFinished(bool foundResults)
        {
            // With no subscriber the result is not reported anywhere.
            EventHandler<SearchFinishedEventArgs> handler = this.SearchFinished;
            if (handler == null)
            {
                return;
            }

            SearchFinishedEventArgs args = new SearchFinishedEventArgs();
            args.FoundEntries = foundResults;
            handler(this, args);
        }

        /// <summary>
        /// Registers the fact that the search has started.
        /// </summary>
        public void RegisterSearchStarting()
        {
            EventHandler handler = this.SearchStarting;
            if (handler == null)
            {
                return;
            }

            handler(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Returns at once unless a cancel is pending, so the finished event is raised only for a
        /// real cancellation.
        /// </summary>
        public void ThrowIfCancellationRequested()
        {
            if (!this.CancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            CancellationToken token = this.CancellationTokenSource.Token;
            // Listeners learn the search ended with no results before the exception unwinds the
            // handler. The asynchronous command bindings then treat the OperationCanceledException
            // as a quiet end rather than an error.
            this.RegisterSearchFinished(false);
            token.ThrowIfCancellationRequested();
        }
    }
}
