using Newtonsoft.Json;

namespace BRARETIA.EnlightedEM.API.Wrapper.Response
{
    /// <summary>
    /// Campus deserializes into a nested object, while every other field is a flat string. Any
    /// field absent from the JSON stays null.
    /// </summary>
    public class CompanyDetails
    {
        /// <summary>
        /// Globally unique company id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Unique name of the company.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// This is the address of company.
        /// </summary>
        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// This is the contact of company.
        /// </summary>
        [JsonProperty("contact")]
        public string Contact { get; set; }

        /// <summary>
        /// This is email of Company.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// This Campus Details of Company.
        /// </summary>
        [JsonProperty("campus")]
        public CampusDetails Campus { get; set; }
    }
}
