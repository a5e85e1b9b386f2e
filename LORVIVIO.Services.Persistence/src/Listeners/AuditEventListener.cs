using System;
using System.Threading;
using System.Threading.Tasks;
using NHibernate.Event;
using NHibernate.Persister.Entity;
using LORVIVIO.Services.Persistence.Data;

namespace LORVIVIO.Services.Persistence.Listeners
{
    /// <summary>
    /// Event listener that sets the created and modified dates on entities
    /// that implement IHasCreatedInformation or IHasModifiedInformation.
    /// </summary>
    public class AuditEventListener : IPreUpdateEventListener, IPreInsertEventListener
    {
        /// <summary>
        /// Pre-update event action, called prior to a database entry being updated.
        /// </summary>
        /// <param name="event">Event arguments.</param>
        /// <returns>Whether to veto this action or not.</returns>
        public Boolean OnPreUpdate(PreUpdateEvent @event)
        {
            // Only entities implementing IHasModifiedInformation are stamped; all others pass
            // through unchanged.
            IHasModifiedInformation entity = @event.Entity as IHasModifiedInformation;
            if (entity != null)
            {
                DateTime date = DateTime.Now;
                // Both the state array and the entity are set. NHibernate writes the row from
                // @event.State, so setting only the entity property would not reach the database.
                // Setting only the state would leave the in-memory object stale.
                this.Set(@event.Persister, @event.State, "ModifiedOn", date);
                entity.ModifiedOn = date;
            }

            // You can set this to true to veto the actions commit.
            return (false);
        }

        /// <summary>
        /// Pre-insert event action, called prior to a databse entry being inserted.
        /// </summary>
        /// <param name="event">Event arguments.</param>
        /// <returns>Whether to veto this action or not.</returns>
        public Boolean OnPreInsert(PreInsertEvent @event)
        {
            // One timestamp for both fields, so on insert CreatedOn and ModifiedOn are identical.
            // The value is local time from DateTime.Now.
            DateTime date = DateTime.Now;

            IHasCreatedInformation createdObject = @event.Entity as IHasCreatedInformation;
            if (createdObject != null)
            {
                this.Set(@event.Persister, @event.State, "CreatedOn", date);
                createdObject.CreatedOn = date;
            }

            IHasModifiedInformation modifiedObject = @event.Entity as IHasModifiedInformation;
            if (modifiedObject != null)
            {
                this.Set(@event.Persister, @event.State, "ModifiedOn", date);
                modifiedObject.ModifiedOn = date;
            }

            // You can set this to true to veto the actions commit.
            return (false);
        }

        /// <summary>
        /// Pre-update event action for asynchronous flushes; stamps the entity as OnPreUpdate does.
        /// </summary>
        /// <param name="event">Event arguments.</param>
        /// <param name="cancellationToken">Cancellation token (unused).</param>
        /// <returns>Whether to veto this action or not.</returns>
        public Task<Boolean> OnPreUpdateAsync(PreUpdateEvent @event, CancellationToken cancellationToken)
        {
            return Task.FromResult(this.OnPreUpdate(@event));
        }

        /// <summary>
        /// Pre-insert event action for asynchronous flushes; stamps the entity as OnPreInsert does.
        /// </summary>
        /// <param name="event">Event arguments.</param>
        /// <param name="cancellationToken">Cancellation token (unused).</param>
        /// <returns>Whether to veto this action or not.</returns>
        public Task<Boolean> OnPreInsertAsync(PreInsertEvent @event, CancellationToken cancellationToken)
        {
            return Task.FromResult(this.OnPreInsert(@event));
        }

        /// <summary>
        /// Private method used to set a specified property on the event argument to the new date
        /// based on the persiters entity.
        /// </summary>
        /// <param name="persister">Entity persister.</param>
        /// <param name="state">Object state.</param>
        /// <param name="propertyName">Name of the property to modify.</param>
        /// <param name="value">Date value.</param>
        private void Set(IEntityPersister persister, Object[] state, String propertyName, Object value)
        {
            // The property name must match the mapped property name exactly. An entity that
            // implements the interface but does not map the property gets an exception here, which
            // aborts the save.
            int index = Array.IndexOf(persister.PropertyNames, propertyName);
            if (index != -1)
            {
                state[index] = value;
            }
            else
            {
                ArgumentException ex = new ArgumentException("Entity doesn't contain the requested property.");
                // Records which property was missing, since the message text does not name it.
                ex.Data.Add("PropertyName", propertyName);
                throw (ex);
            }
        }
    }
}
