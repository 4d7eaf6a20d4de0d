/*
 * Deserializes one page of a floor's sensor dim levels, together with its paging counters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    public class SensorDimLevelByFloor
    {
        [JsonProperty("sensor")]
        public List<SensorDimLevel> SensorsDimLevels { get; set; }

        /// <summary>
        /// For these paging fields, a JSON member that is absent leaves the int at zero.
        /// </summary>
        [JsonProperty("page")]
        public int Page { get; set; }
        [JsonProperty("records")]
        public int Records { get; set; }
        [JsonProperty("total")]
        public int Total { get; set; }
    }
}
