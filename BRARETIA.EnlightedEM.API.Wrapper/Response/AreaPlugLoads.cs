using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// One plug load of an area, as GetAreaPlugLoads lists it.
    /// </summary>
    public class AreaPlugLoads
    {
        public AreaPlugLoads()
        {
        }

        public AreaPlugLoads(AreaPlugLoads plugLoad)
        {
            Id = plugLoad.Id;
        }

        /// <summary>
        /// Globally unique plug load id, which GetPlugLoadDetails and GetPlugLoadEnergy take.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
