namespace BRARETIA.EnlightedEM.API.Wrapper.EnlightedEmRequest
{
    /// <summary>
    /// These settings build every request. ProxyPortNumber is a string and must parse to a valid
    /// port before a proxy is used. ApiKey is a credential, so keep it out of logs.
    /// </summary>
    public interface IEnlightedEmRequest
    {
        /// <summary>
        /// This is BaseUrl in customer.emconfig
        /// </summary>
        string BaseUrl { get; set; }

        /// <summary>
        /// This is Username in customer.emconfig
        /// </summary>
        string Username { get; set; }

        /// <summary>
        /// This is ApiKey in customer.emconfig
        /// </summary>
        string ApiKey { get; set; }

        /// <summary>
        ///  Proxy Address
        /// </summary>
        string ProxyAddress { get; set; }

        /// <summary>
        /// Proxy Port Number
        /// </summary>
        string ProxyPortNumber { get; set; }
    }
}
