/*
 * Carries JSON-RPC messages over an ITransport, acting both as caller and as callee. Each outgoing
 * call gets a fresh GUID id and is sent; the caller then polls a shared concurrent dictionary
 * until the receive handler stores the response with that id or the call's timeout cancels the
 * wait. Incoming text becomes a request or a response depending on whether it has a method field.
 * Requests are dispatched to delegates registered by name and answered with a result or an error
 * code; notifications get no reply. Initialise must run before any call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Reflection;
using System.Threading;
using System.Linq.Expressions;
using System.Linq;

namespace LORVIVIO.TechArt.Launcher.IPC
{

    public class JsonRpcProtocol : IRpcProtocol
    {
        #region Classes
        /// <summary>
        /// Custom contract resolver to exclude the result property when an error property is present.
        /// </summary>
        public class JsonRpcResultContractResolver : DefaultContractResolver
        {
            public static readonly JsonRpcResultContractResolver Instance = new JsonRpcResultContractResolver();
            /// <summary>
            /// Runs per type, not per object. Any type with a member serialized as error loses its
            /// result member entirely, so this resolver is used only when writing error responses.
            /// </summary>
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = base.CreateProperties(type, memberSerialization);

                var errorProperty = properties.FirstOrDefault(p => p.PropertyName == "error");

                if (errorProperty != null)
                {
                    return properties.Where(p => p.PropertyName != "result").ToList();
                }
                else
                {
                    return properties;
                }
            }
        }

        /// <summary>
        /// Chooses the concrete message class from the JSON shape, so one DeserializeObject call
        /// handles both requests and responses.
        /// </summary>
        public class JsonRpcMessageConverter : CustomCreationConverter<JsonRpcMessage>
        {
            /// <summary>
            /// The type-only overload cannot see the JSON, so it refuses; ReadJson uses the
            /// overload below instead.
            /// </summary>
            public override JsonRpcMessage Create(Type objectType)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Loads the whole object first so its fields can be inspected, then fills the chosen
            /// instance from a fresh reader over the same object.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JObject jObject = JObject.Load(reader);

                JsonRpcMessage target = Create(objectType, jObject);

                serializer.Populate(jObject.CreateReader(), target);

                return target;
            }

            public JsonRpcMessage Create(Type objectType, JObject jObject)
            {
                // A method property marks a request; anything else, including an error-only
                // object, is treated as a response.
                if (jObject.Property("method") != null)
                {
                    return new JsonRpcRequest();
                }
                else
                {
                    return new JsonRpcResponse();
                }
            }
        }
        #endregion

#region Constants
        private const string LOG_CONTEXT = "JsonRpcProtocol";
        #endregion

        #region Properties
        private ILog Log { get; }

        public bool IsConnected => Transport != null && Transport.IsConnected;

        public ITransport Transport { get; }

        /// <summary>
        /// Completed responses keyed by request id. HandleRpcResponse writes them from the receive
        /// path, and GetResponse removes them for the waiting caller.
        /// </summary>
        private ConcurrentDictionary<String, JsonRpcResponse> ResponseMessages { get; }

        private ConcurrentDictionary<String, Delegate> RpcImplementations { get; }
        #endregion

        #region Constructors
        public JsonRpcProtocol(ILog log, ITransport transport)
        {
            Log = log;
            Transport = transport;
            ResponseMessages = new ConcurrentDictionary<string, JsonRpcResponse>();
            RpcImplementations = new ConcurrentDictionary<string, Delegate>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns false for an empty name or a null delegate. Registering a name that already
        /// exists replaces the earlier delegate.
        /// </summary>
        public bool AddImplementation(String methodName, Delegate methodDelegate)
        {
            if (String.IsNullOrEmpty(methodName) || methodDelegate == null)
            {
                return false;
            }

            RpcImplementations[methodName] = methodDelegate;
            return true;
        }

        /// <summary>
        /// Sends the request, then converts the result. A value already of type TResult is returned
        /// as is. A null result becomes default for reference or nullable types. A JToken result is
        /// converted with ToObject.
        /// </summary>
        public async Task<TResult> CallRemoteAsync<TResult>(RpcCallDefinition rpcCallDef)
        {
            JsonRpcResponse rpcResponse = await SendRpcRequestAsync(rpcCallDef);

            if (rpcResponse.Result is TResult)
            {
                return (TResult)rpcResponse.Result;
            }

            if (rpcResponse.Result == null && default(TResult) == null)
            {
                return default(TResult);
            }

            try
            {
                if (rpcResponse.Result is JToken token)
                {
                    return token.ToObject<TResult>();
                }
            }
            catch (Exception exc)
            {
                Log.WarningCtx(LOG_CONTEXT, $"Failed to deserialize return value from RPC [{rpcCallDef.MethodName}]: {exc.Message}");
            }

            // Reached when conversion fails or the result is neither TResult nor a JToken. A null
            // result for a non-nullable TResult also raises an RpcException here.
            throw new RpcException($"Incorrect type returned from RPC: Method [{rpcCallDef.MethodName}] returned [{rpcResponse.Result?.GetType().ToString() ?? "null"}] expected [{typeof(TResult)}] (ID:{rpcResponse.Id})");
        }

        /// <summary>
        /// Still waits for the response, so remote errors and timeouts surface as RpcException, but
        /// the result is discarded.
        /// </summary>
        public async Task CallRemoteAsync(RpcCallDefinition rpcCallDef)
        {
            await SendRpcRequestAsync(rpcCallDef);
        }

        /// <summary>
        /// Runs as the transport's event handler, hence async void: the transport does not wait for
        /// it. Messages that fail to parse are logged and dropped.
        /// </summary>
        public async void HandleMessageReceivedAsync(Object sender, String message)
        {
            JsonRpcMessage rpcMsg;

            try
            {
                rpcMsg = JsonConvert.DeserializeObject<JsonRpcMessage>(message, new JsonRpcMessageConverter());
            }
            catch (Exception exc)
            {
                Log.ErrorCtx(LOG_CONTEXT,
                    $"Error parsing JSON-RPC message (message will be discarded): {exc.Message}");
                return;
            }

            // Responses are only stored, so they are handled synchronously; requests are awaited
            // because handling them may send a reply.
            if (rpcMsg is JsonRpcResponse rpcResponse)
            {
                HandleRpcResponse(rpcResponse);
            }
            else if (rpcMsg is JsonRpcRequest rpcRequest)
            {
                await HandleRpcRequestAsync(rpcRequest);
            }
        }

        /// <summary>
        /// Attaches the receive handler before starting the transport, then blocks until the
        /// transport's Initialise task completes. Calling it twice would attach the handler twice.
        /// </summary>
        public void Initialise()
        {
            this.Transport.OnMessageReceived += HandleMessageReceivedAsync;

            this.Transport.Initialise().Wait();
        }

        /// <summary>
        /// No Id is set, and nothing registers or waits for a reply.
        /// </summary>
        public async Task NotifyRemoteAsync(RpcCallDefinition rpcCallDef)
        {
            JsonRpcRequest request = new JsonRpcRequest()
            {
                Method = rpcCallDef.MethodName,
                Parameters = rpcCallDef.Arguments
            };

            string requestJson = JsonConvert.SerializeObject(request);

            await Transport.SendMessageAsync(requestJson, CancellationToken.None);
        }

        /// <summary>
        /// Detaches the handler first so no message is dispatched during teardown, then waits for
        /// the transport to shut down and disposes it.
        /// </summary>
        public void Shutdown()
        {
            Transport.OnMessageReceived -= HandleMessageReceivedAsync;
            Transport.Shutdown().Wait();
            Transport.Dispose();
        }

        /// <summary>
        /// Polls the shared dictionary every 100 ms until the id appears. Cancellation throws
        /// either from ThrowIfCancellationRequested or from Task.Delay. With a 5000 ms timeout the
        /// loop checks about fifty times before giving up.
        /// </summary>
        protected async Task<JsonRpcResponse> GetResponse(string requestId, CancellationToken cancellationToken)
        {
            while (true)
            {
                if (ResponseMessages.ContainsKey(requestId))
                {
                    JsonRpcResponse response;
                    // TryRemove both fetches and deletes, so the response does not linger in the
                    // dictionary.
                    ResponseMessages.TryRemove(requestId, out response);
                    return response;
                }
                cancellationToken.ThrowIfCancellationRequested();

                await Task.Delay(100, cancellationToken);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// GUIDs keep ids distinct across concurrent calls, which matters because responses are
        /// matched only by id.
        /// </summary>
        private String GetNewRequestId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Validates and dispatches an incoming request. Codes -32600, -32601 and -32602 are the
        /// JSON-RPC invalid request, method not found and invalid params codes. The code -1 covers
        /// anything else, such as an exception thrown by the handler itself.
        /// </summary>
        private async Task HandleRpcRequestAsync(JsonRpcRequest rpcRequest)
        {
            // Sanity check the request.
            if (String.IsNullOrEmpty(rpcRequest.Method))
            {
                await SendErrorResponseAsync(rpcRequest, -32600, $"Invalid Request: Empty method name (ID: {rpcRequest.Id}).");
                return;
            }

            if (RpcImplementations.ContainsKey(rpcRequest.Method) == false)
            {
                await SendErrorResponseAsync(rpcRequest, -32601, $"Method not found: {rpcRequest.Method}");
                return;
            }

            try
            {
                // DynamicInvoke matches the parameter array positionally against the delegate. A
                // count mismatch, an argument of the wrong type and an inaccessible target each
                // raise one of the specific exceptions caught below.
                Object result = RpcImplementations[rpcRequest.Method].DynamicInvoke(rpcRequest.Parameters);
                await SendSuccessResponseAsync(rpcRequest, result);
            }
            catch (TargetParameterCountException paramCountExc)
            {
                await SendErrorResponseAsync(rpcRequest, -32602, $"Incorrect parameter count ({rpcRequest.Parameters?.Length ?? 0}) given to call '{rpcRequest.Method}': ({paramCountExc.GetType().Name}) {paramCountExc.Message}");
            }
            catch (ArgumentException argExc)
            {
                await SendErrorResponseAsync(rpcRequest, -32602, $"Incorrect parameter(s) given to call '{rpcRequest.Method}': ({argExc.GetType().Name}) {argExc.Message}");
            }
            catch (MemberAccessException memberExc)
            {
                await SendErrorResponseAsync(rpcRequest, -32601, $"Unable to call method '{rpcRequest.Method}': ({memberExc.GetType().Name}) {memberExc.Message}");
            }
            catch (Exception exc)
            {
                // Exceptions thrown inside the handler arrive wrapped in
                // TargetInvocationException, so the inner exception's type and message are
                // reported when present.
                await SendErrorResponseAsync(rpcRequest, -1, $"({(exc.InnerException?.GetType().Name ?? exc.GetType().Name)}) {(exc.InnerException?.Message ?? exc.Message)}");
            }
        }

        /// <summary>
        /// A response with an id is stored for GetResponse, replacing any earlier entry with the
        /// same id. A response without an id cannot be matched to a caller, so it is only logged.
        /// </summary>
        private void HandleRpcResponse(JsonRpcResponse rpcResponse)
        {
            if (String.IsNullOrEmpty(rpcResponse.Id) == false)
            {
                ResponseMessages[rpcResponse.Id] = rpcResponse;
            }
            else
            {
                if (rpcResponse.IsError)
                {
                    Log.ErrorCtx(LOG_CONTEXT, $"JSON-RPC Error: {rpcResponse.Error.Message} (Error Code: {rpcResponse.Error.Code})");
                }
                else
                {
                    Log.ErrorCtx(LOG_CONTEXT, "Received an invalid response message with no ID.");
                }
            }
        }

        /// <summary>
        /// Notifications never get a reply, even on error.
        /// </summary>
        private async Task SendErrorResponseAsync(JsonRpcRequest rpcRequest, int errorCode, string errorMessage, object errorData = null)
        {
            if (rpcRequest.IsNotification)
            {
                return;
            }

            JsonRpcErrorInfo error = new JsonRpcErrorInfo()
            {
                Message = errorMessage,
                Code = errorCode
            };

            JsonRpcResponse response = new JsonRpcResponse()
            {
                Id = rpcRequest.Id,
                Error = error
            };

            // Uses the result-dropping resolver, so the error reply carries no result member.
            string responseJson = JsonConvert.SerializeObject(response, new JsonSerializerSettings
            {
                ContractResolver = JsonRpcResultContractResolver.Instance
            });

            await Transport.SendMessageAsync(responseJson, CancellationToken.None);
        }

        /// <summary>
        /// Sends a request with a fresh id and waits for its matching response. One token bounds
        /// both the send and the wait; for example, a Timeout of 3000 cancels both three seconds
        /// after the token source is created.
        /// </summary>
        private async Task<JsonRpcResponse> SendRpcRequestAsync(RpcCallDefinition rpcCallDef)
        {
            string requestId = GetNewRequestId();

            JsonRpcRequest request = new JsonRpcRequest()
            {
                Id = requestId,
                Method = rpcCallDef.MethodName,
                Parameters = rpcCallDef.Arguments
            };

            string requestJson = JsonConvert.SerializeObject(request);
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            cancellationTokenSource.CancelAfter(rpcCallDef.Timeout);

            CancellationToken cancellationToken = cancellationTokenSource.Token;

            await Transport.SendMessageAsync(requestJson, cancellationToken);

            JsonRpcResponse response;

            // Any failure while waiting, cancellation included, is reported as a timeout, with the
            // original exception as the inner exception.
            try
            {
                response = await GetResponse(requestId, cancellationToken);
            }
            catch (Exception exc)
            {
                throw new RpcException("Timed out waiting for a response", exc);
            }

            // A response carrying an error becomes an RpcException with the remote message and
            // code.
            if (response.Error != null)
            {
                throw new RpcException($"{response.Error.Message} (Error Code: {response.Error.Code})");
            }

            return response;
        }

        /// <summary>
        /// As on the error path, notifications get no reply. Otherwise the handler's return value,
        /// possibly null, is sent under the request's id.
        /// </summary>
        private async Task SendSuccessResponseAsync(JsonRpcRequest rpcRequest, object returnValue = null)
        {
            if (rpcRequest.IsNotification)
            {
                return;
            }

            JsonRpcResponse response = new JsonRpcResponse()
            {
                Id = rpcRequest.Id,
                Result = returnValue
            };

            string responseJson = JsonConvert.SerializeObject(response);
            await Transport.SendMessageAsync(responseJson, CancellationToken.None);
        }
        #endregion
    }

} // End of namespace
