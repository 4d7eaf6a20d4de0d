/*
 * Json.NET leaves the object-typed "area" member as a raw JSON token.
 */
using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    public class AreaOccupancyByFloor
    {
        [JsonProperty("area")]
        public object AreaOccupancyStateList { get; set; }
    }
}
