using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// The campus nested in CompanyDetails.
    /// </summary>
    public class CampusDetails
    {
        /// <summary>
        /// Globally unique campus id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Name of the campus.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
