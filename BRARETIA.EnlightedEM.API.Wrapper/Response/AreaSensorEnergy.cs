using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// The value is a string covering lighting only, and it comes from the same "energy" key that
    /// AreaPlugLoadEnergy and SensorEnergy also read.
    /// </summary>
    public class AreaSensorEnergy
    {
        /// <summary>
        /// Energy consumed by lights for the time period is a summation of remeasured energy by all sensors (i.e. not energy consumed by plug loads). Note: remeasured-energy is only communicated by specific sensor SKUs.
        /// </summary>
        [JsonProperty("energy")]
        public string SensorEnergy { get; set; }
    }
}
