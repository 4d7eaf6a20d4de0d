using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// One area of a floor, as GetAllAreas lists it.
    /// </summary>
    public class AreaDetails
    {
        public AreaDetails()
        {
        }

        public AreaDetails(AreaDetails area)
        {
            Id = area.Id;
            Name = area.Name;
            Description = area.Description;
            ZoneSensorEnable = area.ZoneSensorEnable;
        }

        /// <summary>
        /// Globally unique area id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Name of the area.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Description about the area.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// "true" or "false": whether the zone sensors of the area are enabled.
        /// </summary>
        [JsonProperty("zoneSensorEnable")]
        public string ZoneSensorEnable { get; set; }
    }
}
