namespace BRARETIA.EnlightedEM.API.Wrapper.EnlightedEmRequest
{
    /// <summary>
    /// The settings that the processors fill from their configuration and hand to EnlightedEmService.
    /// </summary>
    public class EnlightedEmRequest : IEnlightedEmRequest
    {
        public string BaseUrl { get; set; }

        public string Username { get; set; }

        public string ApiKey { get; set; }

        public string ProxyAddress { get; set; }

        public string ProxyPortNumber { get; set; }
    }
}
