/*
 * Holds the settings the processor uses to find or create its embedded EWS server.
 * EnlightedEmProcessorBase first connects to an existing server by name, user name and password.
 * It falls back to creating one with the address and realm as well. The DefaultValue attributes
 * give the starting values shown for configuration.
 */
using Mongoose.Common;
using Mongoose.Common.Attributes;
using Mongoose.Ews.Server.Data;
using Newtonsoft.Json;
using SxL.Common;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace BRARETIA.SmartConnector.EnlightedEMExtension.Model
{
    /// <summary>
    /// This defines the connection details for the embedded EWS Service.
    /// </summary>
    public class EwsServerModel : ITraversable
    {
        /// <summary>
        /// Read only when a new server is created; connecting to an existing server does not use
        /// the address.
        /// </summary>
        [Required]
        [DefaultValue("http://localhost:51351/EcoStruxure/DataExchange")]
        public string EwsServerAddress { get; set; }

        /// <summary>
        /// Like the address, the realm is passed only to ConnectNew.
        /// </summary>
        [DefaultValue("Key")]
        public string EwsRealm { get; set; }

        /// <summary>
        /// The lookup key for ConnectExisting; a name that matches no server leads the processor
        /// base to create a new server under this name.
        /// </summary>
        [Required]
        [DefaultValue("EnlightedEmServer")]
        public string EwsServerName { get; set; }

        [Required]
        [DefaultValue("")]
        [Tooltip("The username for the EWS Server.")]
        public string EwsUserName { get; set; }

        [Required]
        [DefaultValue("")]
        [EncryptedString]
        [Tooltip("The password for the EWS Server.")]
        public string EwsPassword { get; set; }
    }
}
