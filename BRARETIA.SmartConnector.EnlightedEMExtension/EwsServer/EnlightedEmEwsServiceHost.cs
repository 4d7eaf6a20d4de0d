/*
 * Hosts the embedded EWS service for this extension by serving MongooseDataExchange through the
 * IDataExchange contract. EnlightedEmProcessorBase.CreateEwsServer names this type and its
 * assembly when it creates a new server. Licensing is switched off for this host.
 */
using Ews.Server.Contract;
using Mongoose.Common;
using Mongoose.Common.Data.Licensing;
using Mongoose.Ews.Server;
using Mongoose.Ews.Server.Data;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace BRARETIA.SmartConnector.EnlightedEMExtension.EwsServer
{
    public class EnlightedEmEwsServiceHost : EwsServiceHost
    {
        /// <summary>
        /// MongooseDataExchange is passed to the base as the service implementation; the server
        /// settings come from the caller.
        /// </summary>
        public EnlightedEmEwsServiceHost(Mongoose.Ews.Server.Data.EwsServer serverConfiguration)
            : base(typeof(MongooseDataExchange), serverConfiguration)
        {
        }

        public override bool IsLicensed => false;

        public override IEnumerable<Prompt> ValidateCustomLicenseFeatures(ExtensionLicense license)
        {
            throw new NotImplementedException("Implementing class does not support licensing");
        }

        protected override void ProvisionEndpoint()
        {
            // Publishes one endpoint for IDataExchange at ServerAddress, with a binding built
            // according to whether that address uses HTTPS.
            AddServiceEndpoint(typeof(IDataExchange), CreateBinding(IsHttps), ServerAddress);
        }
    }
}
