// Stand-in for the RAG proxy's own services: its list of connected games and its connection events.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Rag.Contracts.Data;
using LORVIVIO.Rag.Contracts.Services;

namespace RagProxy
{
    /// <summary>
    /// Lists the one game of the stand-in and tells subscribers when it goes away (when the
    /// stand-in stops).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ConnectionService : IConnectionService, IConnectionSubscriptionService
    {
        private readonly GameConnection _game;
        private readonly List<IConnectionEvents> _subscribers = new List<IConnectionEvents>();

        public ConnectionService(GameConnection game)
        {
            _game = game;
        }

        public IEnumerable<GameConnection> GetGameConnections()
        {
            return (new GameConnection[] { _game });
        }

        public void Subscribe()
        {
            IConnectionEvents subscriber = OperationContext.Current.GetCallbackChannel<IConnectionEvents>();
            lock (_subscribers)
            {
                if (!_subscribers.Contains(subscriber))
                {
                    _subscribers.Add(subscriber);
                }
            }
        }

        public void Unsubscribe()
        {
            IConnectionEvents subscriber = OperationContext.Current.GetCallbackChannel<IConnectionEvents>();
            lock (_subscribers)
            {
                _subscribers.Remove(subscriber);
            }
        }

        /// <summary>
        /// Tells every subscriber that the game has disconnected; a subscriber that is gone is
        /// skipped.
        /// </summary>
        public void DisconnectGame()
        {
            IConnectionEvents[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
                _subscribers.Clear();
            }
            foreach (IConnectionEvents subscriber in subscribers)
            {
                try
                {
                    subscriber.OnGameDisconnected(_game);
                }
                catch (CommunicationException)
                {
                }
                catch (TimeoutException)
                {
                }
            }
        }
    }
}
