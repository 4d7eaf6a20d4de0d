using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// The JSON key "energy" is shared with other energy types, so the target class alone decides
    /// which reading this is.
    /// </summary>
    public class AreaPlugLoadEnergy
    {
        /// <summary>
        /// Total energy remeasured by all plug load sensors in this area. This metric is only applicable for plug load sensors. Not supported on legacy sensors.
        /// </summary>
        [JsonProperty("energy")]
        public string PlugLoadEnergy { get; set; }
    }
}
