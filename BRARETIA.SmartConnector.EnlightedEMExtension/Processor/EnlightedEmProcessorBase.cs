/*
 * Gives Enlighted EM processors their API connection settings and a lazily connected EWS server
 * data adapter. The DataAdapter getter first tries an existing server by name and falls back to
 * creating a new one through the overridable CreateEwsServer. FindOrCreateProcessorValue reads and
 * adds processor values. Dispose releases the adapter once.
 */
using BRARETIA.SmartConnector.EnlightedEMExtension.Model;
using Mongoose.Common;
using Mongoose.Common.Attributes;
using Mongoose.Common.Data;
using Mongoose.Ews.Server.Data;
using Mongoose.Process;
using SxL.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace BRARETIA.SmartConnector.EnlightedEMExtension.Processor
{
    /// <summary>
    /// This class provides the basic functionality for a processor that interfaces with the Ews Server.
    /// </summary>
    public abstract class EnlightedEmProcessorBase : Mongoose.Process.Processor
    {
        #region Private Members

        /// <summary>
        /// Cached after the first successful get; all later reads return the same adapter until it
        /// is set again.
        /// </summary>
        private EwsServerDataAdapter _dataAdapter;
        /// <summary>
        /// Guards against disposing the adapter twice.
        /// </summary>
        private bool _disposed;
        #endregion

        #region Configuration Properties
        [Required]
        [Tooltip("BaseUrl for Enlighted Energy Manager API Server")]
        public string BaseUrl { get; set; }

        [Required]
        [Tooltip("Username to access Enlighted Energy Manager API Server")]
        public string Username { get; set; }

        [Required]
        [EncryptedString]
        [Tooltip("Api Key to access Enlighted Energy Manager API Server")]
        public string ApiKey { get; set; }

        /// <summary>
        /// Proxy address and port are optional and are passed to the API request as given.
        /// </summary>
        [Tooltip("Proxy Address")]
        public string ProxyAddress { get; set; }

        [Tooltip("Proxy Port Number")]
        public string ProxyPortNumber { get; set; }

        [Required]
        [Tooltip("Name of the EWS Server to create or connect to.")]
        public EwsServerModel EnlightedEmEwsServer { get; set; }
        #endregion

        /// <summary>
        /// The constructor makes a default model so the nested server settings are never null on a
        /// new instance.
        /// </summary>
        protected EnlightedEmProcessorBase()
        {
            EnlightedEmEwsServer = new EwsServerModel();
        }

        /// <summary>
        /// Used to connect to an existing EWS Server. 
        /// If no existing server can be connected to, a new one is created.
        /// </summary>
        protected EwsServerDataAdapter DataAdapter
        {
            get
            {
                // Returns early, so connection is attempted only while no adapter is cached.
                if (_dataAdapter != null) return _dataAdapter;
                try
                {
                    _dataAdapter = EwsServerDataAdapter.ConnectExisting(EnlightedEmEwsServer.EwsServerName, EnlightedEmEwsServer.EwsUserName, EnlightedEmEwsServer.EwsPassword);
                   
                }
                catch (ApplicationException ae)
                {
                    SxL.Common.Logger.LogError(LogCategory.Processor, ae);
                }
                //If DataAdapter is not valid, create a new connection with connection parameters
                return _dataAdapter ?? (_dataAdapter = CreateEwsServer());
            }
            set
            {
                _dataAdapter = value;
            }
        }

        /// <summary>
        /// False only when both connecting and creating give null. Reading it may create a server
        /// as a side effect.
        /// </summary>
        protected bool IsConnected
        {
            get
            {
                return DataAdapter != null;
            }
        }

        /// <summary>
        /// Creates a server hosted by EnlightedEmEwsServiceHost, given as an assembly file name and
        /// full type name; subclasses can override it.
        /// </summary>
        protected virtual EwsServerDataAdapter CreateEwsServer()
        {
            return EwsServerDataAdapter.ConnectNew(EnlightedEmEwsServer.EwsServerName, EnlightedEmEwsServer.EwsServerAddress, EnlightedEmEwsServer.EwsRealm, EnlightedEmEwsServer.EwsUserName,
                EnlightedEmEwsServer.EwsPassword, true, false, "BRARETIA.SmartConnector.EnlightedEMExtension.dll", "BRARETIA.SmartConnector.EnlightedEMExtension.EwsServer.EnlightedEmEwsServiceHost");
        }

        /// <summary>
        /// A null group or aggregate matches any value; for example
        /// FindOrCreateProcessorValue("PvFloorsList") matches that key in every group. A new value
        /// is added and saved at once, but changes made to the returned value need a later Save.
        /// </summary>
        protected ProcessorValue FindOrCreateProcessorValue(string key, string group = null, string aggregate = null)
        {
            var pv = ProcessorValueSource.Items.FirstOrDefault(x => x.Key == key && (group == null || x.Group == group) && (aggregate == null || x.Aggregate == aggregate));
            if (pv == null)
            {
                pv = new ProcessorValue { Key = key, Group = group, Aggregate = aggregate };
                ProcessorValueSource.Add(pv);
                ProcessorValueSource.Save();
            }

            return pv;
        }

        protected Prompt CreateCannotConnectPrompt()
        {
            // MayNotContinue tells the framework the run cannot go on without an adapter.
            return new Prompt { Message = "Failed to connect to a valid EwsServerDataAdapter.", Severity = PromptSeverity.MayNotContinue };
        }

        /// <summary>
        /// The base is disposed first; the flag makes repeated calls skip the adapter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (_disposed) return;
            _dataAdapter?.Dispose();
            _disposed = true;
        }
    }
}
