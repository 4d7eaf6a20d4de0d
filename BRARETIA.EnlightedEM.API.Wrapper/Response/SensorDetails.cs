using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// Every reading is a string. LastCommunicationTime is epoch milliseconds, so 60000 means one
    /// minute after the epoch. Temperature is in Fahrenheit and must be converted if Celsius is
    /// needed.
    /// </summary>
    public class SensorDetails
    {
        /// <summary>
        /// Globally unique sensor id.
        ///Note
        ///This is a globally unique Id generate by Enlighted.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Name of the sensor.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Sensed instant sensor power in watts.
        /// </summary>
        [JsonProperty("power")]
        public string Power { get; set; }

        /// <summary>
        /// Sensed temperature by the sensor in degrees Fahrenheit.
        /// </summary>
        [JsonProperty("temperature")]
        public string Temperature { get; set; }

        /// <summary>
        /// Sensed light level.
        /// </summary>
        [JsonProperty("lightLevel")]
        public string LightLevel { get; set; }

        /// <summary>
        /// The time at which the sensor communicated its last state. The time is a epoch time in milliseconds. The latest value will always be returned.
        /// </summary>
        [JsonProperty("lastCommunicationTime")]
        public string LastCommunicationTime { get; set; }
    }
}
