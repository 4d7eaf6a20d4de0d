using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// Every id is kept as a string. ParentFloorId links floors into a hierarchy and stays null
    /// when the service omits it. Building, Campus and Company hold identifiers, not nested
    /// objects, unlike CompanyDetails.Campus.
    /// </summary>
    public class FloorDetails
    {
        /// <summary>
        /// Globally unique FLOOR id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Name of the FLOOR.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Id of the Building of the Floor.
        /// </summary>
        [JsonProperty("building")]
        public string Building { get; set; }

        /// <summary>
        /// Id of the Campus of the Floor.
        /// </summary>
        [JsonProperty("campus")]
        public string Campus { get; set; }

        /// <summary>
        /// Company Name.
        /// </summary>
        [JsonProperty("company")]
        public string Company { get; set; }

        /// <summary>
        /// Description about the Floor.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Floor Plan URL.
        /// </summary>
        [JsonProperty("floorPlanUrl")]
        public string FloorPlanUrl { get; set; }

        /// <summary>
        /// Id of Parent Floor.
        /// </summary>
        [JsonProperty("parentFloorId")]
        public string ParentFloorId { get; set; }
    }
}
