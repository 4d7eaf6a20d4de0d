using System.Collections.Generic;
using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// A list of SENSORS located on a FLOOR.
    /// </summary>
    public class SensorDetailsByFloor
    {
        /// <summary>
        /// This list is null, not empty, when the response has no "sensor" key.
        /// </summary>
        [JsonProperty("sensor")]
        public List<SensorDetails> SensorDetails { get; set; }
    }
}
