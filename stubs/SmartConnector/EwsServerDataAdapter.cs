// Stand-in for the integration host's EWS server data: the servers of this process, their
// folders and values, kept in memory, and the service host each one starts. See README.md.
using Mongoose.Ews.Server.Data;
using Mongoose.Ews.Server.Data.Shared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Ews.Common;

namespace Mongoose.Ews.Server.Data.Shared
{
    public class EwsServerMethods
    {
        public bool AcknowledgeAlarmEvents { get; set; }
        public bool ForceValues { get; set; }
        public bool GetAlarmEventTypes { get; set; }
        public bool GetAlarmEvents { get; set; }
        public bool GetAlarmHistory { get; set; }
        public bool GetEnums { get; set; }
        public bool GetHierarchicalInformation { get; set; }
        public bool GetUpdatedAlarmEvents { get; set; }
        public bool UnforceValues { get; set; }
        public bool GetContainerItems { get; set; }
        public bool GetHistory { get; set; }
        public bool GetItems { get; set; }
        public bool GetNotification { get; set; }
        public bool GetValues { get; set; }
        public bool GetWebServiceInformation { get; set; }
        public bool Renew { get; set; }
        public bool SetValues { get; set; }
        public bool Subscribe { get; set; }
        public bool Unsubscribe { get; set; }
    }
}

namespace Mongoose.Ews.Server.Data
{
    public class EwsServer
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Realm { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ServiceHostAssembly { get; set; }
        public string ServiceHostType { get; set; }
        public bool IsRunning { get; set; }
        public bool IsAutoStart { get; set; }
        public bool AllowCookies { get; set; }
        public int PageSize { get; set; }
        public string RootContainerItemAlternateId { get; set; }
        public string RootContainerItemDescription { get; set; }
        public EwsServerMethods SupportedMethods { get; set; }

        /// <summary>
        /// The service host that StartServer created and opened.
        /// </summary>
        public EwsServiceHost ServiceHost { get; set; }

        internal List<EwsContainerItem> Containers { get; } = new List<EwsContainerItem>();
        internal List<EwsValueItem> Values { get; } = new List<EwsValueItem>();
    }

    public class EwsContainerItem
    {
        public string AlternateId { get; set; }
        public string Name { get; set; }
        public IList<EwsContainerItem> ContainerItems { get; } = new List<EwsContainerItem>();
        public IList<EwsValueItem> ValueItems { get; } = new List<EwsValueItem>();
    }

    public class EwsValueItem
    {
        public string AlternateId { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A connection to one EWS server of this process, found by name.
    /// </summary>
    public class EwsServerDataAdapter : IDisposable
    {
        private static readonly Dictionary<string, EwsServer> Servers = new Dictionary<string, EwsServer>();

        private EwsServerDataAdapter(EwsServer server)
        {
            Server = server;
        }

        public EwsServer Server { get; }

        public static EwsServerDataAdapter ConnectExisting(string serverName, string userName, string password)
        {
            lock (Servers)
            {
                if (Servers.TryGetValue(serverName, out var server) && server.UserName == userName && server.Password == password)
                {
                    return new EwsServerDataAdapter(server);
                }
            }
            throw new ApplicationException($"No EWS server named '{serverName}' has these credentials.");
        }

        public static EwsServerDataAdapter ConnectNew(string serverName, string address, string realm, string userName, string password,
            bool isAutoStart, bool allowCookies, string serviceHostAssembly, string serviceHostType)
        {
            var server = new EwsServer
            {
                Name = serverName, Address = address, Realm = realm, UserName = userName, Password = password,
                IsAutoStart = isAutoStart, AllowCookies = allowCookies, ServiceHostAssembly = serviceHostAssembly, ServiceHostType = serviceHostType
            };
            lock (Servers)
            {
                if (!Servers.TryAdd(serverName, server))
                {
                    throw new ApplicationException($"An EWS server named '{serverName}' already exists.");
                }
            }
            return new EwsServerDataAdapter(server);
        }

        /// <summary>
        /// Creates the service host type named at ConnectNew, with this server, and opens it.
        /// </summary>
        public void StartServer()
        {
            var type = Assembly.Load(Path.GetFileNameWithoutExtension(Server.ServiceHostAssembly)).GetType(Server.ServiceHostType, true);
            var host = (EwsServiceHost)Activator.CreateInstance(type, Server);
            host.Open();
            Server.ServiceHost = host;
            Server.IsRunning = true;
        }

        public void ModifyServerIsAutoStart(bool isAutoStart) => Server.IsAutoStart = isAutoStart;

        public void ModifyServerAllowCookies(bool allowCookies) => Server.AllowCookies = allowCookies;

        public void ModifyServerPageSize(int pageSize) => Server.PageSize = pageSize;

        public void ModifyServerRootContainerItemAlternateId(string alternateId) => Server.RootContainerItemAlternateId = alternateId;

        public void ModifyServerRootContainerItemDescription(string description) => Server.RootContainerItemDescription = description;

        public void ModifyServerSupportedMethods(EwsServerMethods methods) => Server.SupportedMethods = methods;

        public IEnumerable<EwsContainerItem> ContainerItems
        {
            get
            {
                lock (Server)
                {
                    return Server.Containers.ToArray();
                }
            }
        }

        public IEnumerable<EwsValueItem> ValueItems
        {
            get
            {
                lock (Server)
                {
                    return Server.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// A null parent puts the folder at the root.
        /// </summary>
        public EwsContainerItem AddContainerItem(string alternateId, string name, string description, EwsContainerTypeEnum type, EwsContainerItem parent)
        {
            var item = new EwsContainerItem { AlternateId = alternateId, Name = name };
            lock (Server)
            {
                Server.Containers.Add(item);
                parent?.ContainerItems.Add(item);
            }
            return item;
        }

        public void ModifyContainerItemName(string alternateId, string name)
        {
            ContainerItems.First(x => x.AlternateId == alternateId).Name = name;
        }

        public EwsValueItem AddValueItem(string alternateId, string name, string description, EwsValueTypeEnum type, EwsValueWriteableEnum writeable,
            EwsValueForceableEnum forceable, EwsValueStateEnum state, string unit, EwsContainerItem parent)
        {
            var item = new EwsValueItem { AlternateId = alternateId, Name = name, Unit = unit };
            lock (Server)
            {
                Server.Values.Add(item);
                parent.ValueItems.Add(item);
            }
            return item;
        }

        public void ModifyValueItemUnit(EwsValueItem item, string unit)
        {
            item.Unit = unit;
        }

        /// <summary>
        /// Stores the value as invariant text, e.g. 21.5 as "21.5" and true as "True".
        /// </summary>
        public EwsValueItem ModifyValueItemValue(EwsValueItem item, object value)
        {
            item.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            return item;
        }

        /// <summary>
        /// The server and its items stay in the process; only this connection ends.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace SmartConnector.Utilities.EwsServer
{
    public class EwsItemManager
    {
        public EwsServerDataAdapter DataAdapter { get; set; }
    }
}
