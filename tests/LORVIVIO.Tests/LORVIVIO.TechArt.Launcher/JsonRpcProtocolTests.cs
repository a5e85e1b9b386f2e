/*
 * Checks how JsonRpcProtocol.CallRemoteAsync treats a JSON null result. It uses a transport that
 * answers each request synchronously inside SendMessageAsync by echoing the request's id back with
 * a fixed result.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.TechArt.Launcher.IPC;
using Xunit;

namespace LORVIVIO.Tests.TechArtLauncher
{
    /// <summary>
    /// The JSON-RPC protocol of the launcher over a transport that answers every request at once
    /// with the result given here.
    /// </summary>
    public class JsonRpcProtocolTests
    {
        private sealed class AnsweringTransport : ITransport
        {
            private readonly String _resultJson;

            public AnsweringTransport(String resultJson)
            {
                _resultJson = resultJson;
            }

            public bool IsConnected => true;

            public event EventHandler<String> OnMessageReceived;

            public Task Initialise()
            {
                return Task.FromResult(0);
            }

            public Task SendMessageAsync(String message, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The id is pulled out only when it is written as "id":"..." with no spaces. A
                // numeric or differently spaced id gives an empty group value, so the reply's id
                // would be empty.
                String id = Regex.Match(message, "\"id\":\"([^\"]*)\"").Groups[1].Value;
                // The reply is raised during the send call itself, before its completed task is
                // returned.
                OnMessageReceived?.Invoke(this, "{\"jsonrpc\":\"2.0\",\"id\":\"" + id + "\",\"result\":" + _resultJson + "}");
                return Task.FromResult(0);
            }

            public Task Shutdown()
            {
                return Task.FromResult(0);
            }

            public void Dispose()
            {
            }
        }

        [Fact]
        public async Task NullResultOfATypedCallIsNullOrAnRpcException()
        {
            JsonRpcProtocol protocol = new JsonRpcProtocol(NullLog.Default, new AnsweringTransport("null"));
            protocol.Initialise();
            RpcCallDefinition call = new RpcCallDefinition { MethodName = "FlushAndGetAllLogs", Timeout = 5000 };

            // A reference type such as IList<String> can hold the null result and is returned as
            // null. Int32 cannot hold null, so the same reply ends in an RpcException.
            Assert.Null(await protocol.CallRemoteAsync<IList<String>>(call));
            await Assert.ThrowsAsync<RpcException>(() => protocol.CallRemoteAsync<Int32>(call));
        }
    }
}
