// Stand-in for a Cryptshare server, written for this project.
// What the server keeps in its data folder:
//   state.json                       clients (tokens, verification), QUICK users and connections, download links
//   verification/<time>-<email>.json verification codes "mailed" to the users
//   transfers/<trackingId>/transfer.json + files/<fileId>
//   uploads/<session>/<n>            files of uploads in progress
//   logs/<clientId>.log              remote log entries of the clients
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CryptshareServer
{
    internal sealed class ServerError : Exception
    {
        internal ServerError(int status, int code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        internal int Status { get; }
        internal int Code { get; }
    }

    internal sealed class ClientRecord
    {
        public string ClientId { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
        public bool Verified { get; set; }
        public string VerificationCode { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string LastIpAddress { get; set; }
        public DateTime LastUse { get; set; }
    }

    internal sealed class QuickUser
    {
        public bool Enabled { get; set; }
        public List<string> ActivatedClients { get; set; } = new List<string>();
        public string ActivationCode { get; set; }
    }

    internal sealed class State
    {
        public Dictionary<string, ClientRecord> Clients { get; set; } = new Dictionary<string, ClientRecord>();
        public Dictionary<string, QuickUser> Quick { get; set; } = new Dictionary<string, QuickUser>();
        /// <summary>"a|b" (sorted, lower case) → Established / Unconfirmed.</summary>
        public Dictionary<string, string> Connections { get; set; } = new Dictionary<string, string>();
        /// <summary>Recipient id (the "id" of a download link) → tracking id.</summary>
        public Dictionary<string, string> Links { get; set; } = new Dictionary<string, string>();
    }

    internal sealed class RecipientRecord
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public bool Quick { get; set; }
        public List<DateTime> Downloads { get; set; } = new List<DateTime>();
    }

    internal sealed class FileRecord
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
    }

    internal sealed class TransferRecord
    {
        public string TrackingId { get; set; }
        public string SenderEmail { get; set; }
        public DateTime Created { get; set; }
        public DateTime Expiration { get; set; }
        public string PasswordMode { get; set; }
        public string PasswordSalt { get; set; }
        public string PasswordHash { get; set; }
        public JObject Details { get; set; }
        public List<RecipientRecord> Recipients { get; set; } = new List<RecipientRecord>();
        public List<FileRecord> Files { get; set; } = new List<FileRecord>();
        public JObject TransferError { get; set; }
        public List<JObject> ReportedErrors { get; set; } = new List<JObject>();
        public DateTime? Revoked { get; set; }
        public string RevocationMessage { get; set; }
    }

    internal sealed class Store
    {
        private readonly string _folder;
        internal readonly State State;

        internal Store(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "state.json");
            State = File.Exists(file) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(file)) : new State();
        }

        internal string Folder => _folder;

        internal void Save() => File.WriteAllText(Path.Combine(_folder, "state.json"), JsonConvert.SerializeObject(State, Formatting.Indented));

        internal string TransferFolder(string trackingId) => Path.Combine(_folder, "transfers", trackingId);

        internal string UploadFolder(string session) => Path.Combine(_folder, "uploads", session);

        internal TransferRecord LoadTransfer(string trackingId)
        {
            var file = Path.Combine(TransferFolder(trackingId ?? ""), "transfer.json");
            if (string.IsNullOrEmpty(trackingId) || trackingId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(file))
                throw new ServerError(404, 110, "Transfer not found.");
            return JsonConvert.DeserializeObject<TransferRecord>(File.ReadAllText(file));
        }

        internal void SaveTransfer(TransferRecord transfer)
        {
            Directory.CreateDirectory(TransferFolder(transfer.TrackingId));
            File.WriteAllText(Path.Combine(TransferFolder(transfer.TrackingId), "transfer.json"), JsonConvert.SerializeObject(transfer, Formatting.Indented));
        }

        /// <summary>Finds the transfer and the recipient of a download link id.</summary>
        internal TransferRecord FindByRecipientId(string recipientId, out RecipientRecord recipient)
        {
            if (recipientId == null || !State.Links.TryGetValue(recipientId, out var trackingId))
                throw new ServerError(404, 110, "Transfer not found.");
            var transfer = LoadTransfer(trackingId);
            recipient = transfer.Recipients.First(r => r.Id == recipientId);
            return transfer;
        }

        internal static string ConnectionKey(string a, string b)
        {
            var pair = new[] { a.ToLowerInvariant(), b.ToLowerInvariant() };
            Array.Sort(pair, StringComparer.Ordinal);
            return pair[0] + "|" + pair[1];
        }

        internal string ConnectionState(string a, string b)
            => State.Connections.TryGetValue(ConnectionKey(a, b), out var state) ? state : "Undefined";

        internal QuickUser QuickOf(string email)
        {
            if (!State.Quick.TryGetValue(email, out var user)) State.Quick[email] = user = new QuickUser();
            return user;
        }

        internal static string NewId(int bytes)
        {
            var data = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(data);
            return string.Concat(data.Select(b => b.ToString("x2")));
        }

        internal static string Hash(string salt, string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
        }
    }
}
