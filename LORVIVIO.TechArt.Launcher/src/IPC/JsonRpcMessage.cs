/*
 * Base for every JSON-RPC message, holding the id and the protocol version, which defaults to
 * "2.0"; a null id is left out of the JSON.
 */
using Newtonsoft.Json;

namespace LORVIVIO.TechArt.Launcher.IPC
{
    public abstract class JsonRpcMessage
    {
        
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("jsonrpc")]
        public string JsonRpc { get; set; } = "2.0";
    }

}
