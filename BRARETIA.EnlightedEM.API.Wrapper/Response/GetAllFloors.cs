using System.Collections.Generic;
using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// A list of FLOOR meta data.
    /// </summary>
    public class GetAllFloors
    {
        /// <summary>
        /// This list is null, not empty, when the response has no "floor" key.
        /// </summary>
        [JsonProperty("floor")]
        public List<FloorDetails> FloorDetailsList { get; set; }
    }
}
