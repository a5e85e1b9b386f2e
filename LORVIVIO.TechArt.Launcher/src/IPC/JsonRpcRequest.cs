/*
 * Describes a JSON-RPC call by method name and optional positional params. A request with a null
 * id counts as a notification, and its JSON then has no id field at all.
 */
using Newtonsoft.Json;

namespace LORVIVIO.TechArt.Launcher.IPC
{
    public class JsonRpcRequest : JsonRpcMessage
    {

        [JsonIgnore]
        public bool IsNotification
        {
            get { return (Id == null); }
        }

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("params", NullValueHandling = NullValueHandling.Ignore)]
        public object[] Parameters { get; set; }

    }

}
