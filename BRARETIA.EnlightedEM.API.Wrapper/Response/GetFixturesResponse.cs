/*
 * Keeps "fixture" untyped, leaving Json.NET's raw token for callers to inspect.
 */
using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    public class GetFixturesResponse
    {
        [JsonProperty("fixture")]
        public object Fixtures { get; set; }
    }
}
