using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// One area's occupancy state, as GetAreaOccupancyByFloor lists it: the raw code the service sends.
    /// </summary>
    public class AreaOccupancyDetails
    {
        public AreaOccupancyDetails()
        {
        }

        public AreaOccupancyDetails(AreaOccupancyDetails area)
        {
            Id = area.Id;
            OccupancyState = area.OccupancyState;
        }

        /// <summary>
        /// Globally unique area id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Occupancy code of the area: 0, 1, -1, -2 or -3.
        /// </summary>
        [JsonProperty("occupancyState")]
        public string OccupancyState { get; set; }
    }
}
