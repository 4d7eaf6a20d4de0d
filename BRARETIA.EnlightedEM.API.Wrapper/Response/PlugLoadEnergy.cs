using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// Managed and unmanaged energy are two separate string readings. Their total, for example 5
    /// plus 2 giving 7, is only meaningful after both are parsed.
    /// </summary>
    public class PlugLoadEnergy
    {
        /// <summary>
        /// Energy remeasured by plug load device under Enlighted's energy management.
        /// </summary>
        [JsonProperty("managed-energy")]
        public string ManagedEnergy { get; set; }

        /// <summary>
        /// Energy sensed by the device not controlled by Enlighted.
        /// </summary>
        [JsonProperty("unmanaged-energy")]
        public string UnManagedEnergy { get; set; }
    }
}
