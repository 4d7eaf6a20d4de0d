using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// Both counts arrive as strings. The outage ratio is OutSensors divided by TotalSensors, so 3
    /// of 12 gives 0.25, and a zero total must be guarded. The JSON key for OutSensors starts with
    /// a capital letter.
    /// </summary>
    public class AreaOutage
    {
        /// <summary>
        /// Total fixtures under an area 
        /// </summary>
        [JsonProperty("totalSensors")]
        public string TotalSensors { get; set; }

        /// <summary>
        /// Outage fixtures under an area
        /// </summary>
        [JsonProperty("OutSensors")]
        public string OutSensors { get; set; }
    }
}
