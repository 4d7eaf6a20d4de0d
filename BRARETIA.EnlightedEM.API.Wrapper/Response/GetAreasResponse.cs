/*
 * Keeps "area" typed as object, so Json.NET stores a raw token.
 */
using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    public class GetAreasResponse{
        
        [JsonProperty("area")]
        public object Area { get; set; }
    }
}
