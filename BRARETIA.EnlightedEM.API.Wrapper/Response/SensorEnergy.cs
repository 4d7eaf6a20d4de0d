using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// The reading is a string and stays empty or zero for sensors that do not report remeasured
    /// energy.
    /// </summary>
    public class SensorEnergy
    {
        /// <summary>
        /// Energy consumed by sensor for the time period. Note: remeasured-energy is only communicated by specific sensor SKUs.
        /// </summary>
        [JsonProperty("energy")]
        public string SensorEnergyConsumption { get; set; }
    }
}
