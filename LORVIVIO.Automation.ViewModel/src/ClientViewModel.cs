/*
 * Wraps a WorkerStatus snapshot for display, exposing its ID, state, service connection, assigned
 * job and capability as read-only properties.
 */
using System;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Pipeline.Automation.Common.Client;
using LORVIVIO.Pipeline.Automation.Common;

namespace LORVIVIO.Automation.ViewModel
{
    /// <summary>
    /// View model for a client
    /// </summary>
    public sealed class ClientViewModel : ViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Held as given and never replaced, so none of the properties raise change notifications;
        /// a newer status needs a new view model.
        /// </summary>
        private WorkerStatus _client;

        #endregion // Private Members

        #region Properties

        public Guid Id
        {
            get { return _client.ID; }
        }

        public WorkerState State
        {
            get { return _client.State; }
        }

        public Uri ServiceConnection
        {
            get { return _client.ServiceConnection; }
        }

        public Guid AssignedJob
        {
            get { return _client.AssignedJob; }
        }

        public Capability Capability
        {
            get { return _client.Capability; }
        }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Stores the status without a null check; every property read dereferences it.
        /// </summary>
        public ClientViewModel(WorkerStatus client)
        {
            _client = client;
        }

        #endregion // Constructor
    }
}
