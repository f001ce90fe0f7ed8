/*
 * Supplies the EWS server connection for the connector, with its credentials and address held as
 * configuration properties. Validation rejects a user name equal to the password. DataAdapter
 * lazily connects to a named existing server and falls back to CreateEwsServer, which subclasses
 * override to create one. The adapter is cached after the first success, reading IsConnected
 * triggers that lookup, and Dispose releases the adapter once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Ews.Client;
using Ews.Common;
using Mongoose.Ews.Server.Data;
using Mongoose.Ews.Server;
using Mongoose.Process.Ews;
using Mongoose.Common;
using Mongoose.Common.Attributes;
using SxL.Common;
using System.ComponentModel;

namespace BRARETIA.TeltonikaSMSAlarmConnector
{
    /// <summary>
    /// Derived processors use DataAdapter and IsConnected and override CreateEwsServer; without an
    /// override, no server is ever created.
    /// </summary>
    public abstract class SMSProcessorBase : DataStore
    {
        [Required, DefaultValue("SMSTeltonica"), Tooltip("Name of the EWS Server to connect to or bootstrap")]
        public string ServerName { get; set; }

        [Required,EncryptedString]
        [DefaultValue("admin")]
        public string UserName { get; set; }

        [Required, EncryptedString]
        [DefaultValue("Admin!23")]
        public string Password { get; set; }

        [Required, DefaultValue("http://localhost:8094"), Tooltip("Default HTTP address to configure when bootstraping the EWS Server")]
        public string EwsAddress { get; set; }

        private EwsServerDataAdapter _dataAdapter;
        private bool _disposed;

        /// <summary>
        /// Yields the equality error first, then every base validation result. The comparison is
        /// case-sensitive and is skipped when either value is empty.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password) && UserName == Password)
            {
                yield return new ValidationResult("UserName and Password cannot be the same", new[] { "UserName", "Password" });
            }

            foreach (var validationResult in base.Validate(validationContext))
            {
                yield return validationResult;
            }
        }

        /// <summary>
        /// Connect to an existing EWS Server instance and if that fails and 
        /// then try to create one.
        /// </summary>
        protected EwsServerDataAdapter DataAdapter
        {
            // Returns the cached adapter when one is set; otherwise every access retries the
            // connection.
            get
            {
                //check if already connected and return 
                if (_dataAdapter != null)
                {
                    return _dataAdapter;
                }
                //Will check server address and try connect 
                try
                {
                    _dataAdapter = EwsServerDataAdapter.ConnectExisting(ServerName, UserName, Password);
                        
                }
                catch (ApplicationException ex)
                {
                    Logger.LogError(LogCategory.Processor, ex);
                }

                // Caches whatever CreateEwsServer returns. A null result leaves the cache empty,
                // so the next access tries to connect again.
                return _dataAdapter ?? (_dataAdapter = CreateEwsServer());
            }
            set
            {
                _dataAdapter = value;
            }
        }
        protected bool IsConnected
        {
            // Reading this runs the DataAdapter getter, so it may connect to or create a server as
            // a side effect.
            get { return DataAdapter != null; }
        }

        /// <summary>
        /// Returns null here, so this class alone yields no adapter when no existing server is
        /// found.
        /// </summary>
        protected virtual EwsServerDataAdapter CreateEwsServer()
        {
            return null;
        }

        protected Prompt CreateCannotConnectPrompt()
        {
            return new Prompt
            {
                Message = "Failed to connect to a valid EwsServerDataAdapter.",
                Severity = PromptSeverity.MayNotContinue
            };
        }

        /// <summary>
        /// Base disposal runs on every call, but the flag ensures the adapter is disposed at most
        /// once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (_disposed)
            {
                return;
            }

            if (_dataAdapter != null)
            {
                _dataAdapter.Dispose();
            }

            _disposed = true;
        }
    }
}
