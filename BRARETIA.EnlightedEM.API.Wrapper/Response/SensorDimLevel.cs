using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// Unlike the other response types, these fields are ints, so a non-numeric id or dim level in
    /// the JSON makes deserialization fail.
    /// </summary>
    public class SensorDimLevel
    {
        /// <summary>
        /// Id of the SENSOR.
        /// </summary>
        [JsonProperty("id")]
        public int SensorId { get; set; }

        /// <summary>
        /// Dim Level of the SENSOR.
        /// </summary>
        [JsonProperty("dimLevel")]
        public int SensorLightLevel { get; set; }
    }
}
