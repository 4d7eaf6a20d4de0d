using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// Both readings come back as strings and must be parsed before arithmetic. Each one covers
    /// only its own device kind, so sensors report zero plug-load energy and plug loads report zero
    /// lighting energy.
    /// </summary>
    public class AreaEnergyConsumption
    {
        /// <summary>
        /// Energy Lighting :Total energy remetered by all sensors in the selected area and only for sensors. This metric is only applicable for sensors, i.e. all plug load sensors are expected to have a reading of 0.
        /// </summary>
        [JsonProperty("energy-lighting")]
        public string EnergyLighting { get; set; }

        /// <summary>
        /// Plug Load:Total energy remetered by all plug loads in the selected area and only for plug loads. This metric is only applicable for plug loads, i.e. all sensors are expected to have a reading of 0.
        /// </summary>
        [JsonProperty("energy-plugload")]
        public string EnergyPlugLoad { get; set; }
    }
}
