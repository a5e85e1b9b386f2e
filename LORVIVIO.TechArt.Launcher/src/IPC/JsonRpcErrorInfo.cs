/*
 * Holds the error part of a JSON-RPC response: a numeric code, a message, and optional data that
 * is left out of the JSON when null.
 */
using Newtonsoft.Json;

namespace LORVIVIO.TechArt.Launcher.IPC
{
    public class JsonRpcErrorInfo
	{

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public object Data { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

    }

}
