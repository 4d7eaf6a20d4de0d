/*
 * Maps an area's "occupancyState" JSON member onto a plain string.
 */
using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    public class AreaOccupancyState
    {
        [JsonProperty("occupancyState")]
        public string OccupancyState { get; set; }
    }
}
