/*
 * Closes a WCF communication object gracefully when it can and aborts it otherwise. CloseOrAbort
 * sets a success flag only after Close returns. Its finally block sends every unsuccessful case to
 * AbortServiceChannel, which logs an abort failure and swallows it.
 */
using System;
using System.ServiceModel;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Services.Configuration.ServiceModel
{

    /// <summary>
    /// Communication object extensions.
    /// </summary>
    public static class CommunicationObjectExtensions
    {
        /// <summary>
        /// Closes or aborts a communication object.
        /// </summary>
        public static void CloseOrAbort(this ICommunicationObject communicationObject, ILog log = null)
        {
            if (communicationObject == null)
            {
                throw new ArgumentNullException(nameof(communicationObject));
            }

            bool success = false;
            try
            {
                // A faulted object is not closed: success stays false, so the finally block aborts
                // it straight away.
                if (communicationObject.State != CommunicationState.Faulted)
                {
                    communicationObject.Close();
                    success = true;
                }
            }
            catch (CommunicationException)
            {
                // Expected close failures are only logged at debug level and swallowed, and the
                // object is still aborted.
                log?.Debug("Communication exception while closing the communication object.");
            }
            catch (TimeoutException)
            {
                log?.Debug("Timeout exception while closing the communication object.");
            }
            catch (Exception)
            {
                log?.Debug("Generic exception while closing the communication object.");
                // Any other exception reaches the caller, but the finally block aborts the object
                // before it leaves.
                throw;
            }
            finally
            {
                if (!success)
                {
                    AbortServiceChannel(communicationObject, log);
                }
            }
        }

        private static void AbortServiceChannel(ICommunicationObject communicationObject, ILog log)
        {
            try
            {
                communicationObject.Abort();
            }
            catch (Exception)
            {
                log?.Debug("Failed to abort the communication object.");
            }
        }
    }
}
