using System;
using System.Linq;
using System.Threading.Tasks;
using Cryptshare.API;
using NLog;
using NLog.Targets;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.CryptshareClient;
using Brirotro.TelneVia.Custom;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Utils;

namespace Brirotro.TelneVia.Logging
{
    /// <summary>
    /// Provides the ability to propagate logs to the configured Cryptshare server.
    /// </summary>
    public class RemoteLogging
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Identifies the NLog logging target that is responsible for remote logging.
        /// </summary>
        private const string REMOTE_LOGGING_TARGET_IDENTIFIER = "RemoteLoggingTarget";
        private readonly IUserSettingsService _userSettingsService;
        private readonly IClientProvider _clientProvider;

        /// <summary>
        /// A unique identifier that reflects the current client instance; all logs originating from this instance are tagged with this identifier.
        /// </summary>
        internal string ClientId { get; private set; }
        /// <summary>
        /// The URI of the Cryptshare server that logs must be propagated to.
        /// </summary>
        internal string TargetServerUrl { get; private set; }
        /// <summary>
        /// The lowest log level that must be propagated to the remote logging target.
        /// </summary>
        internal CryptshareLogLevel LogLevel { get; private set; }
        /// <summary>
        /// Whether remote logging has been enabled.
        /// </summary>
        internal bool IsRemoteLoggingEnabled => LogManager.Configuration.AllTargets.Any(target => target.Name == REMOTE_LOGGING_TARGET_IDENTIFIER);

        internal RemoteLogging() : this(PersistentDataModelUserSettings.Instance, new ClientProvider()) { }

        internal RemoteLogging(IUserSettingsService userSettingsService, IClientProvider clientProvider)
        {
            _userSettingsService = Args.AsRequired(userSettingsService, nameof(userSettingsService));
            _clientProvider = Args.AsRequired(clientProvider, nameof(clientProvider));
        }

        /// <summary>
        /// Determines whether a default user account is configured and logging configuration is available.
        /// 
        /// In order to guard against invalid logging configurations, both <cref cref="ClientId"/>,
        /// <cref cref="TargetServerUrl"/>, and <cref cref="LogLevel"/> must be present.
        /// 
        /// Logging to a remote server is enabled if these parameters are available.
        /// </summary>
        internal async Task Configure()
        {
            var client = TryGetDefaultUserAccountClient();
            if (client == null)
            {
                _logger.Warn("Not configuring remote logging; no user account and/or remote logging configuration available.");
                return;
            }

            var clientUsedByRemoteLogging = false;
            try
            {
                await client.Authenticate();

                var loggingSettings = await client.GetLoggingSettings();
                PopulateLogSettingsForApplicationWideUse(client, loggingSettings);

                if (loggingSettings.LogToServer)
                {
                    AddRemoteLoggingTarget(async (logEntries) => await client.SendLog(logEntries), ControllerLoggingStatic.MapCryptshareLogLevelToNlogLogLevel(LogLevel));
                    clientUsedByRemoteLogging = true;
                }
            }
            catch (CryptshareException e)
            {
                _logger.Warn(e, "Failed to configure remote logging.");
            }
            finally
            {
                // the remote logging target sends with the client, so it stays open for it
                if (!clientUsedByRemoteLogging)
                    client.Close();
            }
        }

        private void PopulateLogSettingsForApplicationWideUse(Cryptshare.API.IClient client, LoggingSettings loggingSettings)
        {
            ClientId = client.ClientId;
            TargetServerUrl = client.ServerUrl;
            LogLevel = LogHelper.ToCsoLogLevel(loggingSettings.Level);
        }

        private static void AddRemoteLoggingTarget(Func<System.Collections.Generic.ICollection<LogEntry>, Task> operation, NLog.LogLevel logLevel)
        {
            var methodCallTarget = new MethodCallTarget(REMOTE_LOGGING_TARGET_IDENTIFIER, async (logEvent, parms) =>
            {
                var entries = new[] { new LogEntry(logEvent.Level.ToCryptshareLevel(), logEvent.FormattedMessage) };
                try
                {
                    await operation(entries);
                }
                catch (Exception e)
                {
                    LogManager.Configuration.RemoveTarget(REMOTE_LOGGING_TARGET_IDENTIFIER);
                    LogManager.ReconfigExistingLoggers();
                    _logger.Warn(e, "Failed to perform remote logging; target disabled.");
                }
            });
            LogManager.Configuration.AddTarget(methodCallTarget);
            LogManager.Configuration.AddRule(logLevel, NLog.LogLevel.Fatal, REMOTE_LOGGING_TARGET_IDENTIFIER);
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Attempts to open a User Account-based Cryptshare API Client, which may ultimately fail (e.g. if logged out).
        /// 
        /// If no default User Account is available, or if required client information (e.g. client store location) is not
        /// specified, no client will be returned.
        /// </summary>
        private Cryptshare.API.IClient TryGetDefaultUserAccountClient()
        {
            var defaultUserAccount = _userSettingsService.UserAccounts.FirstOrDefault();
            if (defaultUserAccount == null)
            {
                return null;
            }
            if (defaultUserAccount.EMailAddress == null || defaultUserAccount.ServerUrl == null || _userSettingsService.ClientStoreLocation == null)
            {
                _logger.Warn("User account information is incomplete; assuming no user account is available.");
                return null;
            }

            try
            {
                var csNetworkConnection = new CS4OutlookConnection(new WebServiceUri(defaultUserAccount.ServerUrl));
                return _clientProvider.Get(defaultUserAccount.EMailAddress, csNetworkConnection, _userSettingsService.ClientStoreLocation);
            }
            catch (CryptshareException e)
            {
                _logger.Warn(e, "Failed to create Client from default user account; assuming no user account is available.");
                return null;
            }
        }
    }
}
