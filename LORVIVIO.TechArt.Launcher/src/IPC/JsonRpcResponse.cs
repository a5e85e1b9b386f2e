/*
 * Describes a JSON-RPC reply that carries a result or an error. IsError is true whenever Error is
 * set. The result field is still written when null, but a null error is left out.
 */
using Newtonsoft.Json;

namespace LORVIVIO.TechArt.Launcher.IPC
{
    public class JsonRpcResponse : JsonRpcMessage
    {

        [JsonIgnore]
        public bool IsError
        {
            get { return (null != Error); }
        }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public JsonRpcErrorInfo Error { get; set; }

        [JsonProperty("result")]
        public object Result { get; set; }

    }

}
