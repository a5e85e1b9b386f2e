/*
 * Sends telemetry to Elasticsearch as one bulk request per distinct service address. SendAsync
 * groups the messages by their context's service address, builds a client for that address, and
 * turns each message into an index operation whose index name comes from its compartment key. It
 * then awaits the bulk call and reports transport or per-item failures through the shared message
 * source instead of throwing. Groups are sent one after another, so an exception in a later group
 * leaves the earlier groups already written.
 */
using Elasticsearch.Net;
using Nest;
using LORVIVIO.Telemetry.DataContracts;
using LORVIVIO.Telemetry.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LORVIVIO.Telemetry.Channels
{
    internal class ElasticsearchDispatcher : ITelemetryDispatcher
    {
        /// <summary>
        /// Requires a message source because every bulk response is reported through it; null
        /// throws ArgumentNullException.
        /// </summary>
        internal ElasticsearchDispatcher(MessageSource messageSource)
        {
            if (messageSource == null)
            {
                throw new ArgumentNullException(nameof(messageSource));
            }

            _messageSource = messageSource;
        }

        public async Task SendAsync(IList<ITelemetry> telemetryMessages)
        {
            // GroupBy keeps the order in which addresses first appear and the message order within
            // each group; for example, A(addr1), B(addr2), C(addr1) gives addr1:[A, C] and then
            // addr2:[B].
            var groupedTelemetryMessagesByAddress = telemetryMessages.GroupBy(item => item.Context.ServiceAddress);

            foreach (var grouping in groupedTelemetryMessagesByAddress)
            {
                // A fresh client is built for each group from the address alone, so no settings
                // beyond the library defaults apply.
                IElasticClient elasticClient = CreateElasticClient(grouping.Key);
                BulkRequest request = CreateBulkRequest(grouping);
                // ConfigureAwait(false) lets the continuation run without the caller's
                // synchronization context, which matters because the channel's Flush blocks on
                // this task.
                BulkResponse response = await elasticClient.BulkAsync(request).ConfigureAwait(false);
                // Failures are only logged here, so SendAsync completes normally even when some
                // items were rejected.
                ProcessBulkResponse(response);
            }
        }

        private IList<IBulkOperation> CreateBulkOperations(IEnumerable<ITelemetry> telemetryMessages)
        {
            List<IBulkOperation> operations = new List<IBulkOperation>();

            foreach (ITelemetry telemetryMessage in telemetryMessages)
            {
                IBulkOperation operation = CreateBulkOperation(telemetryMessage);
                operations.Add(operation);
            }

            return operations;
        }

        /// <summary>
        /// Indexes each supported record type (Elasticsearch 7 keeps one document type per index,
        /// so none is named); any other ITelemetry implementation throws and aborts the whole batch.
        /// </summary>
        private IBulkOperation CreateBulkOperation(ITelemetry telemetryMessage)
        {
            IBulkOperation result;

            if (telemetryMessage is EventTelemetry eventTelemetry)
            {
                result = new BulkIndexOperation<EventTelemetry>(eventTelemetry);
            }
            else if (telemetryMessage is ExceptionTelemetry exceptionTelemetry)
            {
                result = new BulkIndexOperation<ExceptionTelemetry>(exceptionTelemetry);
            }
            else if (telemetryMessage is DependencyTelemetry dependencyTelemetry)
            {
                result = new BulkIndexOperation<DependencyTelemetry>(dependencyTelemetry);
            }
            else
            {
                throw new NotSupportedException("Unsupported telemetry type encountered.");
            }

            // Elasticsearch index names must be lowercase, so a compartment key of "Sales" gives
            // "telemetry_sales_incoming"; ToLower uses the current culture.
            result.Index = "telemetry_" + telemetryMessage.Context.CompartmentKey.ToLower() + "_incoming";
            return result;
        }

        private BulkRequest CreateBulkRequest(IEnumerable<ITelemetry> telemetryMessages)
        {
            // Refresh.True makes the written documents searchable as soon as the bulk call
            // returns.
            BulkRequest request = new BulkRequest
            {
                Refresh = Refresh.True,
                Operations = new BulkOperationsCollection<IBulkOperation>(CreateBulkOperations(telemetryMessages))
            };

            return request;
        }

        private IElasticClient CreateElasticClient(Uri serviceAddress)
        {
            ConnectionSettings settings = new ConnectionSettings(serviceAddress);
            return new ElasticClient(settings);
        }

        private void ProcessBulkResponse(BulkResponse response)
        {
            // OriginalException is set when the call itself failed, so there are no per-item
            // results to inspect and the method returns after one log entry.
            if (response.OriginalException != null)
            {
                _messageSource.ServerErrorProcessingTelemetryMessages(response.OriginalException.Message);
                return;
            }

            // Errors is true when at least one item was rejected; each rejected item is logged
            // with its operation, error text, index, type and HTTP status.
            if (response.Errors == true)
            {
                foreach (var itemWithError in response.ItemsWithErrors)
                {
                    _messageSource.ServerErrorResponseReceived(
                        itemWithError.Operation, 
                        itemWithError.Error.ToString(), 
                        itemWithError.Index, 
                        itemWithError.Type, 
                        itemWithError.Status);
                }
            }
        }

        private readonly MessageSource _messageSource;
    }
}
