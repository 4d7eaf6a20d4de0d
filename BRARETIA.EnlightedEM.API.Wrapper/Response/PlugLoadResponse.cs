/*
 * Holds "plugload" as object, so its shape goes unchecked when deserializing.
 */
using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    public class PlugLoadResponse
    {
        [JsonProperty("plugload")]
        public object PlugLoad { get; set; }
    }
}
