// Stand-in for the integration host's EWS types: the enums, the data exchange contract and the
// service host base. It records the endpoints a host provisions and serves no SOAP. See README.md.
using Ews.Server.Contract;
using Mongoose.Common;
using Mongoose.Common.Data.Licensing;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Ews.Common
{
    public enum EwsContainerTypeEnum
    {
        Folder
    }

    public enum EwsValueTypeEnum
    {
        String,
        Boolean,
        Double,
        Integer
    }

    public enum EwsValueWriteableEnum
    {
        ReadOnly
    }

    public enum EwsValueForceableEnum
    {
        NotForceable
    }

    public enum EwsValueStateEnum
    {
        Good
    }
}

namespace Ews.Server.Contract
{
    /// <summary>
    /// The contract that an EWS endpoint serves; its SOAP operations belong to the real host.
    /// </summary>
    public interface IDataExchange
    {
    }
}

namespace Mongoose.Ews.Server
{
    /// <summary>
    /// The host's implementation of the data exchange contract.
    /// </summary>
    public class MongooseDataExchange : IDataExchange
    {
    }

    public abstract class EwsServiceHost
    {
        private readonly Data.EwsServer _server;

        protected EwsServiceHost(Type serviceType, Data.EwsServer serverConfiguration)
        {
            _server = serverConfiguration;
        }

        /// <summary>
        /// The endpoints that ProvisionEndpoint added.
        /// </summary>
        public List<(Type Contract, Binding Binding, string Address)> Endpoints { get; } = new List<(Type, Binding, string)>();

        public abstract bool IsLicensed { get; }

        public abstract IEnumerable<Prompt> ValidateCustomLicenseFeatures(ExtensionLicense license);

        protected abstract void ProvisionEndpoint();

        protected string ServerAddress => _server.Address;

        protected bool IsHttps => ServerAddress.StartsWith("https:", StringComparison.OrdinalIgnoreCase);

        protected Binding CreateBinding(bool isHttps)
        {
            return new BasicHttpBinding(isHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
        }

        protected void AddServiceEndpoint(Type contract, Binding binding, string address)
        {
            Endpoints.Add((contract, binding, address));
        }

        /// <summary>
        /// No extension licence is installed here, so a host that reports itself licensed is refused.
        /// </summary>
        public void Open()
        {
            if (IsLicensed)
            {
                throw new InvalidOperationException("No extension licence is installed for this EWS service host.");
            }
            ProvisionEndpoint();
        }
    }
}
