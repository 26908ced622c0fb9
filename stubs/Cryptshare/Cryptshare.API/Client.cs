// Stand-in for the Cryptshare .NET client (Cryptshare.API), written for this project.
// A Client is one user (e-mail address) on one server. Its identity (client id, verification token per
// server and user) lives in "client.store" in the store folder. The server stand-in hands a new client
// its token on its first request; the client is verified once it confirms the code the server "mails".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cryptshare.API.Communication;
using Cryptshare.API.Generic.Const;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cryptshare.API
{
    public interface IClient
    {
        string ClientId { get; }
        string ServerUrl { get; }
        CheckVerificationResult CheckVerification();
        RecipientQuickState RequestRecipientQuickState(string transferId);
        Task Authenticate();
        Task<LoggingSettings> GetLoggingSettings();
        Task SendLog(ICollection<LogEntry> logEntries);
        void Close();
    }

    public class Client : IClient
    {
        private static readonly object s_storeLock = new object();
        private readonly string _email;
        private readonly CultureInfo _language;
        private readonly CryptshareConnection _connection;
        private readonly string _storeFile;
        private readonly ServerChannel _channel;
        private string _clientId;
        private string _token;
        private volatile bool _cancelRequested;

        public Client(string userEmailAddress, CryptshareConnection connection, string storePath)
            : this(userEmailAddress, CultureInfo.CurrentUICulture, connection, storePath, ProtectionScope.CurrentUser) { }

        public Client(string userEmailAddress, CryptshareConnection connection, string storePath, ProtectionScope protectionScope)
            : this(userEmailAddress, CultureInfo.CurrentUICulture, connection, storePath, protectionScope) { }

        public Client(string userEmailAddress, CultureInfo language, CryptshareConnection connection, string storePath, ProtectionScope protectionScope)
        {
            if (string.IsNullOrEmpty(userEmailAddress)) throw new ArgumentNullException(nameof(userEmailAddress));
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _email = userEmailAddress.Trim();
            _language = language ?? CultureInfo.InvariantCulture;
            _channel = new ServerChannel(connection.ServiceUri.ClientServiceUrl);
            _storeFile = string.IsNullOrEmpty(storePath) ? null : Path.Combine(storePath, "client.store");
            lock (s_storeLock)
            {
                var store = ReadStore();
                _clientId = (string)store["clientId"];
                _token = (string)store["tokens"]?[StoreKey];
                if (_clientId == null)
                {
                    _clientId = Guid.NewGuid().ToString("N");
                    store["clientId"] = _clientId;
                    WriteStore(store);
                }
            }
        }

        public string ClientId => _clientId;

        public string ServerUrl => _connection.ServiceUri.ServerUrl;

        /// <summary>The token by which the server knows this client; fetched first if needed.</summary>
        public string VerificationToken
        {
            get
            {
                if (_token == null) Call("authenticate", null);
                return _token;
            }
        }

        private string StoreKey => ServerUrl.TrimEnd('/').ToLowerInvariant() + "|" + _email.ToLowerInvariant();

        // ---- server information -------------------------------------------------------------

        public LicenseInfo RequestLicenseInfo()
        {
            var a = Call("license", null);
            return new LicenseInfo(null, (DateTime?)a["serverLicenseExpiration"], false,
                (string)a["productName"], (DateTime?)a["productLicenseExpiration"], (bool)a["productLicenseValid"]);
        }

        public ServerData RequestServerData() => Call("serverData", null).ToObject<ServerData>(ServerChannel.Json);

        public ICollection<LanguagePack> RequestLanguagePacks()
        {
            return Call("languagePacks", null).Select(p => new LanguagePack
            {
                Language = CultureInfo.GetCultureInfo((string)p["language"]),
                LastUpdate = (DateTime)p["lastUpdate"],
                Version = (string)p["version"],
            }).ToList();
        }

        public byte[] RequestLanguagePackFile(string fileName, CultureInfo language)
        {
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { fileName, language = language.Name }));
            return _channel.Send("languagePackFile", null, body, "application/json; charset=utf-8", Identity());
        }

        public TermsOfUse RequestTermsOfUse()
        {
            var a = Call("termsOfUse", null);
            var terms = new TermsOfUse { LastChanged = (DateTime)a["lastChanged"] };
            foreach (var text in (JObject)a["textByLanguage"])
                terms.TextByLanguage[CultureInfo.GetCultureInfo(text.Key)] = (string)text.Value;
            return terms;
        }

        /// <summary>The client settings the server gives this product (key → value, restriction, type).</summary>
        public IDictionary<string, AddonOption> RequestClientSettings()
            => Call("clientSettings", null).ToObject<Dictionary<string, AddonOption>>(ServerChannel.Json);

        /// <summary>Fills the server's template <paramref name="templateName"/> once per recipient set with that set's replacements.</summary>
        public IDictionary<ICollection<string>, string> RequestEmailTemplate(string templateName, IDictionary<ICollection<string>, ICollection<TemplateReplacement>> replacements, CultureInfo language, EmailFormat format)
        {
            var sets = replacements.ToList();
            var answer = Call("emailTemplate", new
            {
                name = templateName,
                language = (language ?? _language).Name,
                format = format.ToString(),
                sets = sets.Select(s => new
                {
                    recipients = s.Key,
                    replacements = (s.Value ?? new List<TemplateReplacement>()).Select(r => new { name = r.Name, value = r.Value, values = r.Values }),
                }),
            });
            var result = new Dictionary<ICollection<string>, string>();
            for (int i = 0; i < sets.Count; i++)
                result[sets[i].Key] = (string)answer[i];
            return result;
        }

        // ---- policy and passwords ------------------------------------------------------------

        public Policy RequestPolicy(string[] recipients) => Call("policy", new { recipients }).ToObject<Policy>(ServerChannel.Json);

        public PasswordPolicy RequestPasswordPolicy() => Call("passwordPolicy", null).ToObject<PasswordPolicy>(ServerChannel.Json);

        public string RequestGeneratedPassword(int length) => (string)Call("generatePassword", new { length });

        public PasswordCheckResult CheckPassword(string password) => Call("checkPassword", new { password }).ToObject<PasswordCheckResult>(ServerChannel.Json);

        // ---- transfers -----------------------------------------------------------------------

        /// <summary>
        /// Uploads the transfer on a background thread: progress per file chunk, then files-finished, then complete
        /// (or interrupted on an error, cancelled after <see cref="CancelTransfer"/>). <paramref name="pollingInterval"/>
        /// is the pause in ms between the checks whether the server has finished the transfer.
        /// </summary>
        public void BeginTransfer(Transfer transfer, UploadProgressChangedHandler uploadProgressChanged, UploadCompleteHandler uploadComplete,
            UploadInterruptedHandler uploadInterrupted, UploadCancelledHandler uploadCancelled, int pollingInterval, UploadFilesFinishedHandler uploadFilesFinished)
        {
            if (transfer == null) throw new ArgumentNullException(nameof(transfer));
            var files = (transfer.Files ?? new List<string>()).Select(f => new FileInfo(f)).ToList();
            foreach (var file in files.Where(f => !f.Exists))
                throw new FileNotFoundException("File to upload not found.", file.FullName);
            _cancelRequested = false;
            var thread = new Thread(() => RunTransfer(transfer, files, uploadProgressChanged, uploadComplete, uploadInterrupted, uploadCancelled, Math.Max(50, pollingInterval), uploadFilesFinished))
            {
                IsBackground = true,
                Name = "Cryptshare upload",
            };
            thread.Start();
        }

        public void CancelTransfer() => _cancelRequested = true;

        private void RunTransfer(Transfer transfer, List<FileInfo> files, UploadProgressChangedHandler progress, UploadCompleteHandler complete,
            UploadInterruptedHandler interrupted, UploadCancelledHandler cancelled, int pollingInterval, UploadFilesFinishedHandler filesFinished)
        {
            string session = null;
            JToken result;
            try
            {
                session = (string)Call("transfer/begin", new
                {
                    recipients = transfer.Recipients.Select(r => new { email = r.EmailAddress, quick = r.EnableQuick }),
                    transfer.SenderName, transfer.SenderPhone, transfer.InformAboutDownload, transfer.SendEmails, transfer.ShowFilenames,
                    transfer.ClassificationId, transfer.ExpirationDate, transfer.Subject, transfer.Message, transfer.ConfidentialSubject,
                    transfer.ConfidentialMessage, PasswordMode = transfer.PasswordMode.ToString(), transfer.Password,
                    RecipientLanguage = transfer.RecipientLanguage?.Name,
                    Files = files.Select(f => new { name = f.Name, size = f.Length }),
                })["session"];

                var buffer = new byte[Wire.ChunkSize];
                for (int index = 0; index < files.Count; index++)
                {
                    var file = files[index];
                    var watch = Stopwatch.StartNew();
                    long sent = 0;
                    using (var stream = file.OpenRead())
                    {
                        do
                        {
                            if (_cancelRequested)
                            {
                                Call("transfer/cancel", new { session });
                                cancelled?.Invoke();
                                return;
                            }
                            int read = stream.Read(buffer, 0, buffer.Length);
                            var chunk = new byte[read];
                            Array.Copy(buffer, chunk, read);
                            _channel.Send("transfer/chunk", "session=" + Uri.EscapeDataString(session) + "&file=" + index, chunk, "application/octet-stream", Identity());
                            sent += read;
                            if (file.Length > 0)
                                progress?.Invoke((index + 1).ToString(CultureInfo.InvariantCulture), file.Name, sent, file.Length,
                                    (long)(sent / Math.Max(0.001, watch.Elapsed.TotalSeconds)));
                        }
                        while (sent < file.Length);
                    }
                }
                filesFinished?.Invoke();

                Call("transfer/finish", new { session });
                while ((result = Call("transfer/status", new { session })).Value<string>("trackingId") == null)
                    Thread.Sleep(pollingInterval);
            }
            catch (Exception ex)
            {
                interrupted?.Invoke(ex);
                return;
            }

            var urls = ((JObject)result["urls"]).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
            var smtp = ((JObject)result["recipients"]).Properties().ToDictionary(p => p.Name, p => (string)p.Value);
            var error = result["transferError"]?.Type == JTokenType.Object ? result["transferError"].ToObject<TransferError>(ServerChannel.Json) : null;
            complete?.Invoke(urls, smtp, (string)result["generatedPassword"], error, (string)result["trackingId"]);
        }

        public void RevokeTransfer(string trackingId, bool informRecipients, bool informSender, string message = null)
            => Call("revoke", new { trackingId, informRecipients, informSender, message });

        public void UpdateTransferError(string trackingId, TransferError transferError)
            => Call("transferError", new { trackingId, transferError });

        // ---- QUICK and verification ----------------------------------------------------------

        public CheckVerificationResult CheckVerification() => Call("verification", null).ToObject<CheckVerificationResult>(ServerChannel.Json);

        /// <summary>Asks the server to mail the user a verification code for this client.</summary>
        public void RequestSenderVerification() => Call("verification/request", null);

        /// <summary>Confirms the code the user got by mail; the server refuses a wrong one.</summary>
        public void ConfirmSenderVerification(string verificationCode) => Call("verification/confirm", new { code = verificationCode });

        public string GenerateQuickActivationCode() => (string)Call("quick/generateCode", null);

        public void ApplyQuickActivationCode(string activationCode) => Call("quick/applyCode", new { code = activationCode });

        public IDictionary<string, QuickConnectionState> RequestQuickConnectionStates(List<string> emailAddresses)
            => Call("quick/states", new { emailAddresses }).ToObject<Dictionary<string, QuickConnectionState>>(ServerChannel.Json);

        public void EnableVerificationForQuick() => Call("quick/enable", null);

        public void ResetQuickState() => Call("quick/reset", null);

        public RecipientQuickState RequestRecipientQuickState(string transferId)
            => Call("quick/recipientState", new { transferId }).ToObject<RecipientQuickState>(ServerChannel.Json);

        // ---- remote logging ------------------------------------------------------------------

        public Task Authenticate() => Task.Run(() => { Call("authenticate", null); });

        public Task<LoggingSettings> GetLoggingSettings() => Task.Run(() => Call("loggingSettings", null).ToObject<LoggingSettings>(ServerChannel.Json));

        public Task SendLog(ICollection<LogEntry> logEntries)
            => Task.Run(() => { Call("log", new { entries = logEntries.Select(e => new { level = e.Level.ToString(), message = e.Message }) }); });

        /// <summary>Nothing stays open between calls, so the client stays usable after closing (as the remote logging uses it).</summary>
        public void Close() { }

        // ---- plumbing ------------------------------------------------------------------------

        private Dictionary<string, string> Identity() => new Dictionary<string, string>
        {
            [Wire.ClientIdHeader] = _clientId,
            [Wire.EmailHeader] = _email,
            [Wire.TokenHeader] = _token,
            [Wire.ProductKeyHeader] = _connection.ProductKey,
            [Wire.ClientVersionHeader] = _connection.ProductVersion,
        };

        private JToken Call(string operation, object payload)
        {
            var headers = Identity();
            var answer = _channel.Call(operation, payload, headers);
            var token = headers[Wire.TokenHeader];
            if (token != null && token != _token)
            {
                _token = token;
                lock (s_storeLock)
                {
                    var store = ReadStore();
                    var tokens = store["tokens"] as JObject ?? new JObject();
                    tokens[StoreKey] = token;
                    store["tokens"] = tokens;
                    WriteStore(store);
                }
            }
            return answer;
        }

        private JObject ReadStore()
        {
            if (_storeFile == null || !File.Exists(_storeFile)) return new JObject();
            try
            {
                return JObject.Parse(File.ReadAllText(_storeFile));
            }
            catch (Exception ex)
            {
                throw new ClientException(Wire.InvalidStore, "The client store '" + _storeFile + "' cannot be read.", ex);
            }
        }

        private void WriteStore(JObject store)
        {
            if (_storeFile == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(_storeFile));
            File.WriteAllText(_storeFile, store.ToString());
        }
    }
}
