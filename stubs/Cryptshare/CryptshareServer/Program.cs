// Stand-in for a Cryptshare server, written for this project. One HttpListener on http://127.0.0.1:<port>/.
// Public addresses (the ones the Outlook add-in calls directly):
//   GET /Compatibility?version=<v>&product=<p>     "true" / "false"
//   GET /download?id=<recipient id>[&password=<pw>]  &get → file info JSON, &get=all → zip, &get=<file id> → one file
//   POST /smsgateway  (JSON message with RecipientNumber)  the SMS gateway: keeps the message in <data>/sms/
// Everything else is the private protocol of the Cryptshare.API stand-in: POST /service/client/<operation>.
// The licence answer always says that the product licence is not valid; there is no setting for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CryptshareServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            ServerSettings settings;
            try
            {
                settings = ServerSettings.Load(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
            var server = new Server(settings);
            server.Start();
            Console.WriteLine("Cryptshare server stand-in listening on http://127.0.0.1:{0}/ (data folder {1})", settings.Port, settings.DataFolder);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }

    internal sealed class Server
    {
        private const string ServicePath = "/service/client";
        private static readonly string[] PasswordModes = { "None", "Manual", "Generated" };
        private readonly ServerSettings _settings;
        private readonly Store _store;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Upload> _uploads = new Dictionary<string, Upload>();
        private readonly object _lock = new object();

        private sealed class Upload
        {
            public string Sender;
            public JObject Details;
            public List<FileRecord> Files;
            public List<RecipientRecord> Recipients;
            public string Password;
            public bool Generated;
            public JObject Result;
        }

        internal Server(ServerSettings settings)
        {
            _settings = settings;
            _store = new Store(settings.DataFolder);
        }

        internal void Start()
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + _settings.Port + "/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        internal void Stop() => _listener.Close();

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = Regex.Replace(request.Url.AbsolutePath, "/{2,}", "/").TrimEnd('/');
                var query = ParseQuery(request.Url.Query);
                if (path.Equals("/Compatibility", StringComparison.OrdinalIgnoreCase))
                    Write(response, 200, Encoding.UTF8.GetBytes(Compatible(query) ? "true" : "false"), "text/plain; charset=utf-8");
                else if (path.Equals("/download", StringComparison.OrdinalIgnoreCase))
                    Download(context, query);
                else if (path.Equals("/smsgateway", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
                    Sms(context);
                else if (path.Equals(ServicePath, StringComparison.OrdinalIgnoreCase))
                    Write(response, 200, Encoding.UTF8.GetBytes("Cryptshare server stand-in"), "text/plain; charset=utf-8");
                else if (path.StartsWith(ServicePath + "/", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
                    Operation(context, path.Substring(ServicePath.Length + 1), query);
                else
                    throw new ServerError(404, 10, "Unknown address: " + path);
            }
            catch (ServerError e)
            {
                WriteJson(response, e.Status, new JObject { ["code"] = e.Code, ["message"] = e.Message });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                WriteJson(response, 500, new JObject { ["code"] = 500, ["message"] = e.Message });
            }
            finally
            {
                Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.Url.AbsolutePath, response.StatusCode);
                try { response.Close(); } catch (Exception) { }
            }
        }

        private bool Compatible(Dictionary<string, string> query)
        {
            return query.TryGetValue("product", out var product) && product.Equals("client.outlook", StringComparison.OrdinalIgnoreCase)
                && query.TryGetValue("version", out var text) && Version.TryParse(text, out var version)
                && version >= Version.Parse(_settings.MinimumClientVersion);
        }

        // ---- download links --------------------------------------------------------------------

        private void Download(HttpListenerContext context, Dictionary<string, string> query)
        {
            if (!query.TryGetValue("id", out var id) || id.Length == 0) throw new ServerError(400, 100, "The download link has no transfer id.");
            TransferRecord transfer;
            RecipientRecord recipient;
            bool quickAccess;
            lock (_lock)
            {
                transfer = _store.FindByRecipientId(id, out recipient);
                var token = context.Request.Headers["X-CS-VerificationToken"];
                quickAccess = recipient.Quick && token != null && _store.State.Clients.TryGetValue(token, out var client)
                    && client.Email == recipient.Email && _store.ConnectionState(transfer.SenderEmail, recipient.Email) == "Established";
            }
            if (transfer.Revoked != null || DateTime.Now > transfer.Expiration) throw new ServerError(410, 112, "The transfer was revoked or has expired.");
            if (!query.TryGetValue("get", out var get))
            {
                Write(context.Response, 200, Encoding.UTF8.GetBytes("<html><body><p>Cryptshare transfer " + transfer.TrackingId + "</p></body></html>"), "text/html; charset=utf-8");
                return;
            }
            query.TryGetValue("password", out var password);
            bool authorized = transfer.PasswordMode == "None" || quickAccess
                || (password != null && transfer.PasswordHash != null && Store.Hash(transfer.PasswordSalt, password) == transfer.PasswordHash);
            if (!authorized) throw new ServerError(401, 113, "Wrong password.");
            var files = Path.Combine(_store.TransferFolder(transfer.TrackingId), "files");
            if (get.Length == 0)
            {
                var info = new JObject { ["totalSize"] = new JArray(transfer.Files.Sum(f => f.Size)) };
                for (int i = 0; i < transfer.Files.Count; i++)
                    info[(i + 1).ToString()] = new JArray(new JObject { [transfer.Files[i].Id] = new JArray(transfer.Files[i].Name) });
                WriteJson(context.Response, 200, info);
                return;
            }
            if (get == "all")
            {
                var zip = Path.Combine(_store.Folder, "tmp", Store.NewId(8) + ".zip");
                Directory.CreateDirectory(Path.GetDirectoryName(zip));
                try
                {
                    using (var archive = ZipFile(zip))
                    {
                        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var file in transfer.Files)
                        {
                            var name = file.Name;
                            for (int n = 2; !names.Add(name); n++)
                                name = Path.GetFileNameWithoutExtension(file.Name) + " (" + n + ")" + Path.GetExtension(file.Name);
                            using (var entry = archive.CreateEntry(name).Open())
                            using (var source = File.OpenRead(Path.Combine(files, file.Id)))
                                source.CopyTo(entry);
                        }
                    }
                    SendFile(context.Response, zip, "cs-transfer-" + transfer.TrackingId + ".zip", "application/zip");
                }
                finally
                {
                    File.Delete(zip);
                }
            }
            else
            {
                var file = transfer.Files.FirstOrDefault(f => f.Id == get) ?? throw new ServerError(404, 110, "File not found.");
                SendFile(context.Response, Path.Combine(files, file.Id), file.Name, "application/octet-stream");
            }
            lock (_lock)
            {
                transfer = _store.FindByRecipientId(id, out recipient);
                recipient.Downloads.Add(DateTime.Now);
                _store.SaveTransfer(transfer);
                if (recipient.Quick)
                {
                    _store.State.Connections[Store.ConnectionKey(transfer.SenderEmail, recipient.Email)] = "Established";
                    _store.Save();
                }
            }
        }

        private static ZipArchive ZipFile(string path) => new ZipArchive(File.Create(path), ZipArchiveMode.Create);

        // ---- SMS gateway ---------------------------------------------------------------------------

        /// <summary>Takes an SMS message for a telephone number ("+" and digits) and keeps it as sms/&lt;time&gt;-&lt;number&gt;.json.</summary>
        private void Sms(HttpListenerContext context)
        {
            JObject message;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                message = JObject.Parse(reader.ReadToEnd());
            var number = (string)message["RecipientNumber"] ?? "";
            if (!Regex.IsMatch(number, @"^\+?[0-9]{3,}$")) throw new ServerError(400, 160, "Not a telephone number: " + number);
            var folder = Path.Combine(_store.Folder, "sms");
            Directory.CreateDirectory(folder);
            lock (_lock)
                File.WriteAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + number + ".json"), message.ToString());
            WriteJson(context.Response, 200, new JObject());
        }

        // ---- client operations -----------------------------------------------------------------

        private void Operation(HttpListenerContext context, string operation, Dictionary<string, string> query)
        {
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            object answer;
            lock (_lock)
            {
                var caller = Identify(context);
                var input = operation == "transfer/chunk" || body.Length == 0 ? new JObject() : JObject.Parse(Encoding.UTF8.GetString(body));
                answer = Dispatch(operation, input, caller, body, query, context.Request.Url.GetLeftPart(UriPartial.Authority));
                _store.Save();
            }
            if (answer is byte[] bytes) Write(context.Response, 200, bytes, "application/octet-stream");
            else WriteJson(context.Response, 200, answer as JToken ?? JToken.FromObject(answer));
        }

        /// <summary>The calling client; a client without a token is registered here, unverified, and gets one (answer header X-CS-VerificationToken).</summary>
        private ClientRecord Identify(HttpListenerContext context)
        {
            var headers = context.Request.Headers;
            var clientId = headers["X-CS-ClientId"];
            var email = headers["X-CS-Email"]?.Trim().ToLowerInvariant();
            var token = headers["X-CS-VerificationToken"];
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(email)) throw new ServerError(400, 100, "Client id and e-mail address are required.");
            ClientRecord client;
            if (!string.IsNullOrEmpty(token))
            {
                if (!_store.State.Clients.TryGetValue(token, out client) || client.ClientId != clientId || client.Email != email)
                    throw new ServerError(403, 60, "The verification of this client is not valid.");
            }
            else
            {
                client = new ClientRecord { ClientId = clientId, Email = email, Token = Store.NewId(24) };
                _store.State.Clients[client.Token] = client;
                context.Response.AddHeader("X-CS-VerificationToken", client.Token);
            }
            client.Product = headers["X-CS-ProductKey"];
            client.Version = headers["X-CS-ClientVersion"];
            client.LastIpAddress = context.Request.RemoteEndPoint?.Address.ToString();
            client.LastUse = DateTime.Now;
            return client;
        }

        private object Dispatch(string operation, JObject input, ClientRecord caller, byte[] body, Dictionary<string, string> query, string baseUrl)
        {
            var state = _store.State;
            state.Quick.TryGetValue(caller.Email, out var quick);
            switch (operation)
            {
                case "authenticate":
                    return new JObject();
                case "license":
                    return new JObject
                    {
                        ["serverLicenseExpiration"] = null, ["productName"] = caller.Product, ["productLicenseExpiration"] = null, ["productLicenseValid"] = false,
                    };
                case "serverData":
                    return new JObject { ["ServerTimeZone"] = string.IsNullOrEmpty(_settings.ServerTimeZone) ? TimeZoneInfo.Local.Id : _settings.ServerTimeZone };
                case "languagePacks":
                    return new JArray(_settings.Languages.Select(l =>
                    {
                        var file = Path.Combine(_store.Folder, "languages", l + ".xml");
                        return new JObject
                        {
                            ["language"] = l, ["version"] = "1.0",
                            ["lastUpdate"] = File.Exists(file) ? File.GetLastWriteTime(file) : new DateTime(2024, 1, 1),
                        };
                    }));
                case "languagePackFile":
                    var language = _settings.Languages.FirstOrDefault(l => l.Equals((string)input["language"], StringComparison.OrdinalIgnoreCase));
                    if (language == null || (string)input["fileName"] != "lang.xml") throw new ServerError(404, 150, "Language pack file not found.");
                    return Templates.LanguagePack(_store.Folder, language);
                case "termsOfUse":
                    return new JObject { ["textByLanguage"] = JObject.FromObject(_settings.TermsOfUse), ["lastChanged"] = _settings.TermsOfUseLastChanged };
                case "clientSettings":
                    return JObject.FromObject(_settings.ClientSettings);
                case "loggingSettings":
                    return new JObject { ["LogToServer"] = _settings.LogToServer, ["Level"] = _settings.LogLevel };
                case "log":
                    var logFile = Path.Combine(_store.Folder, "logs", caller.ClientId + ".log");
                    Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                    File.AppendAllLines(logFile, input["entries"].Select(e => DateTime.Now.ToString("s") + " " + caller.Email + " " + e["level"] + " " + e["message"]));
                    return new JObject();
                case "emailTemplate":
                    bool html = !"PlainText".Equals((string)input["format"], StringComparison.OrdinalIgnoreCase);
                    var template = Templates.Load(_store.Folder, (string)input["name"] ?? "", (string)input["language"] ?? "en", html);
                    return new JArray(input["sets"].Select(set => Templates.Fill(template, set["replacements"].ToDictionary(
                        r => (string)r["name"], r => r["values"]?.Type == JTokenType.Array ? r["values"].ToObject<List<string>>() : new List<string> { (string)r["value"] }), html)));
                case "policy":
                    var policy = JObject.FromObject(_settings.Policy);
                    policy["FailedEmailAddresses"] = new JArray((input["recipients"]?.ToObject<List<string>>() ?? new List<string>()).Where(Blocked));
                    policy["IsVerificationQuickEnabled"] = quick?.Enabled ?? false;
                    return policy;
                case "passwordPolicy":
                    return new JObject { ["MinimumLength"] = _settings.PasswordPolicy.MinimumLength };
                case "generatePassword":
                    return Passwords.Generate(_settings.PasswordPolicy, (int?)input["length"] ?? 0);
                case "checkPassword":
                    var failed = Passwords.Check(_settings.PasswordPolicy, (string)input["password"]);
                    return new JObject { ["Passed"] = failed.Count == 0, ["FailedRules"] = new JArray(failed) };
                case "transfer/begin":
                    return BeginUpload(input, caller);
                case "transfer/chunk":
                    var chunkUpload = UploadOf(query.TryGetValue("session", out var s) ? s : null, caller);
                    if (!int.TryParse(query.TryGetValue("file", out var f) ? f : null, out var index) || index < 0 || index >= chunkUpload.Files.Count)
                        throw new ServerError(400, 100, "Unknown file of the upload.");
                    using (var target = new FileStream(Path.Combine(_store.UploadFolder(s), index.ToString()), FileMode.Append))
                        target.Write(body, 0, body.Length);
                    return new JObject();
                case "transfer/cancel":
                    UploadOf((string)input["session"], caller);
                    _uploads.Remove((string)input["session"]);
                    Directory.Delete(_store.UploadFolder((string)input["session"]), true);
                    return new JObject();
                case "transfer/finish":
                    FinishUpload((string)input["session"], caller, baseUrl);
                    return new JObject();
                case "transfer/status":
                    var result = UploadOf((string)input["session"], caller).Result;
                    if (result != null) _uploads.Remove((string)input["session"]);
                    return result ?? new JObject();
                case "revoke":
                    var revoked = SendersTransfer((string)input["trackingId"], caller);
                    revoked.Revoked = revoked.Revoked ?? DateTime.Now;
                    revoked.RevocationMessage = (string)input["message"];
                    var revokedFiles = Path.Combine(_store.TransferFolder(revoked.TrackingId), "files");
                    if (Directory.Exists(revokedFiles)) Directory.Delete(revokedFiles, true);
                    _store.SaveTransfer(revoked);
                    return new JObject();
                case "transferError":
                    var errored = SendersTransfer((string)input["trackingId"], caller);
                    errored.ReportedErrors.Add(new JObject { ["time"] = DateTime.Now, ["error"] = input["transferError"] });
                    _store.SaveTransfer(errored);
                    return new JObject();
                case "verification":
                    return new JObject
                    {
                        ["ActivationRequired"] = quick != null && quick.Enabled && !quick.ActivatedClients.Contains(caller.ClientId),
                        ["Verified"] = caller.Verified,
                        // what the client needs to recover QUICK: the user's QUICK clients, the administrator's contact, the length of a recovery code
                        ["ClientInformation"] = new JArray(state.Clients.Values.Where(c => c.Email == caller.Email && quick != null && quick.ActivatedClients.Contains(c.ClientId))
                            .Select(c => new JObject { ["Name"] = c.Product, ["Version"] = c.Version, ["LastIpAddress"] = c.LastIpAddress, ["LastUse"] = c.LastUse })),
                        ["AdminContactDetails"] = JObject.FromObject(_settings.AdminContactDetails),
                        ["RecoveryCodeLength"] = 19, // XXXX-XXXX-XXXX-XXXX, as quick/generateCode makes them
                    };
                case "verification/request":
                    // the verification code goes to the user by mail: kept as verification/<time>-<e-mail address>.json
                    caller.VerificationCode = Store.NewId(4).ToUpperInvariant();
                    var mails = Path.Combine(_store.Folder, "verification");
                    Directory.CreateDirectory(mails);
                    File.WriteAllText(Path.Combine(mails, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + caller.Email + ".json"),
                        new JObject { ["To"] = caller.Email, ["ClientId"] = caller.ClientId, ["VerificationCode"] = caller.VerificationCode }.ToString());
                    return new JObject();
                case "verification/confirm":
                    if (caller.VerificationCode == null || !caller.VerificationCode.Equals(((string)input["code"])?.Trim(), StringComparison.OrdinalIgnoreCase))
                        throw new ServerError(403, 61, "The verification code is not valid.");
                    caller.Verified = true;
                    caller.VerificationCode = null;
                    return new JObject();
                case "quick/enable":
                    if (!caller.Verified) throw new ServerError(403, 62, "This client is not verified.");
                    quick = _store.QuickOf(caller.Email);
                    quick.Enabled = true;
                    if (!quick.ActivatedClients.Contains(caller.ClientId)) quick.ActivatedClients.Add(caller.ClientId);
                    return new JObject();
                case "quick/generateCode":
                    if (quick == null || !quick.Enabled || !quick.ActivatedClients.Contains(caller.ClientId))
                        throw new ServerError(403, 140, "QUICK is not active for this client.");
                    quick.ActivationCode = string.Join("-", Enumerable.Range(0, 4).Select(_ => Store.NewId(2).ToUpperInvariant()));
                    return quick.ActivationCode;
                case "quick/applyCode":
                    if (quick?.ActivationCode == null || !quick.ActivationCode.Equals(((string)input["code"])?.Trim(), StringComparison.OrdinalIgnoreCase))
                        throw new ServerError(403, 141, "The QUICK activation code is not valid.");
                    quick.ActivationCode = null;
                    if (!quick.ActivatedClients.Contains(caller.ClientId)) quick.ActivatedClients.Add(caller.ClientId);
                    return new JObject();
                case "quick/reset":
                    state.Quick.Remove(caller.Email);
                    foreach (var key in state.Connections.Keys.Where(k => k.Split('|').Contains(caller.Email)).ToList())
                        state.Connections.Remove(key);
                    return new JObject();
                case "quick/states":
                    var states = new JObject();
                    foreach (var email in input["emailAddresses"]?.ToObject<List<string>>() ?? new List<string>())
                        states[email] = _store.ConnectionState(caller.Email, email);
                    return states;
                case "quick/recipientState":
                    var received = _store.FindByRecipientId((string)input["transferId"], out var recipient);
                    return new JObject
                    {
                        ["QuickConnectionState"] = _store.ConnectionState(received.SenderEmail, recipient.Email),
                        ["QuickConnectionMatching"] = recipient.Email == caller.Email,
                    };
                default:
                    throw new ServerError(404, 10, "Unknown operation: " + operation);
            }
        }

        private JObject BeginUpload(JObject input, ClientRecord caller)
        {
            var recipients = (input["recipients"] as JArray ?? new JArray())
                .Select(r => new RecipientRecord { Email = ((string)r["email"] ?? "").Trim().ToLowerInvariant(), Quick = (bool?)r["quick"] ?? false })
                .GroupBy(r => r.Email).Select(g => g.First()).ToList();
            if (recipients.Count == 0 || recipients.Any(r => r.Email.Length == 0)) throw new ServerError(400, 100, "A transfer needs recipients.");
            var blocked = recipients.Where(r => Blocked(r.Email)).Select(r => r.Email).ToList();
            if (blocked.Count > 0) throw new ServerError(403, 130, "Recipients not allowed: " + string.Join(", ", blocked));

            var mode = PasswordModes.FirstOrDefault(m => m.Equals((string)input["PasswordMode"], StringComparison.OrdinalIgnoreCase)) ?? "None";
            var allowed = (_settings.Policy.TryGetValue("AllowedStandardPasswordModes", out var modes) ? modes as JArray : null)
                ?.Select(m => m.Type == JTokenType.Integer ? PasswordModes[(int)m] : (string)m).ToList();
            if (allowed != null && !allowed.Contains(mode, StringComparer.OrdinalIgnoreCase)) throw new ServerError(403, 131, "Password mode not allowed: " + mode);
            var password = mode == "None" ? null : (string)input["Password"];
            bool generated = mode == "Generated" && string.IsNullOrEmpty(password);
            if (generated) password = Passwords.Generate(_settings.PasswordPolicy, 0);
            if (mode != "None")
            {
                var failed = Passwords.Check(_settings.PasswordPolicy, password);
                if (failed.Count > 0) throw new ServerError(400, 132, "The password breaks the password policy: " + string.Join(", ", failed));
            }

            var files = (input["Files"] as JArray ?? new JArray()).Select(f => new FileRecord { Name = Path.GetFileName((string)f["name"]), Size = (long)f["size"] }).ToList();
            long limit = (long)((int?)_settings.Policy["TransferLimit"] ?? int.MaxValue) * 1024 * 1024;
            if (files.Sum(f => f.Size) > limit) throw new ServerError(413, 133, "The transfer exceeds the transfer limit.");

            var session = Store.NewId(16);
            Directory.CreateDirectory(_store.UploadFolder(session));
            for (int i = 0; i < files.Count; i++) File.WriteAllBytes(Path.Combine(_store.UploadFolder(session), i.ToString()), new byte[0]);
            input.Remove("Password");
            input.Remove("Files");
            input.Remove("recipients");
            _uploads[session] = new Upload { Sender = caller.Email, Details = input, Files = files, Recipients = recipients, Password = password, Generated = generated };
            return new JObject { ["session"] = session };
        }

        private void FinishUpload(string session, ClientRecord caller, string baseUrl)
        {
            var upload = UploadOf(session, caller);
            var folder = _store.UploadFolder(session);
            for (int i = 0; i < upload.Files.Count; i++)
                if (new FileInfo(Path.Combine(folder, i.ToString())).Length != upload.Files[i].Size)
                    throw new ServerError(400, 100, "File " + upload.Files[i].Name + " is incomplete.");

            var now = DateTime.Now;
            var longest = now.Date.AddDays(1 + ((int?)_settings.Policy["StorageDuration"] ?? 14));
            var requested = (DateTime?)upload.Details["ExpirationDate"];
            var transfer = new TransferRecord
            {
                TrackingId = now.ToString("yyyyMMdd-HHmmss") + "-" + Store.NewId(3).ToUpperInvariant(),
                SenderEmail = caller.Email,
                Created = now,
                Expiration = requested == null || requested < now || requested > longest ? longest : requested.Value,
                PasswordMode = PasswordModes.First(m => m.Equals((string)upload.Details["PasswordMode"] ?? "None", StringComparison.OrdinalIgnoreCase)),
                Details = upload.Details,
                Recipients = upload.Recipients,
            };
            if (upload.Password != null)
            {
                transfer.PasswordSalt = Store.NewId(8);
                transfer.PasswordHash = Store.Hash(transfer.PasswordSalt, upload.Password);
            }
            var target = Path.Combine(_store.TransferFolder(transfer.TrackingId), "files");
            Directory.CreateDirectory(target);
            var removed = new List<string>();
            for (int i = 0; i < upload.Files.Count; i++)
            {
                var file = upload.Files[i];
                if (_settings.BlockedFileExtensions.Any(e => file.Name.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                {
                    removed.Add(file.Name);
                    continue;
                }
                file.Id = Store.NewId(8);
                File.Move(Path.Combine(folder, i.ToString()), Path.Combine(target, file.Id));
                transfer.Files.Add(file);
            }
            if (removed.Count > 0)
                transfer.TransferError = new JObject
                {
                    ["PreProcessingRemovedFiles"] = new JArray(removed),
                    ["FailedArchivingRemoved"] = new JArray(),
                    ["AllFilesRemoved"] = transfer.Files.Count == 0,
                    ["PreProcessingOutputs"] = new JArray(removed.Select(name => new JObject
                    {
                        ["transferFileName"] = name,
                        ["message"] = "Removed by the server's pre-processing: file type not allowed.",
                    })),
                };
            var urls = new JObject();
            var emails = new JObject();
            foreach (var recipient in transfer.Recipients)
            {
                recipient.Id = Store.NewId(16);
                _store.State.Links[recipient.Id] = transfer.TrackingId;
                urls[recipient.Id] = baseUrl + "/download?id=" + recipient.Id;
                emails[recipient.Id] = recipient.Email;
                var key = Store.ConnectionKey(caller.Email, recipient.Email);
                if (recipient.Quick && !_store.State.Connections.ContainsKey(key)) _store.State.Connections[key] = "Unconfirmed";
            }
            _store.SaveTransfer(transfer);
            Directory.Delete(folder, true);
            upload.Result = new JObject
            {
                ["trackingId"] = transfer.TrackingId,
                ["urls"] = urls,
                ["recipients"] = emails,
                ["generatedPassword"] = upload.Generated ? upload.Password : null,
                ["transferError"] = transfer.TransferError,
            };
        }

        private Upload UploadOf(string session, ClientRecord caller)
        {
            if (session == null || !_uploads.TryGetValue(session, out var upload) || upload.Sender != caller.Email)
                throw new ServerError(404, 120, "Upload not found.");
            return upload;
        }

        private TransferRecord SendersTransfer(string trackingId, ClientRecord caller)
        {
            var transfer = _store.LoadTransfer(trackingId);
            if (transfer.SenderEmail != caller.Email) throw new ServerError(403, 111, "Only the sender may change the transfer.");
            return transfer;
        }

        private bool Blocked(string email)
        {
            email = email.Trim().ToLowerInvariant();
            return _settings.BlockedRecipients.Any(b =>
            {
                b = b.Trim().ToLowerInvariant();
                return b.Contains("@") && !b.StartsWith("@") ? email == b : email.EndsWith("@" + b.TrimStart('@'));
            });
        }

        // ---- HTTP helpers ----------------------------------------------------------------------

        /// <summary>Query as written: "&amp;get" gives key "get" with an empty value; '+' is a space.</summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
                result[Decode(eq < 0 ? part : part.Substring(0, eq))] = eq < 0 ? "" : Decode(part.Substring(eq + 1));
            }
            return result;
        }

        private static void Write(HttpListenerResponse response, int status, byte[] body, string contentType)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static void WriteJson(HttpListenerResponse response, int status, JToken json)
            => Write(response, status, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), "application/json"); // UTF-8, undeclared as the Cryptshare server sends it

        private static void SendFile(HttpListenerResponse response, string path, string name, string contentType)
        {
            response.StatusCode = 200;
            response.ContentType = contentType;
            response.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''" + Uri.EscapeDataString(name));
            using (var source = File.OpenRead(path))
            {
                response.ContentLength64 = source.Length;
                source.CopyTo(response.OutputStream);
            }
        }
    }
}
